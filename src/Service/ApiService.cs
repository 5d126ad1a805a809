/*
 * Sends GET requests to one PHP endpoint and deserializes the JSON replies. GetAsync escapes the
 * parameters into a query string, GetUrl adds the key and action, and the Polly policy built in
 * the constructor repeats failing requests. Retries post a notice to PublicMessage, which UpdatePM
 * shows on the login page, and a successful reply clears it. Every failure reaches callers as one
 * generic exception.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using _VelbeVia.Pages;
using Newtonsoft.Json;
using Polly;

namespace _VelbeVia.Service
{
    public class ApiService : IDisposable
    {
        private readonly HttpClient _client = new HttpClient();

        private readonly string baseUrl = "https://service.example/api/api.php";

        private readonly string privateKey = "YOUR_API_KEY";
        private readonly Polly.Retry.AsyncRetryPolicy<HttpResponseMessage> retryPolicy;
        /// <summary>
        /// Shared by every call on this instance and never reset, so the status retries are a
        /// budget for the object's lifetime, not per request; connection-error retries also advance
        /// it.
        /// </summary>
        private int count = 1;
        public string PublicMessage;

        public ApiService()
        {
            _client.DefaultRequestHeaders
                .Accept
                .Add(new MediaTypeWithQualityHeaderValue("application/json")); //ACCEPT header

            _client.DefaultRequestHeaders.AcceptCharset.Add(
                new StringWithQualityHeaderValue("UTF-8"));

            // A failed connection is retried until it succeeds. A status the server answers with is
            // retried only while count is low; then EnsureSuccessStatusCode fails the call.
            retryPolicy = Policy
                .Handle<HttpRequestException>()
                .OrResult<HttpResponseMessage>(a => a.IsSuccessStatusCode == false && count <= 3)
                .RetryForeverAsync(onRetryAsync: async a =>
                {
                    // Runs before each retry: the Persian notice shows the current count, the
                    // count is advanced, and the half-second delay spaces the attempts. Example:
                    // count 1 is shown and becomes 2; after the third retry count is 4, so the
                    // next non-success status is returned instead of retried.
                    PublicMessage = $"اینترنت در دسترس نیست ,تلاش مجدد در {count}ثانیه";
                    count++;
                    UpdatePM();
                    await Task.Delay(500);
                });
        }

        public void Dispose()
        {
            _client?.Dispose();
        }

        public void UpdatePM()
        {
            // Marshals onto the UI dispatcher so retries on thread-pool threads can update the
            // text; the message appears only while the main window's frame holds a LoginPage and
            // is otherwise dropped.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if ((Application.Current.MainWindow as MainWindow).Frame.Content is LoginPage loginPage)
                {
                    loginPage.pbMessage.Text = PublicMessage;
                }
            });
        }
        private string GetUrl(string query, string action)
        {

            // A non-empty query goes after the action. Example: action GETFAQ with no parameters
            // yields baseUrl?APIKEY=…&ACTION=GETFAQ. The action is inserted unescaped, so a caller
            // can carry extra pairs inside it, as FetchApp does with os=windows.
            if (query!="")
            {
                return $"{baseUrl}?APIKEY={privateKey}&ACTION={action}&{query}";

            }
            else
            {
                return $"{baseUrl}?APIKEY={privateKey}&ACTION={action}";

            }

        }
        public async Task<T> GetAsync<T>(string action, System.Collections.Generic.Dictionary<string, string> parameters)
    where T : class
        {
            
            try
            {
                Tools.Log("[GetAsync] Action");
                Console.WriteLine($"[GetAsync] Action: {action}");

                // Create the final query string from parameters
                string queryString = string.Empty;
                string url = string.Empty;
                if (parameters != null)
                {
                    // Keys and values are percent-escaped; protocol=openvpn and server=3 give
                    // protocol=openvpn&server=3. A null value makes EscapeDataString throw, which
                    // ends in the generic exception below.
                    queryString = string.Join("&", parameters.Select(kvp => (Uri.EscapeDataString(kvp.Key) + "=" + Uri.EscapeDataString(kvp.Value))));
                    Tools.Log("[GetAsync] Parameters");
                    Console.WriteLine($"[GetAsync] Parameters: {queryString}");
                }

                // Construct the URL
                url = GetUrl(queryString, action);

                Tools.Log("[GetAsync] Final URL");
                Console.WriteLine($"[GetAsync] Final URL: {url.Replace(privateKey, "***")}");

                // Use Polly to Retry on a failed call
                HttpResponseMessage response = await retryPolicy.ExecuteAsync(async () =>
                {
                    Tools.Log("[GetAsync] Sending GET request...");
                    Console.WriteLine("[GetAsync] Sending GET request...");

                    // Send the GET request
                    var resp = await _client.GetAsync(url);

                    Tools.Log($"[GetAsync] Response received. StatusCode: {resp.StatusCode}");
                    Console.WriteLine($"[GetAsync] Response received. StatusCode: {resp.StatusCode}");

                    return resp;
                });

                // Throws for any status still unsuccessful once retries stop, so the code after it
                // runs only for success codes.
                response.EnsureSuccessStatusCode();
                // Clear out any public message that might show errors
                PublicMessage = "";
                if (!response.IsSuccessStatusCode)
                {
                    Tools.Log($"[GetAsync] Warning: Status code is not success: {response.StatusCode}");
                    Console.WriteLine($"[GetAsync] Warning: Status code is not success: {response.StatusCode}");
                }

                UpdatePM();

                // Read and deserialize
                string responseContent = await response.Content.ReadAsStringAsync();

                Tools.Log("[GetAsync] Response Content");
                Console.WriteLine("[GetAsync] Response Content");

                T result = JsonConvert.DeserializeObject<T>(responseContent);

                Tools.Log("[GetAsync] Deserialization complete.");
                Console.WriteLine("[GetAsync] Deserialization complete.");

                return result;
            }
            catch (Exception ex)
            {
                // Network, status and JSON errors alike are only logged here; callers receive a
                // new exception with a fixed Persian message and no inner exception.
                Tools.Log($"[GetAsync] Exception: {ex.Message}\n{ex.StackTrace}");
                Console.WriteLine($"[GetAsync] Exception: {ex.Message}\n{ex.StackTrace}");

                // Throw generic
                throw new Exception("خطا در ارسال اطلاعات");
            }
        }


    }
}
