/*
 * Models one player's game as both a database row and an API JSON payload. Arrays and booleans
 * give the JSON shape, while the paired string and int properties (Pins, Speed, CrossLane, Sent)
 * are the columns Dapper.Contrib writes, because the array and bool forms are marked Computed and
 * left out of inserts and updates. Id and the timestamps are hidden from JSON. GameCompleted
 * copies a game and shows Created and Modified under gameBegun and gameEnded.
 */
using Dapper.Contrib.Extensions;
using Quatetro.Bradevo.Common.Structures;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Quatetro.Bradevo.Service.DB.Models
{
  public class Game
  {
    // properties for the API
    [JsonProperty(PropertyName = "playerName")]
    public string PlayerName { get; set; }
    [JsonProperty(PropertyName = "teamId"), JsonIgnore, Computed]
    public string TeamId { get; set; }
    [JsonProperty(PropertyName = "teamName")]
    public string TeamName { get; set; }
    /// <summary>
    /// Column form of PinsArray; it has no backing field, so reading it always converts the current
    /// array through DBUtils, and writing it replaces the array.
    /// </summary>
    [JsonIgnore]
    public string Pins
    {
      get => DBUtils.IntArrayToCommaSeparatedString(PinsArray);
      set => PinsArray = DBUtils.CommaSeparatedStringToIntArray(value);
    }
    [JsonProperty(PropertyName = "pins"), Computed]
    public int[] PinsArray { get; set; }
    /// <summary>
    /// Same pairing as Pins, backed by SpeedArray.
    /// </summary>
    [JsonIgnore]
    public string Speed
    {
      get => DBUtils.IntArrayToCommaSeparatedString(SpeedArray);
      set => SpeedArray = DBUtils.CommaSeparatedStringToIntArray(value);
    }
    [JsonProperty(PropertyName = "speed"), Computed]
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
    /// Column form of IsCrossLane; only the value 1 sets it true, so a stored 2 or -1 reads as
    /// false and is written back as 0.
    /// </summary>
    [JsonIgnore]
    public int CrossLane
    {
      get => IsCrossLane ? 1 : 0;
      set => IsCrossLane = value == 1;
    }
    [JsonProperty(PropertyName = "crossLane"), Computed]
    public bool IsCrossLane { get; set; }
    /// <summary>
    /// Column form of IsSent, with the same rule that only 1 means true; the repository filters and
    /// marks rows through this Sent column.
    /// </summary>
    [JsonIgnore]
    public int Sent
    {
      get => IsSent ? 1 : 0;
      set => IsSent = value == 1;
    }
    /// <summary>
    /// Ignored by JSON and by Dapper.Contrib, so the flag only reaches the table through Sent and
    /// never appears in the API payload.
    /// </summary>
    [JsonIgnore, Computed]
    public bool IsSent { get; set; }
    [JsonProperty(PropertyName = "bradevoId")]
    public string BradevoId { get; set; }

    // properties for the database
    [JsonIgnore]
    public int Id { get; set; }

    [JsonIgnore]
    public DateTime Created { get; set; }

    [JsonIgnore]
    public DateTime Modified { get; set; }
  }

  /// <summary>
  /// A game with every field copied from another, adding start and end times to its JSON.
  /// </summary>
  public class GameCompleted : Game
  {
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
      // Pins was already set through DBUtils, and this assignment then replaces that array with
      // the source's own reference, so both objects share one array.
      PinsArray = game.PinsArray;
      PlayerHcp = game.PlayerHcp;
      PlayerId = game.PlayerId;
      PlayerName = game.PlayerName;
      ScoreTotal = game.ScoreTotal;
      ScoreType = game.ScoreType;
      // Same as PinsArray: the array from the Speed setter is replaced by the source's reference.
      SpeedArray = game.SpeedArray;
      TeamHcp = game.TeamHcp;
      TeamId = game.TeamId;
      TeamName = game.TeamName;
      VerificationId = game.VerificationId;
      IsCrossLane = game.IsCrossLane;
    }

    /// <summary>
    /// Reuses Created, which is itself hidden from JSON, as the start time.
    /// </summary>
    [JsonProperty(PropertyName = "gameBegun")]
    public DateTime GameBegun => Created;

    [JsonProperty(PropertyName = "gameEnded")]
    public DateTime GameEnd => Modified;
  }
}
