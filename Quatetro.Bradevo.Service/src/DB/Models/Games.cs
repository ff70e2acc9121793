/*
 * One player's game, shaped both as a games-table row for Dapper.Contrib and as a JSON object for
 * Newtonsoft.Json. Arrays and booleans needed in JSON are marked [Computed] so inserts and updates
 * skip them, while paired text or integer properties hold the stored form and convert on every get
 * and set. GameCompleted copies a Game and adds begin and end times to its JSON.
 */
using System;
using Dapper.Contrib.Extensions;
using Newtonsoft.Json;

namespace Quatetro.Bradevo.Service.DB.Models
{
    public class Game
    {

        [JsonProperty(PropertyName = "playerName")]
        public string PlayerName { get; set; }

        /// <summary>
        /// JsonIgnore wins over the JsonProperty name, so this is neither serialized nor written by
        /// Insert or Update.
        /// </summary>
        [JsonProperty(PropertyName = "teamId")]
        [JsonIgnore]
        [Computed]
        public string TeamId { get; set; }

        [JsonProperty(PropertyName = "teamName")]
        public string TeamName { get; set; }
        
        /// <summary>
        /// Stored form of the pins; reading builds it from PinsArray and assigning it replaces
        /// PinsArray, so one is always derived from the other.
        /// </summary>
        [JsonIgnore]
        public string Pins
        {
            get => DBUtils.IntArrayToCommaSeparatedString(PinsArray);
            set => PinsArray = DBUtils.CommaSeparatedStringToIntArray(value);
        }
        
        /// <summary>
        /// Sent as pins in JSON while the table gets Pins instead.
        /// </summary>
        [JsonProperty(PropertyName = "pins")]
        [Computed]
        public int[] PinsArray { get; set; }

        /// <summary>
        /// Same pairing as Pins, for speed values.
        /// </summary>
        [JsonIgnore]
        public string Speed
        {
            get => DBUtils.IntArrayToCommaSeparatedString(SpeedArray);
            set => SpeedArray = DBUtils.CommaSeparatedStringToIntArray(value);
        }

        [JsonProperty(PropertyName = "speed")]
        [Computed]
        public int[] SpeedArray { get; set; }

        
        [JsonProperty(PropertyName = "laneNumber")]
        public int LaneNumber { get; set; }

        [JsonProperty(PropertyName = "gameNumber")]
        public int GameNumber { get; set; }

        
        [JsonProperty(PropertyName = "activePlayer")]
        public int ActivePlayer { get; set; }

        
        [JsonProperty(PropertyName = "scoreTotal")]
        public int ScoreTotal { get; set; }

        
        [JsonProperty(PropertyName = "playerId")]
        public int PlayerId { get; set; }
        
        
        [JsonProperty(PropertyName = "playerNumber")]
        public int PlayerNumber { get; set; }


        [JsonProperty(PropertyName = "verificationId")]
        public int VerificationId { get; set; }
        

        [JsonProperty(PropertyName = "competitionId")]
        public int CompetitionId { get; set; }

        [JsonProperty(PropertyName = "gameType")]
        public int GameType { get; set; }


        [JsonProperty(PropertyName = "scoreType")]
        public int ScoreType { get; set; }

        
        [JsonProperty(PropertyName = "playerHcp")]
        public int PlayerHcp { get; set; }


        [JsonProperty(PropertyName = "teamHcp")]
        public int TeamHcp { get; set; }
        
        /// <summary>
        /// Stored as 1 or 0; any stored value other than 1 reads back as not cross-lane.
        /// </summary>
        [JsonIgnore]
        public int CrossLane {
            get => IsCrossLane ? 1 : 0;
            set => IsCrossLane = value == 1;
        }
        
        [JsonProperty(PropertyName = "crossLane")]
        [Computed]
        public bool IsCrossLane { get; set; }
        
        
        /// <summary>
        /// Integer flag matched by the unsent and mark-as-sent queries; kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public int Sent {
            get => IsSent ? 1 : 0;
            set => IsSent = value == 1;
        }
        
        [JsonIgnore]
        [Computed]
        public bool IsSent { get; set; }


        [JsonProperty(PropertyName = "bradevoId")]
        public string BradevoId { get; set; }
        
        
        /// <summary>
        /// Dapper.Contrib uses it as the key by its name; DataProcessor treats a value above 0 as a
        /// row already in the table.
        /// </summary>
        [JsonIgnore]
        public int Id { get; set; }
        
        
        [JsonIgnore]
        public DateTime Created { get; set; }
        
        
        [JsonIgnore]
        public DateTime Modified { get; set; }
    }

    public class GameCompleted : Game
    {

        /// <summary>
        /// Pins, Sent, Speed and CrossLane go through their converters before PinsArray, IsSent,
        /// SpeedArray and IsCrossLane are assigned directly, so the copy ends up sharing the
        /// source's array instances.
        /// </summary>
        public GameCompleted(Game game)
        {
            Created = game.Created;
            Modified = game.Modified;
            Id = game.Id;
            Pins = game.Pins;
            Sent = game.Sent;
            Speed = game.Speed;
            ActivePlayer = game.ActivePlayer;
            BradevoId = game.BradevoId;
            CompetitionId = game.CompetitionId;
            CrossLane = game.CrossLane;
            GameNumber = game.GameNumber;
            GameType = game.GameType;
            IsSent = game.IsSent;
            LaneNumber = game.LaneNumber;
            PinsArray = game.PinsArray;
            PlayerHcp = game.PlayerHcp;
            PlayerId = game.PlayerId;
            PlayerName = game.PlayerName;
            ScoreTotal = game.ScoreTotal;
            ScoreType = game.ScoreType;
            SpeedArray = game.SpeedArray;
            TeamHcp = game.TeamHcp;
            TeamId = game.TeamId;
            TeamName = game.TeamName;
            VerificationId = game.VerificationId;
            IsCrossLane = game.IsCrossLane;
        }
        
        /// <summary>
        /// Read-only aliases that put the row's created and modified times into the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "gameBegun")]
        public DateTime GameBegun => Created;

        [JsonProperty(PropertyName = "gameEnded")]
        public DateTime GameEnd => Modified;
    }
}
