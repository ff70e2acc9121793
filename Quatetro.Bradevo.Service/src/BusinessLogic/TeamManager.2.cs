/*
 * Keeps an in-memory registry of teams keyed by team identifier, each with a running player id
 * that starts at 1; GameManager.CreateEmptyGame asks it for the next id of a bowler's team.
 */
#region

using System.Collections.Generic;
using Quatetro.Bradevo.Service.Packages;
using Quatetro.Bradevo.Service.Packages.SNSStructure;

#endregion

namespace Quatetro.Bradevo.Service.BusinessLogic
{
    using DB.Models;

    public class TeamManager
    {
        private readonly Dictionary<string, Team> _teams = new Dictionary<string, Team>();

        public Team GetTeam(string teamId)
        {
            if (!_teams.ContainsKey(teamId))
            {
                return null;
            }

            return _teams[teamId];
        }

        /// <summary>
        /// Blank identifiers are ignored, and the first registration for an identifier wins, so a
        /// later name or handicap for the same team is not taken.
        /// </summary>
        public void CreateTeamIfDoesntExists(SNSDataTeam team)
        {
            if (string.IsNullOrEmpty(team.TeamIdentifier))
            {
                return;
            }
            if (_teams.ContainsKey(team.TeamIdentifier))
            {
                return;
            }
            _teams.Add(team.TeamIdentifier, new Team
            {
                TeamIdentifier = team.TeamIdentifier,
                TeamName = team.TeamName,
                TeamHandicap = team.TeamHandicap,
                LastPlayerId = 1
            });
        }

        /// <summary>
        /// Returns the team's current id and then increments it; an unregistered team gives null,
        /// and CreateEmptyGame then falls back to the lane's player number.
        /// </summary>
        public int? CreateLastPlayerId(string bowlerTeamIdentifier)
        {
            var teamData = GetTeam(bowlerTeamIdentifier);

            if (teamData == null)
            {
                return null;
            }

            return teamData.LastPlayerId++;
        }
    }
}
