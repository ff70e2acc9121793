/*
 * Plain per-lane record: lane number, whether it was issued, and the last player and frame numbers
 * kept for it.
 */
using Dapper.Contrib.Extensions;
using Quatetro.Bradevo.Common.Structures;
using Newtonsoft.Json;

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
