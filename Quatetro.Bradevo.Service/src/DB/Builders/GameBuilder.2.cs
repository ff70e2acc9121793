/*
 * Prepares a Game with fixed defaults, then lets callers chain overrides for the player and team
 * names, the pin and speed text, the id and the game number before Build returns that same object.
 */
using Quatetro.Bradevo.Service.DB.Models;
using System;

namespace Quatetro.Bradevo.Service.DB.Builders
{
    public class GameBuilder
    {
        private Game _game;

        public GameBuilder()
        {
            // Defaults are empty pin and speed arrays, not sent, competition 1, game 1, active
            // player, game type and score type 0, and no cross lane; Created and Modified each
            // read the local clock separately.
            _game = new Game
            {
                PinsArray = new int[0],
                SpeedArray = new int[0],
                IsSent = false,
                Created = DateTime.Now,
                Modified = DateTime.Now,
                ActivePlayer = 0,
                CompetitionId = 1,
                GameType = 0,
                IsCrossLane = false,
                GameNumber = 1,
                ScoreType = 0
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
        /// Build hands back the held instance, so With calls made after Build change the game
        /// already returned.
        /// </summary>
        public Game Build()
        {
            return _game;
        }
    }
}
