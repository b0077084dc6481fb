/*
 * Base for REST services. Each instance builds its own HttpClient, aimed at the server's /api root
 * and asking for JSON. Each response body is decoded as dynamic JSON, and failed responses are
 * reported through a warning log and the OnError callback. Dispose releases the client.
 */
namespace BrilaVan.Rest {
    using System;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using System.Web.Helpers;

    using BrilaVan.Logger;
    using BrilaVan.Utils;
    
    internal class ApiBaseService<T> : IDisposable {
        private static readonly ILogger log = LoggerFactory.Create("RestService");
        protected HttpClient httpClient;
        /// <summary>
        /// Computed once per closed generic type from the server URL: a server URL S gives "S/api".
        /// BASE_URL_FORMAT is a const, so it is already set even though it is declared below.
        /// </summary>
        protected static string BASE_URL = string.Format(BASE_URL_FORMAT, StringUtils.ServerUrl());
        private const string BASE_URL_FORMAT = "{0}/api";

        protected ApiBaseService() {
            this.InitializeHttpClient();
        }


        public delegate void RestApiMessageHandler(string code, string errorMessage);
        public RestApiMessageHandler OnError { get; set; }
        public RestApiMessageHandler OnInfo { get; set; }

        private void InitializeHttpClient() {
            httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri(BASE_URL);
            httpClient.DefaultRequestHeaders.Accept.Add(
    new MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// This always appends '?', so url must not already carry a query string.
        /// </summary>
        protected string EnsureAccessToken(string url, string accessToken) {
            return url + "?access_token=" + accessToken;
        }


        public delegate string ErrorCodeGetter(dynamic error);
        /// <summary>
        /// The body is decoded even when the status fails and is returned either way.
        /// errorCodeGetter lets each caller pick the code out of its own error shape.
        /// </summary>
        protected async Task<dynamic> HandleResponse(HttpResponseMessage response, ErrorCodeGetter errorCodeGetter) {
            var content = await response.Content.ReadAsStringAsync();
            var obj = Json.Decode(content);
            if (!response.IsSuccessStatusCode)
            {
                HandleError(obj, errorCodeGetter);
            }
            return obj;
        }

        /// <summary>
        /// Expects an error body with error.message. The callback gets the code from
        /// errorCodeGetter and that message.
        /// </summary>
        private void HandleError(dynamic data, ErrorCodeGetter errorCodeGetter) {
            log.Warn(data.error.message);
            OnError?.Invoke(errorCodeGetter(data.error), data.error.message);
        }

        public void Dispose() {
            if (httpClient != null) {
                httpClient.Dispose();
            }
        }
    }
}
