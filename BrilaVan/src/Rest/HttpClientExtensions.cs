/*
 * Extension methods on HttpClient for a PATCH request and a multipart file upload. Each sends
 * through the given client and returns its response to the caller.
 */
namespace BrilaVan.Rest {
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.IO;
    using System.Collections.Generic;

    internal static class HttpClientExtensions {
        public static async Task<HttpResponseMessage> PatchAsync(
    this HttpClient client, string uri, HttpContent iContent)
        {
            // new Uri(uri) needs an absolute address, so the client's BaseAddress is not applied
            // here.
            HttpRequestMessage request = new System.Net.Http.HttpRequestMessage(new HttpMethod("PATCH"), new System.Uri(uri))
            {
                Content = iContent,
            };
            return await client.SendAsync(request);
        }

        public static async Task<HttpResponseMessage> UploadAsync(
    this HttpClient client, string uri, string fileFolder, Dictionary<string, string> fileData)
        {
            try
            {
                // Each dictionary key becomes the form field name, and its value names a file
                // under fileFolder. Every file is read whole into memory, and the content is
                // disposed once the post has finished.
                using (var content = new System.Net.Http.MultipartFormDataContent("Uploader"))
                {
                    foreach (string key in fileData.Keys)
                    {
                        string fileName = fileData[key];
                        string file = Path.Combine(fileFolder, fileName);
                        content.Add(new System.Net.Http.ByteArrayContent(System.IO.File.ReadAllBytes(file)), key, fileName);
                    }
                    return await client.PostAsync(uri, content);
                }
                
            }
            catch (HttpRequestException e)
            {
                
                throw e;
            }
        }
    }
}
