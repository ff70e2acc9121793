/*
 * Fluent builder that sets the foul flag, frame number and ball number on one SNSDataBall; each
 * With call returns the same builder.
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
        /// Returns the same instance every time, so With calls after Build still change a ball
        /// already handed out.
        /// </summary>
        public SNSDataBall Build()
        {
            return _snsDataBall;
        }
    }
}
