/*
 * Keeps per-lane state in memory, keyed by lane number, and hands out player numbers from a
 * per-lane counter. CreateOrResetLane must run for a lane before CreateLastPlayerNumber, which
 * uses the lane without a null check. A lane that is not issued returns -1 until a frame number
 * above its recorded last frame arrives; that issues the lane and starts numbering.
 */
using System.Collections.Generic;
using Quatetro.Bradevo.Service.DB.Models;
using Quatetro.Bradevo.Service.Packages;
namespace Quatetro.Bradevo.Service.BusinessLogic
{
    public class LaneManager
    {
        private readonly Dictionary<int, Lane> _lanes = new Dictionary<int, Lane>();

        public Lane GetLane(int laneNumber)
        {
            return _lanes.ContainsKey(laneNumber) ? _lanes[laneNumber] : null;
        }

        public void CreateOrResetLane(int laneNumber, bool issued = true, int lastFrameNumber = 0)
        {
            if (_lanes.ContainsKey(laneNumber))
            {
                // Resetting restarts numbering at 1.
                _lanes[laneNumber].LastPlayerNumber = 1;
                _lanes[laneNumber].Issued = issued;
                _lanes[laneNumber].LastFrameNumber = lastFrameNumber;
            }
            else
                _lanes.Add(laneNumber, new Lane
                {
                    Issued = issued,
                    LaneNumber = laneNumber,
                    LastPlayerNumber = 1,
                    LastFrameNumber = lastFrameNumber
                });
        }

        public int CreateLastPlayerNumber(int laneNumber, int frameNumber = -1)
        {
            var lane = GetLane(laneNumber);
            if (lane.Issued)
                return lane.LastPlayerNumber++;

            if (frameNumber > lane.LastFrameNumber)
            {
                lane.Issued = true;
                return lane.LastPlayerNumber++;
            }

            lane.LastFrameNumber = frameNumber;
            return -1;
        }
    }
}
