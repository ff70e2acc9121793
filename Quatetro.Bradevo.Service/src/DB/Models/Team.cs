/*
 * Plain record of a team's identifier, name, handicap and last player id.
 */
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
