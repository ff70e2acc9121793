/*
 * Fluent builder for a Game cache row. The constructor fills defaults: empty pin and speed arrays,
 * not sent, competition 1, game number 1, not cross-lane, game type 0 and score type 0. Each With
 * call overrides one field.
 */
using System;
using System.Xml.Serialization;
using Quatetro.Bradevo.Service.DB.Models;

namespace Quatetro.Bradevo.Service.DB.Builders
{
    public class GameBuilder
    {
        private Game _game;
        public GameBuilder()
        {
            _game = new Game()
            {
                PinsArray = new int[]{},
                SpeedArray = new int[]{},
                IsSent = false,
                Created = DateTime.Now,
                Modified = DateTime.Now,
                ActivePlayer = 0,
                CompetitionId = 1,
                GameType = 0,
                IsCrossLane = false,
                GameNumber = 1,
                ScoreType = 0,
            };
        }

        public GameBuilder WithPlayerName(string playerName)
        {
            _game.PlayerName = playerName;
            return this;
        }

        public GameBuilder WithTeamName(string teamName)
        {
            _game.TeamName = teamName;
            return this;
        }

        public GameBuilder WithPins(string pins)
        {
            _game.Pins = pins;
            return this;
        }

        public GameBuilder WithSpeeds(string speeds)
        {
            _game.Speed = speeds;
            return this;
        }

        public GameBuilder WithBradevoId(string bradevoId)
        {
            _game.BradevoId = bradevoId;
            return this;
        }

        public GameBuilder WithGameNumber(int gameNumber)
        {
            _game.GameNumber = gameNumber;
            return this;
        }
        
        /// <summary>
        /// Returns the shared instance, so one builder yields one game.
        /// </summary>
        public Game Build()
        {
            return _game;
        }
    }
}
