/*
 * Stores and looks up competition identifiers in the competitions table with Dapper, over a
 * connection supplied by the caller; errors are logged and become false or null instead of being
 * thrown.
 */
using System;
using System.Data.SQLite;
using Dapper;
using Quatetro.Bradevo.Service.DB.Models;
using NLog;

namespace Quatetro.Bradevo.Service.DB.Repositories
{
    public class CompetitionRepository
    {
        private readonly SQLiteConnection _dbConnection;
        private static readonly ILogger Logger = Common.Utils.Logger.Default;

        public CompetitionRepository(SQLiteConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        public bool SaveCompetition(Competition competition)
        {
            try {
                // A null or empty identifier is refused before the database is touched; a null
                // competition throws here and is caught below, giving false.
                if (string.IsNullOrEmpty(competition.CompetitionIdentifier))
                {
                    return false;
                }
                var result = _dbConnection.Execute(@"INSERT INTO competitions (CompetitionIdentifier) VALUES (@CompetitionIdentifier);", competition);
                return result > 0;
            } catch (Exception ex) {
                Logger.Error(ex);
            }

            return false;
        }

        public Competition FetchCompetitionByIdentifier(string bradevoIdentifier)
        {
            try
            {
                // No match gives null, the same as a failed query, so callers cannot tell the two
                // apart.
                return _dbConnection.QueryFirstOrDefault<Competition>(@"SELECT * FROM competitions WHERE CompetitionIdentifier = @identifier", new { identifier = bradevoIdentifier });
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return null;
        }
    }
}
