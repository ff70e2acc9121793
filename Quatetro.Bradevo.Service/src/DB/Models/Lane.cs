/*
 * Plain record of a lane's number, issued flag and last player and frame numbers.
 */
namespace Quatetro.Bradevo.Service.DB.Models
{
    public class Lane
    {
        public int LaneNumber { get; set; }
        public bool Issued { get; set; }
        public int LastPlayerNumber { get; set; }
        public int LastFrameNumber { get; set; }
    }
}
