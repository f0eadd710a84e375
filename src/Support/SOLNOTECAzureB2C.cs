using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.Support
{
    // Identity client for an Azure B2C tenant: signs in with email and password at the policy's
    // token endpoint, keeps the access token until it expires and renews it with the refresh token.
    public class SOLNOTECAzureB2C : IDisposable
    {
        // Delegates
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onError;
        public Action onInvalidLogin;
        public Action<string> onToken;                                          // receives each new refresh token

        private readonly string clientId;
        private readonly string redirect;
        private readonly string scope;
        private readonly string tokenUri;
        private readonly SOLNOTECHttp http = new SOLNOTECHttp(false, false);
        private readonly object sToken = new object();
        private string email = string.Empty;
        private string password = string.Empty;
        private string refreshToken = string.Empty;
        private string accessToken = string.Empty;
        private DateTime expiresAt = DateTime.MinValue;
        private volatile bool refused;

        public SOLNOTECAzureB2C(string host, string tenant, string policy, string clientId, string redirect, string scope)
        {
            this.clientId = clientId;
            this.redirect = redirect;
            this.scope = scope;

            tokenUri = "/" + tenant + "/" + policy + "/oauth2/v2.0/token";
            http.Link("https://" + host, 20, "identity provider");
        }

        // True once the email or password was refused, until clearRefusal or a new Link.
        public bool isRefused
        {
            get { return refused; }
        }

        // Takes the account and a refresh token saved from an earlier run (may be empty); drops the
        // tokens and refusal held before.
        public void Link(string email, string password, string saved)
        {
            onConsole?.Invoke("SOLNOTECAzureB2C -> Link - " + email);

            lock (sToken)
            {
                this.email = email;
                this.password = password;
                refreshToken = saved ?? string.Empty;
                accessToken = string.Empty;
                refused = false;
            }
        }

        public void clearRefusal()
        {
            refused = false;
        }

        // The next access() fetches a new access token.
        public void invalidate()
        {
            onConsole?.Invoke("SOLNOTECAzureB2C -> invalidate");

            lock (sToken)
                accessToken = string.Empty;
        }

        // A valid access token: the one held, else one from the refresh token, else one from a
        // password sign-in. Empty when none could be had.
        public string access()
        {
            lock (sToken)
            {
                http.onConsole = onConsole;
                http.onException = onException;

                if (accessToken.Length > 0 && DateTime.UtcNow < expiresAt)
                    return accessToken;

                accessToken = string.Empty;

                if (refreshToken.Length > 0)
                {
                    if (token("refresh_token", new Dictionary<string, string> { { "refresh_token", refreshToken } }))
                        return accessToken;

                    if (!http.Answered)
                        return string.Empty;

                    // A refused refresh token is dropped, so the password is tried from here on.
                    refreshToken = string.Empty;
                }

                if (refused || !token("password", new Dictionary<string, string> { { "username", email }, { "password", password } }))
                    return string.Empty;

                return accessToken;
            }
        }

        // One call to the token endpoint; true when it handed tokens back.
        private bool token(string grant, Dictionary<string, string> fields)
        {
            onConsole?.Invoke("SOLNOTECAzureB2C -> token - " + grant);

            fields["grant_type"] = grant;
            fields["client_id"] = clientId;
            fields["scope"] = scope;
            fields["redirect_uri"] = redirect;

            string answer = http.postForm(tokenUri, fields);

            if (!http.Answered)
            {
                onError?.Invoke("identity provider not answered - " + http.NoAnswerReason);
                return false;
            }

            JObject body = null;
            try { body = JObject.Parse(answer); }
            catch (Exception ex) { onConsole?.Invoke("SOLNOTECAzureB2C -> token - unreadable answer - " + ex.Message); }

            if (http.Status == 200 && body?["access_token"] != null)
            {
                accessToken = (string)body["access_token"];
                expiresAt = DateTime.UtcNow.AddSeconds(((double?)body["expires_in"] ?? 3600) - 60);

                string renewed = (string)body["refresh_token"] ?? string.Empty;
                if (renewed.Length > 0)
                {
                    refreshToken = renewed;
                    onToken?.Invoke(renewed);
                }

                return true;
            }

            string error = (string)body?["error"] ?? string.Empty;

            // The email or password refused: kept until clearRefusal or a new Link.
            if (grant == "password" && error == "invalid_grant")
            {
                refused = true;
                onInvalidLogin?.Invoke();
            }
            else if (grant == "password")
            {
                onError?.Invoke(string.Format("identity provider answered {0} - {1}", http.Status, (string)body?["error_description"] ?? error));
            }

            return false;
        }

        public void Dispose()
        {
            http.Dispose();
        }
    }
}
