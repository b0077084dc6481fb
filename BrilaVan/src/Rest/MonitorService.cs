/*
 * Wraps the monitors REST endpoint to create, update and fetch a monitor, adding the access token
 * to each request URL. Each method first checks the monitor id, sends the request through the
 * shared httpClient, and passes the response to HandleResponse with an error code for failures.
 * When the id check fails, the method reports through OnError and makes no request.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using BrilaVan.Data;
using System.Web.Helpers;

namespace BrilaVan.Rest
{
    class MonitorService : ApiBaseService<IMonitor>
    {
        public async Task<string> Create(IMonitor monitor, string accessToken)
        {
            // Create runs only when the id is null or empty, because a set id means the monitor
            // already exists; the new id comes back in the response body.
            if (String.IsNullOrEmpty(monitor.id))
            {
                HttpContent content = new StringContent(Json.Encode(monitor), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await httpClient.PostAsync(EnsureAccessToken(BASE_URL + "/monitors", accessToken), content);

                dynamic createdMonitor = await HandleResponse(response,
                    error => "MONITOR_SAVE_FAILED");

                // The status code decides the result: a failed save returns null.
                if (response.IsSuccessStatusCode)
                {
                    return createdMonitor.id;
                }

                return null;
            } else
            {
                OnError?.Invoke("MONITOR_ALREADY_EXIST", "The monitor already exist");
                return null;
            }
        }

        public async Task<bool> Update(IMonitor monitor, string accessToken)
        {
            if (!String.IsNullOrEmpty(monitor.id))
            {
                HttpContent content = new StringContent(Json.Encode(monitor), Encoding.UTF8, "application/json");
                // The PATCH targets /monitors/{id}, so an empty id would hit the collection URL;
                // the check above prevents that.
                HttpResponseMessage response = await httpClient.PatchAsync(EnsureAccessToken(BASE_URL + "/monitors/" + monitor.id, accessToken), content);

                await HandleResponse(response,
                    error => "MONITOR_SAVE_FAILED");
                return response.IsSuccessStatusCode;
            } else
            {
                OnError?.Invoke("MONITOR_NO_ID", "The monitor doesn't exist");
                return false;
            }
        }

        public async Task<IMonitor> GetMonitor( string id, string accessToken)
        {
            if (!String.IsNullOrEmpty(id))
            {   
                HttpResponseMessage response = await httpClient.GetAsync(EnsureAccessToken(BASE_URL + "/monitors/" + id, accessToken));

                // A new Monitor is built before the response is checked, so a failed fetch still
                // returns an object with unset fields rather than null.
                IMonitor monitor = new Monitor();

                dynamic receivedMonitor = await HandleResponse(response,
                    error => "MONITOR_RETRIEVE_FAILED");

                if (response.IsSuccessStatusCode)
                {
                    monitor.id = receivedMonitor.id;
                    monitor.active = receivedMonitor.active;
                    monitor.phone = receivedMonitor.phone;
                    monitor.email = receivedMonitor.email;
                    monitor.carrierId = receivedMonitor.carrierId;
                    monitor.carrierEmail = receivedMonitor.carrierEmail;
                    monitor.enableUploadData = receivedMonitor.enableUploadData;
                    
                    // The alert and object type arrays are appended element by element to the
                    // monitor's own lists.
                    for (int i = 0; i<receivedMonitor.enabledAlertTypes.Length; i++)
                    {
                        monitor.enabledAlertTypes.Add(receivedMonitor.enabledAlertTypes[i]);
                    }

                    for (int i = 0; i < receivedMonitor.enabledObjectTypes.Length; i++)
                    {
                        monitor.enabledObjectTypes.Add(receivedMonitor.enabledObjectTypes[i]);
                    }
                }

                return monitor;
            } else
            {
                OnError?.Invoke("MONITOR_NO_ID", "The monitor doesn't exist");
                // An empty id also yields a blank Monitor instead of null.
                return new Monitor();
            }
        }
    }
}
