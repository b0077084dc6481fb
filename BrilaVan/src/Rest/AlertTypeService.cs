/*
 * Fetches the alert types for a category from the web API and turns each returned entry into a
 * private AlertType object. GetAlertTypes builds the request URL from BASE_URL, the category and
 * the access token. It passes the response to the inherited HandleResponse and reads the dynamic
 * result by index.
 */
using Microsoft.CSharp.RuntimeBinder;
using BrilaVan.Data;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BrilaVan.Rest
{
    internal class AlertTypeService : ApiBaseService<IAlertType>
    {
        /// <summary>
        /// Get the alert types from website. 
        /// </summary>
        /// <param name="category">alerttypes or objecttypes: the suffix to append to the URL.</param>
        /// <param name="accessToken">WEbapi access token.</param>
        /// <returns>New list of alert types.</returns>
        public async Task<List<IAlertType>> GetAlertTypes(string category, string accessToken)
        {
            List<IAlertType> alertTypes = new List<IAlertType>();

            HttpResponseMessage response = await this.httpClient.GetAsync(EnsureAccessToken(BASE_URL + "/" + category, accessToken));
            // The callback ignores the error it is given and always returns the same key for this
            // retrieval.
            var result = await HandleResponse(response, (error) =>
            {
                return "ALERT_TYPE_RETRIEVE_FAILED";
            });
            // On a non-success status the loop is skipped, so the list created at the start comes
            // back empty.
            if (response.IsSuccessStatusCode)
            {
                for (int i = 0; i < result.Length; ++i)
                {
                    alertTypes.Add(new AlertType(result[i].id, result[i].typeId, result[i].name, result[i].defaultEnabled, result[i].advanced, result[i].similarTypes));
                }
            }

            return alertTypes;
        }

        private class AlertType : IAlertType
        {
            public string id { get; set; }
            public int typeId { get; set; }
            public string name { get; set; }
            public bool active { get; set; }
            public bool advanced { get; set; }
            public List<int> similarTypes { get; set; } = new List<int>();

            public AlertType(string idIn, int typeIdIn, string nameIn, bool defaultEnabled, bool advancedIn, dynamic similarTypesIn)
            {
                this.id = idIn;
                this.typeId = typeIdIn;
                this.name = nameIn;
                // The server's defaultEnabled value becomes the initial active flag.
                this.active = defaultEnabled;
                this.advanced = advancedIn;

                // A null input keeps the initialized empty list, so similarTypes is never null;
                // three input entries yield three ints in the same order.
                if (similarTypesIn != null)
                {
                    for (int i = 0; i < similarTypesIn.Length; ++i)
                    {
                        // Each element is bound at run time and converted to int when it is added.
                        this.similarTypes.Add(similarTypesIn[i]);
                    }
                }
            }
        }
    }
}
