/*
 * Sends a GET through the injected HttpClient, adding a bearer header when a token is given, and
 * parses the JSON body into T. A non-success status or an HttpRequestException gives default(T).
 * Other exceptions, such as a parse error on a malformed body or a timeout cancellation, reach the
 * caller.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Garvilor.User.Base.RequestProvider
{
    /// <summary>
    /// HTTP GET that reads the JSON body with Newtonsoft; default (null) when the call fails.
    /// </summary>
    public class RequestProvider : IRequestProvider
    {
        private readonly HttpClient _httpClient;

        public RequestProvider(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<T> GetAsync<T>(string url, string token)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            // A null or empty token sends the request with no Authorization header.
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            try
            {
                using var response = await _httpClient.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                {
                    return default;
                }
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }
            catch (HttpRequestException)
            {
                return default;
            }
        }
    }
}
