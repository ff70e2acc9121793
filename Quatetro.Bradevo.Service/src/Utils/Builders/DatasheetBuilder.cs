/*
 * Builds an SNSDataScoresheet from comma-separated pin and score strings, grouping the balls into
 * two-ball frames. Callers chain WithPins, WithBallScore and any number of WithScoreCorrection
 * calls, then call Build. Positions in all three refer to the same zero-based ball order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quatetro.Bradevo.Service.DB;
using Quatetro.Bradevo.Service.Packages.SNSStructure;

namespace Quatetro.Bradevo.Service.Utils.Builders
{
    public class DatasheetBuilder
    {
        /// <summary>
        /// Every Build call reuses this object and replaces only its Frames; the builder never sets
        /// GameNumber or MaxScore.
        /// </summary>
        private SNSDataScoresheet _scoresheet;
        private int[] _pins;
        private int[] _scores;

        /// <summary>
        /// Zero-based ball positions marked as corrected. Duplicates do no harm because Build only
        /// tests whether a position is in the list.
        /// </summary>
        private IList<int> _scoreCorrected;
        public DatasheetBuilder()
        {
            _scoreCorrected = new List<int>();
            _pins = new int[0];
            _scores = new int[0];
            _scoresheet = new SNSDataScoresheet();
        }

        public DatasheetBuilder WithPins(string pins)
        {
            _pins = DBUtils.CommaSeparatedStringToIntArray(pins);
            return this;
        }

        public DatasheetBuilder WithScoreCorrection(int scoreCorrectedPosition)
        {
            _scoreCorrected.Add(scoreCorrectedPosition);
            return this;
        }

        public DatasheetBuilder WithBallScore(string ballString)
        {
            _scores = DBUtils.CommaSeparatedStringToIntArray(ballString);
            return this;
        }

        public SNSDataScoresheet Build()
        {
            var frame = new SNSScoresheetFrame();
            var ballsList = new List<SNSScoresheetBall>();
            IList<SNSScoresheetFrame> frameList = new List<SNSScoresheetFrame>();

            var pins = _pins;
            // Example: five pins, scores 0,10 and a correction at position 1 give frames [0,1],
            // [3] and [4]. Closing frame [0,1] on a corrected 10 skips ball 2, and the last ball
            // then closes a frame by itself.
            for (int position = 0; position < pins.Length; position++)
            {
                // The pins decide how many balls there are. A position beyond the score list gets
                // score 0, and every ball gets the same fixed speed.
                SNSScoresheetBall ball = new SNSScoresheetBall
                {
                    PinMask = pins[position],
                    BallSpeed = 3000,
                    IsScoreCorrected = _scoreCorrected.Contains(position),
                    BallScore = position < _scores.Length ? _scores[position] : 0
                };
                ballsList.Add(ball);
                if ((position + 1) % 2 == 0 || position + 1 == pins.Length)
                {
                    frame.Balls = ballsList.ToArray();
                    ballsList.Clear();
                    frameList.Add(frame);
                    frame = new SNSScoresheetFrame();
                    if (position < _scores.Length && _scores[position] == 10 && _scoreCorrected.Contains(position))
                    {
                        position++;
                    }
                }
            }

            _scoresheet.Frames = frameList.ToArray();
            return _scoresheet;
        }
    }
}
