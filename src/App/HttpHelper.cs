using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PackageAssistant.Api.Models;
using PackageAssistant.DI.Interfaces;

namespace App
{
    /// <summary>
    /// Requests to the back office: JSON bodies, the Bearer token, and the reply read into a
    /// WebRequestResult. A server that can't be reached gives ServerUnavailableException.
    /// </summary>
    internal static class HttpHelper
    {
        private const string JsonContentType = "application/json";

        public static async Task<WebRequestResult<T>> GetAsync<T>(string url, Action<HttpWebRequest> configure = null, string token = null)
        {
            var request = CreateRequest(url, "GET", token, configure);
            using (var response = await GetResponseAsync(request, CancellationToken.None))
            {
                return await ReadAsync<T>(response, null);
            }
        }

        public static async Task<WebRequestResult<T>> PostAsync<T>(string url, CancellationToken cancellationToken, object body,
            Action<HttpWebRequest> configure = null, string token = null, ILoggingManager loggingManager = null)
        {
            using (var response = await PostAsync(url, cancellationToken, body, configure, token))
            {
                return await ReadAsync<T>(response, loggingManager);
            }
        }

        /// <summary>
        /// Returns the response whatever its status; the caller checks it.
        /// </summary>
        public static async Task<HttpWebResponse> PostAsync(string url, CancellationToken cancellationToken, object body,
            Action<HttpWebRequest> configure = null, string token = null)
        {
            var request = CreateRequest(url, "POST", token, configure);
            request.ContentType = JsonContentType;
            byte[] content = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            try
            {
                using (var stream = await request.GetRequestStreamAsync())
                {
                    await stream.WriteAsync(content, 0, content.Length, cancellationToken);
                }
            }
            catch (WebException ex)
            {
                throw new ServerUnavailableException(ex);
            }

            return await GetResponseAsync(request, cancellationToken);
        }

        public static void UploadFile(string url, string filePath, string paramName, string contentType, NameValueCollection formFields,
            string token, ILoggingManager loggingManager)
        {
            string boundary = "----" + DateTime.Now.Ticks.ToString("x");
            var request = CreateRequest(url, "POST", token, null);
            request.ContentType = "multipart/form-data; boundary=" + boundary;

            using (var stream = request.GetRequestStream())
            {
                void Write(string text)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    stream.Write(bytes, 0, bytes.Length);
                }

                foreach (string key in formFields.Keys)
                {
                    Write($"--{boundary}\r\nContent-Disposition: form-data; name=\"{key}\"\r\n\r\n{formFields[key]}\r\n");
                }

                Write($"--{boundary}\r\nContent-Disposition: form-data; name=\"{paramName}\"; filename=\"{Path.GetFileName(filePath)}\"\r\nContent-Type: {contentType}\r\n\r\n");
                using (var file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    file.CopyTo(stream);
                }
                Write($"\r\n--{boundary}--\r\n");
            }

            using (var response = GetResponseAsync(request, CancellationToken.None).Result)
            {
                if ((int)response.StatusCode < 200 || (int)response.StatusCode >= 300)
                {
                    loggingManager?.WriteLogLocal($"Upload of {filePath} to {url} failed: {(int)response.StatusCode}");
                    throw new HttpResponseException(response.StatusCode, response.StatusDescription);
                }
            }
        }

        private static HttpWebRequest CreateRequest(string url, string method, string token, Action<HttpWebRequest> configure)
        {
            var request = WebRequest.CreateHttp(url);
            request.Method = method;
            request.Accept = JsonContentType;
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Add(HttpRequestHeader.Authorization, $"Bearer {token}");
            }

            configure?.Invoke(request);
            return request;
        }

        private static async Task<HttpWebResponse> GetResponseAsync(HttpWebRequest request, CancellationToken cancellationToken)
        {
            using (cancellationToken.Register(request.Abort))
            {
                try
                {
                    return (HttpWebResponse)await request.GetResponseAsync();
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse response)
                {
                    return response;
                }
                catch (WebException ex)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    throw new ServerUnavailableException(ex);
                }
            }
        }

        private static async Task<WebRequestResult<T>> ReadAsync<T>(HttpWebResponse response, ILoggingManager loggingManager)
        {
            var result = await response.ReadResultAsync<T>();
            if ((int)response.StatusCode >= 200 && (int)response.StatusCode < 300)
            {
                result.ServerResponse = JsonConvert.DeserializeObject<T>(result.RawServerResponse);
            }
            else
            {
                result.ErrorMessage = $"{(int)response.StatusCode} {response.StatusDescription}: {result.RawServerResponse}";
                loggingManager?.WriteLogLocal(result.ErrorMessage);
            }

            return result;
        }
    }
}
