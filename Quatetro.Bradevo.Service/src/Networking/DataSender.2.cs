/*
 * Sends the games waiting to be posted to the API as one JSON changeset signed with the bowling
 * center key, then marks each sent game in the database. The credentials come from the registry at
 * construction, and an empty uuid or key makes every DequeueAndPostGames call return at once. The
 * call blocks until posting ends, and isRequestInProgress skips a pass while an earlier one has
 * not finished.
 */
using Quatetro.Bradevo.Common.Utils;
using Quatetro.Bradevo.Service.BusinessLogic;
using Quatetro.Bradevo.Service.DB;
using Quatetro.Bradevo.Service.DB.Repositories;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Quatetro.Bradevo.Service.Networking
{
    public class DataSender
    {
        private static readonly ILogger Logger = Common.Utils.Logger.Default;
        private readonly GameRepository _gameRepository;

        private GameManager _gameManager;
        private APIManager _apiManager;
        private string bowlingCenterUuid;
        private string bowlingCenterKey;

        private bool isRequestInProgress;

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
            // This guard also protects the masking below: string.Replace throws on an empty search
            // string, so an empty key would fail there.
            if (string.IsNullOrEmpty(bowlingCenterKey) || string.IsNullOrEmpty(bowlingCenterUuid)) return;
            Logger.Debug("Starting Games Dequeue and Post");

            // Wait blocks the caller until posting ends. An exception from GetGamesToPost, which
            // runs outside the try, comes back wrapped in an AggregateException.
            PostGamesAsync().Wait();
        }

        private async Task PostGamesAsync()
        {
            IList<DB.Models.Game> gamesToPost =
                _gameManager.GetGamesToPost();

            if (gamesToPost.Count == 0) return;
            if (isRequestInProgress) return;

            isRequestInProgress = true;
            Logger.Info(string.Format("Games to post {0}", gamesToPost.Count));

            try
            {
                var timeFormat = new Newtonsoft.Json.Converters.IsoDateTimeConverter()
                {
                    DateTimeFormat = "yyyy-MM-dd HH:mm:ss"
                };

                // Times are written in 24-hour form after the date, such as 14:05:09, and every
                // -1111 in the JSON text becomes null.
                string jsonGameData = Newtonsoft.Json.JsonConvert.SerializeObject(gamesToPost, timeFormat).Replace("-1111", "null");
                jsonGameData = RemoveBradevoIds(gamesToPost, jsonGameData);

                // The key is inserted into the payload as raw text, without JSON escaping.
                string payload = "{\"key\":\"" + bowlingCenterKey + "\", \"changeset\":" + jsonGameData + "}";

                Logger.Info("Payload: " + payload.Replace(bowlingCenterKey, "***"));

                bool isPostingData = await _apiManager.SendSystemData(bowlingCenterUuid, payload);

                // On failure the games are not marked as sent.
                if (!isPostingData)
                {
                    Logger.Info("Could not send the data through the API Manager");
                    isRequestInProgress = false;
                    return;
                }

                isRequestInProgress = false;

                Logger.Info("Api status: OK");
                Logger.Trace("Data sent: " + jsonGameData);

                // Games are marked only after SendSystemData returned true for the whole
                // changeset.
                foreach (var game in gamesToPost)
                {
                    _gameRepository.UpdateGameAsSent(game);
                }

                return;
            }
            catch (Exception ex)
            {
                isRequestInProgress = false;
                Logger.Error("Error on sent data: " + ex.Message);
            }
        }

        private string RemoveBradevoIds(IList<DB.Models.Game> gamesToPost, string jsonGameData)
        {

            string formattedJson = jsonGameData;

            foreach (var game in gamesToPost)
            {
                // Matches the exact text the serializer emits for a non-first property, e.g.
                // ,"bradevoId":"abc".
                var brunNode = ",\"bradevoId\":\"" + game.BradevoId + "\"";
                formattedJson = formattedJson.Replace(brunNode, "");
            }

            return formattedJson;
        }
    }
}
