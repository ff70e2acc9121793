/*
 * Converts int arrays to and from comma-separated text; null or empty input gives an empty result
 * either way.
 */
using System;
using System.Linq;

namespace Quatetro.Bradevo.Service.DB
{
    public static class DBUtils
    {
        public static int[] CommaSeparatedStringToIntArray(string numbers)
        {
            if (string.IsNullOrEmpty(numbers))
                return new int[] { };

            // "3,7,10" gives [3,7,10]; an empty piece, as in "3,,10", makes int.Parse throw.
            return numbers.Split(',').Select(int.Parse).ToArray();
        }

        public static string IntArrayToCommaSeparatedString(int[] array)
        {
            return (array != null && array.Length != 0) ? string.Join(",", array) : "";
        }
    }
}
