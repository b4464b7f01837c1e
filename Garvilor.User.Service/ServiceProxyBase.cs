/*
 * Base for typed HTTP clients: each instance owns one HttpClient with a 15-second timeout and a
 * base address. Subclasses supply PrefixUrl and may replace DeserializeResponse. Each verb helper
 * resets the default headers, prefixes the relative path, sends the request with an optional JSON
 * body and hands the response to ConvertResponse. That method either returns the payload or
 * throws: UnauthorizedAccessException for a 401, and a plain Exception with the message when the
 * outcome is unsuccessful.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Garvilor.User.Service
{
    public abstract class ServiceProxyBase : IDisposable
    {
        /// <summary>
        /// Created per proxy instance and disposed along with it.
        /// </summary>
        protected readonly HttpClient HttpClient;

        public ServiceProxyBase(string baseUrl)
        {
            HttpClient = new HttpClient();
            HttpClient.Timeout = TimeSpan.FromSeconds(15);
            HttpClient.BaseAddress = new Uri(baseUrl);
        }

        protected async Task<TResult> GetAsync<TResult>(string requestUri)
        {
            // Headers are rebuilt before every call, so an override of AddDefaultHeader applies to
            // each request.
            AddDefaultHeader();

            var response = await HttpClient.GetAsync(AddPrefixUri(requestUri));
            return await ConvertResponse<TResult>(response);
        }

        protected async Task<TResult> PostAsync<TResult>(string requestUri, object data)
        {
            AddDefaultHeader();

            var stringContent = ConvertObjectToStringContent(data);
            var response = await HttpClient.PostAsync(AddPrefixUri(requestUri), stringContent);
            return await ConvertResponse<TResult>(response);
        }


        protected async Task<TResult> PutAsync<TResult>(string requestUri, object data)
        {
            AddDefaultHeader();

            var stringContent = ConvertObjectToStringContent(data);
            var response = await HttpClient.PutAsync(AddPrefixUri(requestUri), stringContent);
            return await ConvertResponse<TResult>(response);
        }

        protected async Task<TResult> PatchAsync<TResult>(string requestUri, object data)
        {
            AddDefaultHeader();

            var stringContent = ConvertObjectToStringContent(data);
            var response = await HttpClient.PatchAsync(AddPrefixUri(requestUri), stringContent);
            return await ConvertResponse<TResult>(response);
        }

        protected async Task<TResult> DeleteAsync<TResult>(string requestUri)
        {
            AddDefaultHeader();

            var response = await HttpClient.DeleteAsync(AddPrefixUri(requestUri));
            return await ConvertResponse<TResult>(response);
        }

        protected async Task<TResult> DeleteAsync<TResult>(string requestUri, object data)
        {
            AddDefaultHeader();

            var request = new HttpRequestMessage(HttpMethod.Delete, AddPrefixUri(requestUri))
            {
                Content = ConvertObjectToStringContent(data)
            };

            var response = await HttpClient.SendAsync(request);
            return await ConvertResponse<TResult>(response);
        }

        /// <summary>
        /// Null data gives null content, so the request has no body; a string is sent unchanged as
        /// JSON, and anything else is serialized with Newtonsoft.
        /// </summary>
        private StringContent ConvertObjectToStringContent(object data)
        {
            StringContent stringContent = null;
            if (data != null)
            {
                if (data is string str)
                {
                    stringContent = new StringContent(str, Encoding.UTF8, "application/json");
                }
                else
                {
                    stringContent = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
                }
            }

            return stringContent;
        }

        private async Task<TResult> ConvertResponse<TResult>(HttpResponseMessage response)
        {
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                throw new UnauthorizedAccessException("Cannot access api!");
            }

            var body = await response.Content.ReadAsStringAsync();
            // Starts from the HTTP status: Success mirrors IsSuccessStatusCode and Result holds
            // the type's default.
            var result = new JsonResult<TResult>(default(TResult), response.IsSuccessStatusCode);

            if (string.IsNullOrEmpty(body))
            {
                // Example: a 500 response with an empty body ends with Success false and the
                // generic message, which the check below throws.
                result.Message = GetDefaultMessage(response);
            }
            else
            {
                var rs = DeserializeResponse<TResult>(body);

                // A body of JSON null deserializes to null, leaving the status-based Success and a
                // null message.
                if (rs != null)
                {
                    // In all four combinations Success ends equal to rs.Success, so a parsed body
                    // decides, e.g. HTTP 400 with a body reporting success is treated as a
                    // success.
                    if (!result.Success || !rs.Success)
                    {
                        result.Success = rs.Success;
                    }

                    result.Message = rs.Message;
                    result.Result = rs.Result;
                }
            }

            if (!result.Success)
            {
                throw new Exception(result.Message);
            }

            return result.Result;
        }

        protected virtual JsonResult<TResult> DeserializeResponse<TResult>(string body)
        {
            // By default the body is expected to be a JsonResult envelope with Result, Success and
            // Message fields.
            return JsonConvert.DeserializeObject<JsonResult<TResult>>(body);
        }

        protected virtual void AddDefaultHeader()
        {
            // Clear drops headers from any earlier call on this client before Accept is added
            // again, so the header is never duplicated.
            HttpClient.DefaultRequestHeaders.Clear();
            HttpClient.DefaultRequestHeaders.Add("Accept", "application/json");
        }

        /// <summary>
        /// Used only for an empty body: 404 gives "Resource not found!", other failures a generic
        /// text, and a success an empty string.
        /// </summary>
        private string GetDefaultMessage(HttpResponseMessage response)
        {
            var message = string.Empty;
            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    message = "Resource not found!";
                }
                else
                {
                    message = "An error has occurred!";
                }
            }

            return message;
        }

        protected virtual Uri GetUri(string requestUri)
        {
            // Uses Uri's relative resolution, so a path starting with a slash replaces the base
            // address's path.
            return new Uri(HttpClient.BaseAddress, requestUri);
        }

        private string AddPrefixUri(string requestUri)
        {
            // Plain concatenation with no separator added, so PrefixUrl and requestUri must each
            // supply their own leading slash.
            return PrefixUrl + requestUri;
        }

        protected abstract string PrefixUrl { get; set; }

        #region IDisposable Support
        private bool _disposedValue = false; // Để phát hiện các lệnh gọi Dispose dư thừa

        /// <summary>
        /// When disposing is false the managed HttpClient is left alone; the flag makes repeated
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    HttpClient.Dispose();
                }

                _disposedValue = true;
            }
        }

        // Mã này được thêm vào để triển khai đúng mẫu xóa được xử lý.
        public void Dispose()
        {
            // Không thay đổi mã này. Đặt mã dọn dẹp trong Dispose(bool disposing) ở trên.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// Serves both as the envelope parsed from response bodies and as the outcome tracked inside
    /// ConvertResponse; the constructor defaults to success true and a null message.
    /// </summary>
    public class JsonResult<T>
    {
        public JsonResult(T result, bool success = true, string message = null)
        {
            Result = result;
            Success = success;
            Message = message;
        }

        public T Result { get; set; }

        public bool Success { get; set; }

        public string Message { get; set; }
    }
}
