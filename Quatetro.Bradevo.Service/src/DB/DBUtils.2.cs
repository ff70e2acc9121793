/*
 * Converts between comma-separated integer text and int arrays, with empty input on either side
 * mapping to empty output on the other: "3,7,10" gives [3,7,10] and back.
 */
using System.Linq;

namespace Quatetro.Bradevo.Service.DB
{
    public static class DBUtils
    {
        public static int[] CommaSeparatedStringToIntArray(string numbers)
        {
            if (numbers == null || string.IsNullOrEmpty(numbers))
            {
                return new int[0];
            }
            // int.Parse throws FormatException on an empty or non-numeric entry, for example the
            // middle entry of "1,,2".
            return numbers.Split(',').Select(int.Parse).ToArray();
        }

        public static string IntArrayToCommaSeparatedString(int[] array)
        {
            if (array == null || array.Length == 0)
            {
                return "";
            }
            return string.Join(",", array);
        }
    }
}
