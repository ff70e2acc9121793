/*
 * Fluent builder that sets a team's name and identifier; the team is created in the constructor
 * and Build returns that same object each call, so later With calls still change it.
 */
using Quatetro.Bradevo.Service.Packages.SNSStructure;

namespace Quatetro.Bradevo.Service.DB.Builders
{
    public class DataTeamBuilder
    {
        private SNSDataTeam _snsDataTeam;

        public DataTeamBuilder()
        {
            _snsDataTeam = new SNSDataTeam();
        }

        public DataTeamBuilder WithName(string teamName)
        {
            _snsDataTeam.TeamName = teamName;
            return this;
        }

        public DataTeamBuilder WithBradevoIdentifier(string bradevoId)
        {
            _snsDataTeam.TeamIdentifier = bradevoId;
            return this;
        }

        public SNSDataTeam Build()
        {
            return _snsDataTeam;
        }
    }
}
