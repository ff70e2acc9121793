/*
 * Keeps an in-memory record for each lane number, holding the next player number to hand out and
 * whether the lane is issued. CreateOrResetLane must run for a lane before CreateLastPlayerNumber.
 */
using System.Collections.Generic;
using Quatetro.Bradevo.Service.Packages;

namespace Quatetro.Bradevo.Service.BusinessLogic
{
    using DB.Models;

    public class LaneManager
    {
        private readonly Dictionary<int, Lane> _lanes = new Dictionary<int, Lane>();

        public Lane GetLane(int laneNumber)
        {
            if (!_lanes.ContainsKey(laneNumber))
            {
                return null;
            }

            return _lanes[laneNumber];
        }

        /// <summary>
        /// Creating or resetting always restarts the player counter at 1, and an existing lane
        /// object is updated in place.
        /// </summary>
        public void CreateOrResetLane(int laneNumber, bool issued = true, int lastFrameNumber = 0)
        {
            if (_lanes.ContainsKey(laneNumber))
            {
                _lanes[laneNumber].LastPlayerNumber = 1;
                _lanes[laneNumber].Issued = issued;
                _lanes[laneNumber].LastFrameNumber = lastFrameNumber;
            }
            else
            {
                _lanes.Add(laneNumber, new Lane
                {
                    Issued = issued,
                    LaneNumber = laneNumber,
                    LastPlayerNumber = 1,
                    LastFrameNumber = lastFrameNumber
                });
            }
        }

        /// <summary>
        /// On an issued lane, returns the current number and then increments it. An unissued lane
        /// becomes issued once a frame above its stored last frame arrives; any other call stores
        /// that frame and returns -1. E.g. with last frame 0, frames 0 then 1 return -1 and then 1,
        /// leaving the counter at 2.
        /// </summary>
        public int CreateLastPlayerNumber(int laneNumber, int frameNumber=-1)
        {
            var lane = GetLane(laneNumber);

            if (lane.Issued)
            {
                return lane.LastPlayerNumber++;
            }
            else if (frameNumber > lane.LastFrameNumber)
            {
                lane.Issued = true;
                return lane.LastPlayerNumber++;
            }
            lane.LastFrameNumber = frameNumber;
            return -1;
        }
    }
}
