/*
 * Sets the foul flag, frame number and ball number on a single SNSDataBall. Each setter returns
 * the builder so calls chain, and values that are never set keep whatever SNSDataBall's
 * constructor gives them.
 */
using Quatetro.Bradevo.Service.Packages.SNSStructure;

namespace Quatetro.Bradevo.Service.DB.Builders
{
    public class DataBallBuilder
    {
        private SNSDataBall _snsDataBall;

        public DataBallBuilder()
        {
            _snsDataBall = new SNSDataBall();
        }

        public DataBallBuilder WithBallFoul(bool isFoul)
        {
            _snsDataBall.IsFoul = isFoul;
            return this;
        }

        public DataBallBuilder WithFrameNumber(int frameNumber)
        {
            _snsDataBall.FrameNumber = frameNumber;
            return this;
        }

        public DataBallBuilder WithBallNumber(int ballNumber)
        {
            _snsDataBall.BallNumber = ballNumber;
            return this;
        }

        /// <summary>
        /// Each Build call returns the same object.
        /// </summary>
        public SNSDataBall Build()
        {
            return _snsDataBall;
        }
    }
}
