/*
 * Builds an SNSDataScoresheet from comma-separated pin masks, optional ball scores and a set of
 * corrected ball positions, grouping balls into frames of two. Build fills and returns the same
 * scoresheet instance on every call, replacing its Frames each time.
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
        private SNSDataScoresheet _scoresheet;
        
        private int[] _pins;
        
        private int[] _scores;
    
        /// <summary>
        /// Zero-based ball positions, indexing into the pin list, that are marked as score
        /// corrected.
        /// </summary>
        private IList<int> _scoreCorrected;

        public DatasheetBuilder()
        {
            _scoreCorrected = new List<int>();
            _pins = new int[]{};
            _scores = new int[]{};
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
            var balls = new List<SNSScoresheetBall>();
            IList<SNSScoresheetFrame> frames = new List<SNSScoresheetFrame>();
            
            for (int index = 0; index < _pins.Length; index++)
            {
                var pins = _pins[index];
                // A ball with no matching score gets 0, and every ball gets a fixed BallSpeed of
                // 3000.
                var ball = new SNSScoresheetBall
                {
                    PinMask = pins,
                    BallSpeed = 3000,
                    IsScoreCorrected = _scoreCorrected.Contains(index),
                    BallScore = index < _scores.Length ? _scores[index] : 0,
                };
                balls.Add(ball);
                
                // A frame closes after every second ball by absolute index or after the last ball,
                // so five pins give frames of 2, 2 and 1 balls.
                if (((index + 1) % 2 == 0 || (index + 1) == _pins.Length))
                {
                    frame.Balls = balls.ToArray();
                    balls.Clear();
                    frames.Add(frame);

                    frame = new SNSScoresheetFrame();
                    //Skip next correction
                    if (index < _scores.Length && _scores[index] == 10 && _scoreCorrected.Contains(index))
                    {
                        // When a frame closes on a ball scored 10 whose position is corrected, the
                        // next ball is dropped entirely. Example: with five pins, scores[1] = 10
                        // and position 1 corrected, balls 0 and 1 form a frame, ball 2 is skipped,
                        // ball 3 alone closes the next frame because index 3 is odd, and ball 4
                        // forms the last, giving frames of 2, 1 and 1 balls.
                        index++;
                    }
                }
            }
            _scoresheet.Frames = frames.ToArray();
            return _scoresheet;
        }
    }
}
