/*
 * Builds one SNSDataTeam through chained setters, and WithBradevoIdentifier writes its argument
 * into TeamIdentifier. Build returns the held object itself, so repeated Build calls share one
 * instance and later setter calls change it.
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
