/*
 * Requests the carrier list from the /carriers endpoint and copies each returned record's id,
 * country, name and email into a private Carrier object, giving an empty list when the response
 * status is not successful.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BrilaVan.Rest
{
    class CarrierService : ApiBaseService<Data.ICarrier>
    {
        public async Task<List<Data.ICarrier>> GetCarriers(string accessToken)
        {
            var carriers = new List<Data.ICarrier>();
            var response = await httpClient.GetAsync(this.EnsureAccessToken(BASE_URL + "/carriers", accessToken));
            var data = await this.HandleResponse(response, error => "CARRIER_RETRIEVE_FAILED");
            // Only a success status fills the list, so a failed call returns an empty list, never
            // null.
            if (response.IsSuccessStatusCode)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    var carrier = new Carrier
                    {
                        id = data[i].id,
                        country = data[i].country,
                        name = data[i].name,
                        email = data[i].email
                    };
                    carriers.Add(carrier);
                }
            }

            return carriers;
        }

        /// <summary>
        /// Private ICarrier implementation holding the copied fields.
        /// </summary>
        class Carrier : Data.ICarrier
        {
            public string id { get; set; }
            public string country { get; set; }
            public string name { get; set; }
            public string email { get; set; }
        }
    }
}
