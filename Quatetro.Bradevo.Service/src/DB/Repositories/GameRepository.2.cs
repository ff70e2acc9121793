/*
 * Reads and writes game rows in the games table of one shared SQLite connection through Dapper.
 * Each method catches its own exceptions, logs them and returns null, false or an empty list, so a
 * caller can't tell a failure from finding no rows. SaveGame always inserts a new row and only
 * deletes older rows already marked sent, so a BradevoId can have several rows; the fetch methods
 * therefore take the highest Id. Unsent rows are read by FetchUnsentGames and then flagged one by
 * one with UpdateGameAsSent.
 */
using Quatetro.Bradevo.Common.Utils;
using Quatetro.Bradevo.Service.DB.Models;
using NLog;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Quatetro.Bradevo.Service.DB.Repositories
{
  public class GameRepository
  {
    private readonly SQLiteConnection _dbConnection;
    private static readonly ILogger Logger = global::Quatetro.Bradevo.Common.Utils.Logger.Default;

    public GameRepository(SQLiteConnection dbConnection)
    {
      _dbConnection = dbConnection;
    }

    public Game FetchGameByBradevoId(string bradevoId)
    {
      try
      {
        // Several rows can share a BradevoId, so the highest Id (the last one inserted) is taken
        // as the current game.
        var games = _dbConnection.Query<Game>("SELECT * FROM games WHERE BradevoId = @identifier ORDER BY Id", new {identifier = bradevoId})?.ToList();
        if(games.Count > 0) 
          return games.Last();
      }
      catch (Exception ex)
      {
        Logger.Error(ex);
      }

      return null;
    }

    public Game FetchGameByBradevoIdAndLaneNumber(string bradevoId, int laneNumber)
    {
      try
      {
        // Narrowed to one lane because the same BradevoId can hold rows on several lanes; the
        // newest row on that lane wins.
        var games = _dbConnection.Query<Game>("SELECT * FROM games WHERE BradevoId = @identifier AND LaneNumber = @lane ORDER BY Id", new { identifier = bradevoId, lane = laneNumber })?.ToList();
        if (games.Count > 0)
          return games.Last();
      }
      catch (Exception ex)
      {
        Logger.Error(ex);
      }

      return null;
    }

    public IList<Game> FetchUnsentGames(int limit = 50)
    {
      try
      {
        // Oldest rows first, at most limit of them (50 by default); rows whose PlayerNumber is
        // still -1 stay out until a player number is written.
        return _dbConnection.Query<Game>("SELECT * FROM games WHERE Sent = 0 AND PlayerNumber > -1 ORDER BY Id LIMIT @limit;", new { limit = limit })
          .ToList();
      }
      catch (Exception ex)
      {
        Logger.Error($"Error fetching unsent games from the database: {ex.Message}");
      }

      return new List<Game>();
    }

    /// <summary>
    /// The delete and the insert are in separate try blocks, so a failed delete still lets the new
    /// version be inserted.
    /// </summary>
    public bool SaveGame(Game game)
    {
      // delete older versions of the same game as we have now received it again
      try
      {
        // Only rows already marked sent are removed; older unsent versions remain and will still
        // be returned by FetchUnsentGames.
        _dbConnection.Execute("DELETE FROM games WHERE BradevoId == @BradevoId AND Sent = 1", new {BradevoId = game.BradevoId});
        // A PlayerNumber of 0 or -1 skips the lane and player cleanup, so only games with a
        // positive number clear sent rows of the same lane slot.
        if (game.PlayerNumber > 0)
        {
          _dbConnection.Execute("DELETE FROM games WHERE LaneNumber = @LaneNumber AND PlayerNumber = @PlayerNumber AND Sent = 1", new {LaneNumber = game.LaneNumber, PlayerNumber = game.PlayerNumber});
        }
      }
      catch (Exception ex)
      {
        Logger.Error(ex);
      }

      // insert new version of the game
      try
      {
        // Dapper.Contrib's Insert returns the new row's key, so a value above zero means a row was
        // written.
        return _dbConnection.Insert(game) > 0;
      }
      catch (Exception ex)
      {
        Logger.Error(ex);
      }

      return false;
    }

    public bool UpdateGame(Game game)
    {
      try
      {
        // Dapper.Contrib matches the row by the Id key; a game with Id 0 matches no row and yields
        // false.
        return _dbConnection.Update(game);
      }
      catch (Exception ex)
      {
        Logger.Error($"Error updating player number player with bradevo id ${game.BradevoId}: {ex.Message}");
      }

      return false;
    }

    public bool UpdateGameAsSent(Game game)
    {
      try
      {
        // Keyed by Id, so only this exact row is marked; other rows of the same BradevoId keep
        // their flag.
        return _dbConnection.Execute("UPDATE games SET Sent = 1 WHERE Id = @Id;", new {Id = game.Id}) > 0;  
      }
      catch (Exception ex)
      {
        Logger.Error($"Error setting game as sent with bradevo id ${game.BradevoId}: {ex.Message}");
      }

      return false;
    }

    public bool UpdatePlayerNumberForPlayer(Game game)
    {
      try
      {
        // Changes every row with this BradevoId, whichever lane or game number it has.
        return _dbConnection.Execute("UPDATE games SET PlayerNumber = @PlayerNumber WHERE BradevoId = @BradevoId;", new { BradevoId = game.BradevoId, PlayerNumber = game.PlayerNumber }) > 0;
      }
      catch (Exception ex)
      {
        Logger.Error($"Error updating player number player with bradevo id ${game.BradevoId}: {ex.Message}");
      }
      return false;
    }

    public bool UpdateGameNumberForPlayer(Game game)
    {
      try
      {
        // Matches on BradevoId and PlayerName together; with a null PlayerName the SQL equality
        // never holds, so no rows change and false is returned.
        return _dbConnection.Execute("UPDATE games SET GameNumber = @GameNumber WHERE BradevoId = @BradevoId AND PlayerName = @PlayerName;", new { BradevoId = game.BradevoId, PlayerName = game.PlayerName, GameNumber = game.GameNumber }) > 0;
      }
      catch (Exception ex)
      {
        Logger.Error($"Error updating player number player with bradevo id ${game.BradevoId}: {ex.Message}");
      }
      return false;
    }

    public bool ExistGame(Game game)
    {
      try
      {
        // Only unsent rows count: a row with the same BradevoId, name and game number that is
        // already marked sent gives false.
        return _dbConnection.Query<Game>("SELECT * FROM games WHERE BradevoId = @BradevoId AND PlayerName = @PlayerName AND GameNumber = @GameNumber AND Sent = 0;", new { BradevoId = game.BradevoId, PlayerName = game.PlayerName, GameNumber = game.GameNumber }).ToList().Count > 0;
      }
      catch (Exception ex)
      {
        Logger.Error($"Error updating player number player with bradevo id ${game.BradevoId}: {ex.Message}");
      }
      return false;
    }
  }
}
