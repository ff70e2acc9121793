/*
 * Stores and looks up competition identifiers in the competitions table through Dapper, on a
 * connection supplied by the caller. Both methods log and swallow exceptions, so callers only ever
 * see false or null.
 */
using Dapper;
using Quatetro.Bradevo.Service.DB.Models;
using NLog;
using System;
using System.Data.SQLite;

namespace Quatetro.Bradevo.Service.DB.Repositories
{
    public class CompetitionRepository
    {
        private static readonly ILogger Logger = Common.Utils.Logger.Default;
        private readonly SQLiteConnection _dbConnection;

        public CompetitionRepository(SQLiteConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        public bool SaveCompetition(Competition competition)
        {
            try
            {
                // A null or empty identifier returns false without touching the database.
                if (string.IsNullOrEmpty(competition.CompetitionIdentifier))
                {
                    return false;
                }

                // Execute returns the affected row count, so one inserted row gives true. A
                // duplicate identifier breaks the UNIQUE constraint, throws, and ends in false.
                return _dbConnection.Execute(
                    "INSERT INTO competitions (CompetitionIdentifier) VALUES (@CompetitionIdentifier);",
                    competition) > 0;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return false;
        }

        public Competition FetchCompetitionByIdentifier(string bradevoIdentifier)
        {
            try
            {
                // Returns null both when no row matches and when the query fails.
                return _dbConnection.QueryFirstOrDefault<Competition>(
                    "SELECT * FROM competitions WHERE CompetitionIdentifier = @identifier",
                    new { identifier = bradevoIdentifier });
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return null;
        }
    }
}
