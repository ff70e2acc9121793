/*
 * Keeps teams in memory by identifier and hands out per-team player ids starting at 1. A team is
 * stored once, from the first data seen for its identifier, and later calls for that identifier
 * change nothing. Teams with an empty identifier are never stored, so CreateLastPlayerId returns
 * null for empty or unknown identifiers.
 */
using System.Collections.Generic;
using Quatetro.Bradevo.Service.DB.Models;
using Quatetro.Bradevo.Service.Packages.SNSStructure;

namespace Quatetro.Bradevo.Service.BusinessLogic
{
    public class TeamManager
    {
        private readonly Dictionary<string, Team> _teams = new Dictionary<string, Team>();

        public Team GetTeam(string teamId)
        {
            return teamId != null && _teams.ContainsKey(teamId) ? _teams[teamId] : null;
        }

        public void CreateTeamIfDoesntExists(SNSDataTeam team)
        {
            if (string.IsNullOrEmpty(team.TeamIdentifier)) return;

            if (_teams.ContainsKey(team.TeamIdentifier)) return;

            _teams.Add(team.TeamIdentifier, new Team
            {
                TeamIdentifier = team.TeamIdentifier,
                TeamName = team.TeamName,
                TeamHandicap = team.TeamHandicap,
                LastPlayerId = 1
            });
        }

        public int? CreateLastPlayerId(string bowlerTeamIdentifier)
        {
            var team = GetTeam(bowlerTeamIdentifier);
            if (team == null)
                return null;

            // Returns the current id, then advances it for the next player.
            return team.LastPlayerId++;
        }
    }
}
