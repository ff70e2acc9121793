/*
 * Owns the single SQLite connection to the local game cache. Initialize opens the file and creates
 * the games and competitions tables when missing, keeping the connection in a static field that
 * GetConnection hands out; until Initialize runs, GetConnection returns null. ClearTables deletes
 * all rows and DropTables removes both tables, and each logs failures instead of throwing.
 */
using System.Data.SQLite;
using Dapper;
using Quatetro.Bradevo.Common.Utils;
using NLog;

namespace Quatetro.Bradevo.Service.DB
{
    public static class DBInitializer
    {
        /// <summary>
        /// Set by OpenConnection and shared by every caller of GetConnection.
        /// </summary>
        private static SQLiteConnection _dbConnection;
        private static readonly ILogger Logger = Common.Utils.Logger.Default;
        
        public static SQLiteConnection Initialize()
        {
            var connection = OpenConnection();
            CreateTables();
            return connection;
        }

        public static SQLiteConnection GetConnection()
        {
            return _dbConnection;
        }

        private static SQLiteConnection OpenConnection()
        {
            // The file path comes from PathUtils.getDataPath; Version=3 selects the SQLite 3
            // format.
            string connectionString = $"Data Source={PathUtils.getDataPath("Cache_v2-1.sqlite")};Version=3;";

            _dbConnection = new SQLiteConnection(connectionString);
            _dbConnection.Open();
            return _dbConnection;
        }

        public static void ClearTables()
        {
            try
            {
                // Both statements run in one Execute; AUTOINCREMENT counters stay in
                // sqlite_sequence, so new rows keep numbering above the highest earlier Id.
                _dbConnection.Execute(@"DELETE FROM games;
                                    DELETE FROM competitions;");
            }
            catch (System.Exception e)
            {
                Logger.Error("An error occurred while removing values the database tables. " + e.Message);
            }

        }

        public static void DropTables()
        {
            try
            {
                _dbConnection.Execute(@"DROP table games; DROP table competitions;");
            }
            catch (System.Exception)
            {
                Logger.Error("An error occurred while droping tables games and competitions");
            }

        }
        private static void CreateTables()
        {
            // Both CREATE statements share one command text; IF NOT EXISTS keeps existing tables
            // and their rows, so this can run on every start without losing data.
            var command = new SQLiteCommand();
            command.Connection = _dbConnection;
            command.CommandType = System.Data.CommandType.Text;
            // CompetitionIdentifier is UNIQUE NOT NULL, so the database rejects a duplicate
            // insert.
            command.CommandText = @"CREATE TABLE IF NOT EXISTS games (
                                        Id INTEGER PRIMARY KEY ASC AUTOINCREMENT,
                                        PlayerName TEXT,
                                        TeamName TEXT,
                                        Pins TEXT,
                                        Speed TEXT,
                                        LaneNumber INTEGER,
                                        GameNumber INTEGER,
                                        ScoreTotal INTEGER,
                                        PlayerId INTEGER,
                                        PlayerNumber INTEGER,
                                        VerificationId INTEGER,
                                        CompetitionId INTEGER,
                                        ActivePlayer INTEGER,
                                        GameType INTEGER,
                                        ScoreType INTEGER,
                                        PlayerHcp INTEGER,
                                        TeamHcp INTEGER,
                                        CrossLane INTEGER,
                                        Sent INTEGER,
                                        BradevoId TEXT,
                                        Modified TEXT,
                                        Created TEXT);
                                        
                                    CREATE TABLE IF NOT EXISTS competitions (
                                        Id INTEGER PRIMARY KEY ASC AUTOINCREMENT,
                                        CompetitionIdentifier CHAR(32) UNIQUE NOT NULL);";

            try
            {
                // Only a connection that is closed is reopened here.
                if (_dbConnection != null && _dbConnection.State == System.Data.ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }
                command.ExecuteNonQuery();
            }
            catch (SQLiteException e)
            {
                // Only SQLiteException is caught and logged, so Initialize still returns the
                // connection even if the tables were not created; finally disposes the command
                // either way.
                Logger.Error("An error occurred while creating database tables. " + e.Message);
            }
            finally
            {
                command.Dispose();
            }
        }
    }
}
