/*
 * Posts games the cache has not yet sent to the online platform. DequeueAndPostGames does nothing
 * unless both a centre uuid and a key were read from the registry at construction; otherwise it
 * blocks until PostGamesAsync finishes. That method takes pending games from GameManager,
 * serializes them with a fixed date format, wraps them with the key and sends them for the uuid.
 * Only after success does it mark each game sent through GameRepository.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Quatetro.Bradevo.Common.Utils;
using Quatetro.Bradevo.Service.BusinessLogic;
using Quatetro.Bradevo.Service.DB;
using Quatetro.Bradevo.Service.DB.Models;
using Quatetro.Bradevo.Service.DB.Repositories;
using NLog;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Quatetro.Bradevo.Service.Networking
{
    public class DataSender
    {
        private readonly GameRepository _gameRepository;
        private GameManager _gameManager;

        private APIManager _apiManager;
        private string bowlingCenterUuid;
        private string bowlingCenterKey;

        private readonly ILogger Logger = Common.Utils.Logger.Default;

        /// <summary>
        /// Set before the request and cleared on every exit after that, so a call arriving while a
        /// post runs returns without sending.
        /// </summary>
        bool isRequestInProgress = false;
        public DataSender(GameManager gameManager)
        {
            bowlingCenterUuid = LocalConfigManager.getRegistry("uuid") ?? "";
            bowlingCenterKey = LocalConfigManager.getRegistry("key") ?? "";
            _apiManager = new APIManager();
            _gameRepository = new GameRepository(DBInitializer.GetConnection());
            _gameManager = gameManager;
        }

        public void DequeueAndPostGames()
        {
            if (String.IsNullOrEmpty(bowlingCenterKey) || String.IsNullOrEmpty(bowlingCenterUuid)) return;
            Logger.Debug("Starting Games Dequeue and Post");
            // .Wait blocks the calling thread; exceptions inside are caught in PostGamesAsync.
            PostGamesAsync().Wait();
        }

        private async Task PostGamesAsync()
        {
            IList<Game> gamesToPost = _gameManager.GetGamesToPost();

            if (gamesToPost.Count == 0) return;
            if (isRequestInProgress)
                return;

            isRequestInProgress = true;
            Logger.Info($"Games to post {gamesToPost.Count}");
            try
            {
                IsoDateTimeConverter dateConverter= new IsoDateTimeConverter();
                // Dates become 24-hour text with a space in place of the ISO T and no time zone.
                dateConverter.DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
                // Every "-1111" in the serialized text is turned into JSON null.
                var jsonGameData = JsonConvert.SerializeObject(gamesToPost, new JsonConverter[] {dateConverter}).Replace("-1111","null");
                var jsonPayload = $@"{{""key"":""{bowlingCenterKey}"", ""changeset"":{jsonGameData}}}";
                Logger.Info($@"Payload: {jsonPayload.Replace(bowlingCenterKey, "***")}");
                bool success = await _apiManager.SendSystemData(bowlingCenterUuid, jsonPayload);
                if (!success)
                {
                    Logger.Info("Could not send the data through the API Manager");
                    isRequestInProgress = false;
                    return;
                }

                isRequestInProgress = false;
                Logger.Info("Api status: OK");
                Logger.Trace("Data sent: " + jsonGameData);

                // Games are marked sent only after the API reports success, so a failed post
                // leaves them for the next call; if marking stops partway, the rest are sent again
                // later.
                foreach (var game in gamesToPost)
                {
                    _gameRepository.UpdateGameAsSent(game);
                }
            }
            catch (Exception e)
            {
                isRequestInProgress = false;
                Logger.Error("Error on sent data: " + e.Message);
            }
        }
    }
}
