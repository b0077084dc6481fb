using BrilaVan.Data;
using BrilaVan.Utils;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Helpers;

namespace BrilaVan.Rest
{
    /// <summary>
    /// Client for the alerts resource: the alert's files go up to the customer's container first, and
    /// the alert carries their URLs.
    /// </summary>
    class AlertService : ApiBaseService<IAlert>
    {
        /// <summary>
        /// alertFileData maps a field (audio, camera0, camera1) to a file name in the data folder.
        /// </summary>
        public async Task<bool> Create(IAlert alert, Dictionary<string, string> alertFileData, string accessToken, string userId)
        {
            if (alertFileData.Count > 0)
            {
                HttpResponseMessage uploadResponse = await httpClient.UploadAsync(EnsureAccessToken(BASE_URL + "/containers/" + userId + "/upload", accessToken),
                    StringUtils.Wave2CloudDataPath(), alertFileData);

                dynamic fileUrls = await HandleResponse(uploadResponse, error => "ALERT_SAVE_FAILED");

                if (!uploadResponse.IsSuccessStatusCode)
                {
                    return false;
                }
                alert.audioUrl = fileUrls.audio;
                alert.camera0Url = fileUrls.camera0;
                alert.camera1Url = fileUrls.camera1;
            }

            alert.time = DateTime.Now;
            HttpContent content = new StringContent(Json.Encode(alert), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await httpClient.PostAsync(EnsureAccessToken(BASE_URL + "/alerts", accessToken), content);

            await HandleResponse(response, error => "ALERT_SAVE_FAILED");

            return response.IsSuccessStatusCode;
        }
    }
}
