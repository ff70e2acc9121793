/*
 * Fluent builder that sets a bowler's series scratch total and identifier on one SNSDataBowler.
 */
using Quatetro.Bradevo.Service.Packages.SNSStructure;

namespace Quatetro.Bradevo.Service.DB.Builders
{
    public class BowlerDataBuilder
    {
        private SNSDataBowler _snsDataBowler;
        public BowlerDataBuilder()
        {
            _snsDataBowler = new SNSDataBowler();
        }

        public BowlerDataBuilder WithSeriesScratchTotal(int scoreTotal)
        {
            _snsDataBowler.SeriesScratchTotal = scoreTotal;
            return this;
        }

        public BowlerDataBuilder WithBradevoIdentifier(string bradevoId)
        {
            _snsDataBowler.IdentifierBradevo = bradevoId;
            return this;
        }

        /// <summary>
        /// Every call hands out the same object, so a separate bowler needs a new builder.
        /// </summary>
        public SNSDataBowler Build()
        {
            
            return _snsDataBowler;
        }
    }
}
