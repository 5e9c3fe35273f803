using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace DorbeRixLibraries.Models
{
    /// <summary>
    /// The licence request behind the infinite progress window: a GET to the server's licence
    /// endpoint with the request string as query. Result holds the server's reply, or ";;;00"
    /// when the server cannot be reached or no server address is set (the layout that
    /// EnablingManager reads as a failed connection).
    /// </summary>
    public class HelperVisualizationInfiniteLongProcess
    {
        public const string LicencePath = "/api/licence";
        public const string ConnectionFailedReply = ";;;00";

        public Func<string> ParameterRequestString { get; set; }
        public string Result { get; private set; }

        /// <summary>
        /// Builds the request on the calling thread (it reads the document), then asks the server.
        /// </summary>
        public Task RunAsync()
        {
            var uri = TorbeLorServerConnector.ServerBaseUrl + LicencePath + "?" + (ParameterRequestString?.Invoke() ?? "");
            return AskServerAsync(uri);
        }

        private async Task AskServerAsync(string uri)
        {
            DebugManager.VarValue(nameof(HelperVisualizationInfiniteLongProcess), uri);
            try
            {
                using var response = await TorbeLorServerConnector.HttpClient.GetAsync(uri).ConfigureAwait(false);
                Result = response.IsSuccessStatusCode
                    ? (await response.Content.ReadAsStringAsync().ConfigureAwait(false)).Trim()
                    : ConnectionFailedReply;
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is InvalidOperationException)
            {
                DebugManager.VarValue(nameof(AskServerAsync), e.Message);
                Result = ConnectionFailedReply;
            }
        }
    }
}
