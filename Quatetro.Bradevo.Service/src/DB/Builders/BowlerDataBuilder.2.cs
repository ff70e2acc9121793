/*
 * Fills one SNSDataBowler through chained setters that each return the same builder, then hands
 * that object out from Build.
 */
using Quatetro.Bradevo.Service.DB.Structs;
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
        /// Build returns the held instance, not a copy, so setters called after Build still change
        /// the object already returned.
        /// </summary>
        public SNSDataBowler Build()
        {
            return _snsDataBowler;
        }

    }
}
