/*
 * Opens one SQLite connection to a cache file under the data path, keeps it in a static field, and
 * makes sure the games and competitions tables exist. Initialize must run first: GetConnection,
 * ClearTables and DropTables all use the stored connection, and GetConnection returns null before
 * that. ClearTables empties both tables but keeps them, while DropTables removes them, and a later
 * Initialize creates them again. Errors in the clear and drop steps are logged and not rethrown.
 */
using Dapper;
using Quatetro.Bradevo.Common.Utils;
using NLog;
using System;
using System.Data;
using System.Data.SQLite;

namespace Quatetro.Bradevo.Service.DB
{
    public static class DBInitializer
    {
        private static readonly ILogger Logger = Common.Utils.Logger.Default;
        /// <summary>
        /// Shared by every static method and replaced each time Initialize runs.
        /// </summary>
        private static SQLiteConnection _dbConnection;

        public static SQLiteConnection Initialize()
        {
            // The connection must be stored before CreateTables runs, because CreateTables reads
            // the static field rather than this local.
            SQLiteConnection dbConnection = OpenConnection();
            CreateTables();

            return dbConnection;
        }

        public static SQLiteConnection GetConnection()
        {
            return _dbConnection;
        }

        private static SQLiteConnection OpenConnection()
        {
            var path = "Cache_v2-1.sqlite";
            // The cache file name is resolved against the data path by PathUtils.getDataPath.
            _dbConnection = new SQLiteConnection($"Data Source={PathUtils.getDataPath(path)};Version=3;");
            _dbConnection.Open();

            return _dbConnection;
        }

        public static void ClearTables()
        {
            try
            {
                // Rows are removed but the tables stay. Because Id uses AUTOINCREMENT, SQLite
                // keeps its counter, so new rows do not reuse the deleted Ids.
                _dbConnection.Execute(
                    @"DELETE FROM games;
                                    DELETE FROM competitions;");
            }
            catch (Exception ex)
            {
                Logger.Error("An error occurred while removing values the database tables. " + ex.Message);
            }
        }

        public static void DropTables()
        {
            try
            {
                // Any failure, including a table that is already missing, is logged and swallowed.
                _dbConnection.Execute(
                    @"DROP table games; DROP table competitions;");
            }
            catch (Exception)
            {
                Logger.Error("An error occurred while droping tables games and competitions");
            }
        }

        private static void CreateTables()
        {
            SQLiteCommand command = new SQLiteCommand();
            command.Connection = _dbConnection;
            command.CommandType = CommandType.Text;
            // IF NOT EXISTS lets this run on every start without touching existing tables or rows.
            // The UNIQUE NOT NULL identifier makes a second insert of the same competition fail,
            // and CompetitionRepository.SaveCompetition reports that as false.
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
                //open connection
                if (_dbConnection != null && _dbConnection.State == ConnectionState.Closed)
                {
                    _dbConnection.Open();
                }

                command.ExecuteNonQuery();
            }
            catch (SQLiteException ex)
            {
                // Only SQLiteException is caught here; other exceptions reach Initialize's caller
                // after the finally block disposes the command.
                Logger.Error("An error occurred while creating database tables. " + ex.Message);
            }
            finally
            {
                command.Dispose();
            }
        }
    }
}
