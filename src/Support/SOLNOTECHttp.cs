using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace SOLNOTEC.Support
{
    // A REST client: one call at a time, each leaving its outcome in Answered, Status and
    // NoAnswerReason. When the environment variable SOLNOTEC_HTTP_BASE is set, every call goes to
    // that base address instead, with the path and query kept.
    public class SOLNOTECHttp : IDisposable
    {
        private const string cBaseVariable = "SOLNOTEC_HTTP_BASE";

        // Delegates
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        // Outcome of the last call
        public bool Answered { get; private set; }
        public int Status { get; private set; }
        public string NoAnswerReason { get; private set; } = string.Empty;

        private readonly bool useCookies;                                       // keep cookies between calls
        private readonly bool followRedirects;                                  // follow a 3xx answer instead of handing it back
        private readonly Dictionary<string, string> defaultHeaders = new Dictionary<string, string>();
        private HttpClient client;
        private Uri baseAddress;
        private string name = string.Empty;

        public SOLNOTECHttp(bool useCookies, bool followRedirects)
        {
            this.useCookies = useCookies;
            this.followRedirects = followRedirects;
        }

        // Sets the base address that relative URIs resolve against, the time-out and the name used in messages.
        public void Link(string baseAddress, int timeoutSeconds, string name)
        {
            onConsole?.Invoke(string.Format("SOLNOTECHttp -> Link - {0} - {1} - {2} s", name, baseAddress, timeoutSeconds));

            this.baseAddress = new Uri(baseAddress);
            this.name = name;

            client?.Dispose();
            client = new HttpClient(new HttpClientHandler { UseCookies = useCookies, AllowAutoRedirect = followRedirects })
            {
                Timeout = TimeSpan.FromSeconds(timeoutSeconds)
            };
        }

        public void AddDefaultHeader(string name, string value)
        {
            defaultHeaders[name] = value;
        }

        public void ClearDefaultHeaders()
        {
            defaultHeaders.Clear();
        }

        // GET, tried again up to tries times while no answer comes back.
        public string getString(string uri, int tries)
        {
            string answer = string.Empty;

            for (int attempt = 0; attempt < Math.Max(1, tries); attempt++)
            {
                answer = send(HttpMethod.Get, uri, null, null);
                if (Answered)
                    break;
            }

            return answer;
        }

        public string putString(string uri, string body, Dictionary<string, string> headers, string contentType)
        {
            return send(HttpMethod.Put, uri, new StringContent(body ?? string.Empty, Encoding.UTF8, contentType), headers);
        }

        // POST of a url-encoded form.
        public string postForm(string uri, Dictionary<string, string> fields)
        {
            return send(HttpMethod.Post, uri, new FormUrlEncodedContent(fields), null);
        }

        // The address a call goes to: uri against the base, then moved to SOLNOTEC_HTTP_BASE when set.
        private Uri target(string uri)
        {
            Uri address = new Uri(baseAddress, uri);
            string over = Environment.GetEnvironmentVariable(cBaseVariable);

            return string.IsNullOrEmpty(over) ? address : new Uri(new Uri(over), address.PathAndQuery);
        }

        private string send(HttpMethod method, string uri, HttpContent content, Dictionary<string, string> headers)
        {
            onConsole?.Invoke(string.Format("SOLNOTECHttp -> send - {0} - {1} {2}", name, method, uri));

            Answered = false;
            Status = 0;
            NoAnswerReason = string.Empty;

            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(method, target(uri)) { Content = content })
                {
                    foreach (KeyValuePair<string, string> header in defaultHeaders.Concat(headers ?? new Dictionary<string, string>()))
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);

                    using (HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult())
                    {
                        string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        Answered = true;
                        Status = (int)response.StatusCode;
                        return body;
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException)
            {
                // No answer: refused, unreachable or timed out.
                NoAnswerReason = ex.GetBaseException().Message;
                onConsole?.Invoke(string.Format("SOLNOTECHttp -> send - {0} - {1} not answered - {2}", name, uri, NoAnswerReason));
            }
            catch (Exception ex)
            {
                NoAnswerReason = ex.Message;
                onException?.Invoke("SOLNOTECHttp -> send - " + name, ex);
            }

            return string.Empty;
        }

        public void Dispose()
        {
            client?.Dispose();
        }
    }
}
