/*
 * Plain data holder for a team: identifier, name, handicap and a last player id, with no logic of
 * its own.
 */
using Dapper.Contrib.Extensions;
using Quatetro.Bradevo.Common.Structures;
using Newtonsoft.Json;

namespace Quatetro.Bradevo.Service.DB.Models
{
  public class Team
  {
    public string TeamIdentifier { get; set; }
    public string TeamName { get; set; }
    public int TeamHandicap { get; set; }
    public int LastPlayerId { get; set; }
  }
}
