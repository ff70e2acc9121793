/*
 * Reads and writes rows of the SQLite games table through Dapper on one connection supplied by the
 * caller. Every method catches its own exceptions, logs them and returns null, false or an empty
 * list, so callers must check results. SaveGame removes only sent copies before inserting, so
 * several unsent rows can share a BradevoId and the lookup by that identifier takes the one with
 * the highest Id.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Dapper;
using Dapper.Contrib.Extensions;
using Quatetro.Bradevo.Service.DB.Models;
using NLog;

namespace Quatetro.Bradevo.Service.DB.Repositories
{
	public class GameRepository
	{
		private static readonly ILogger Logger = Common.Utils.Logger.Default;
		/// <summary>
		/// Held for the lifetime of the repository; nothing in this class opens or closes it.
		/// </summary>
		private readonly SQLiteConnection _dbConnection;

		public GameRepository(SQLiteConnection dbConnection)
		{
			_dbConnection = dbConnection;
		}

		public Game FetchGameByBradevoId(string bradevoId)
		{
			try
			{
				// Ordered by Id so Last() gives the newest row for this identifier; null comes
				// back when nothing matches or the query fails.
				List<Game> games = _dbConnection.Query<Game>("SELECT * FROM games WHERE BradevoId = @identifier ORDER BY Id", new { identifier = bradevoId })?.ToList();

				if (games.Count > 0)
				{
					return games.Last();
				}
			}
			catch (Exception e)
			{
				Logger.Error(e);
			}

			return null;
		}
		
		public IList<Game> FetchUnsentGames(int limit = 50)
		{
			try
			{
				// Only unsent rows that already have a player number, oldest first and at most
				// limit rows; on failure an empty list lets a caller's loop simply do nothing.
				return _dbConnection.Query<Game>(
					"SELECT * FROM games WHERE Sent = 0 AND PlayerNumber > -1 ORDER BY Id LIMIT @limit;",
					new {limit}).ToList();
			}
			catch (Exception e)
			{
				Logger.Error("Error fetching unsent games from the database: " + e.Message);
			}

			return new List<Game>();
		}

		public bool SaveGame(Game game)
		{
			try
			{
				// Sent copies of this game are cleared first while unsent ones stay; a failure
				// here is only logged and the insert still runs.
				_dbConnection.Execute("DELETE FROM games WHERE BradevoId == @BradevoId AND Sent = 1", new { game.BradevoId });
				
				// With Duplication Fix 
				if (game.PlayerNumber > 0) 
				{
					// Also drops sent rows holding the same lane and player number; skipped when
					// PlayerNumber is 0 or -1.
					_dbConnection.Execute("DELETE FROM games WHERE LaneNumber = @LaneNumber AND PlayerNumber = @PlayerNumber AND Sent = 1", new { game.LaneNumber, game.PlayerNumber }); 
				}
			}
			catch (Exception e)
			{
				Logger.Error(e);
			}

			try
			{
				// Insert leaves out the [Computed] properties and returns the new row id, so a
				// positive value means a row was written.
				return _dbConnection.Insert(game) > 0;
			}
			catch (Exception e)
			{
				Logger.Error(e);
			}

			return false;
		}

		public bool UpdateGame(Game game)
		{
			try
			{
				// Dapper.Contrib matches the row on Id; true means a row was changed.
				return _dbConnection.Update<Game>(game);
			}
			catch (Exception e)
			{
				Logger.Error("Error updating player number player with bradevo id $" + game.BradevoId + ": " + e.Message);
			}
			return false;
		}
		
		public bool UpdateGameAsSent(Game game)
		{
			try
			{
				int result = _dbConnection.Execute(
					"UPDATE games SET Sent = 1 WHERE Id = @Id;",
					new {game.Id});
				return result > 0;
			}
			catch (Exception e)
			{
				Logger.Error("Error setting game as sent with bradevo id $" + game.BradevoId + ": " +
				              e.Message);
			}

			return false;
		}

		public bool UpdatePlayerNumberForPlayer(Game game)
		{
			try
			{
				// Touches every row with this BradevoId, sent or not.
				int result = _dbConnection.Execute(
					"UPDATE games SET PlayerNumber = @PlayerNumber WHERE BradevoId = @BradevoId;",
					new {game.BradevoId, game.PlayerNumber});
				return result > 0;
			}
			catch (Exception e)
			{
				Logger.Error("Error updating player number player with bradevo id $" + game.BradevoId + ": " +
				              e.Message);
			}

			return false;
		}
		
		public bool UpdateGameNumberForPlayer(Game game)
		{
			try
			{
				int result = _dbConnection.Execute(
					"UPDATE games SET GameNumber = @GameNumber WHERE BradevoId = @BradevoId AND PlayerName = @PlayerName;",
					new {game.BradevoId, game.PlayerName, game.GameNumber});
				return result > 0;
			}
			catch (Exception e)
			{
				Logger.Error("Error updating player number player with bradevo id $" + game.BradevoId + ": " +
				              e.Message);
			}

			return false;
		}

		public bool ExistGame(Game game)
		{
			try
			{
				// Sent rows with the same values are not counted.
				List<Game> gamesFound = _dbConnection.Query<Game>(
					"SELECT * FROM games WHERE BradevoId = @BradevoId AND PlayerName = @PlayerName AND GameNumber = @GameNumber AND Sent = 0;",
					new {game.BradevoId, game.PlayerName, game.GameNumber}).ToList();

				return gamesFound.Count > 0;
			}
			catch (Exception e)
			{
				Logger.Error("Error updating player number player with bradevo id $" + game.BradevoId + ": " +
				              e.Message);
			}

			return false;
		}
	}
}
