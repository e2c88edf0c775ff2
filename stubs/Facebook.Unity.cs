// Stand-in for the Facebook SDK for Unity, a sign-in service that is not rebuilt. The Facebook
// account on this device comes from the setting FACEBOOK_ACCOUNT, as "First Last <email>"; with none
// set, a login answers with an error. Tokens are kept in memory and each names its account, which
// the Firebase Auth stand-in asks for. The share and invite dialogs log what they would post.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IAccessTokenRefreshResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }
    }

    public class AccessToken
    {
        internal AccessToken(string userId, IEnumerable<string> permissions, DateTime expirationTime)
        {
            TokenString = "fb-" + Guid.NewGuid().ToString("N");
            UserId = userId;
            Permissions = permissions.ToList();
            ExpirationTime = expirationTime;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; }
        public string UserId { get; }
        public IEnumerable<string> Permissions { get; }
        public DateTime ExpirationTime { get; }
    }

    public static class FB
    {
        public const string AccountSetting = "FACEBOOK_ACCOUNT";

        private sealed class Account
        {
            public string Id;
            public string FirstName;
            public string LastName;
            public string Email;
        }

        private sealed class Result : ILoginResult, IAccessTokenRefreshResult, IGraphResult, IShareResult, IAppRequestResult
        {
            public string Error { get; set; }
            public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
            public AccessToken AccessToken { get; set; }
            public Texture2D Texture { get; set; }
            public string PostId { get; set; }
            public string RequestID { get; set; }
        }

        private static readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        private static readonly Dictionary<string, AccessToken> tokens = new Dictionary<string, AccessToken>();

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(InitDelegate onInitComplete = null)
        {
            IsInitialized = true;
            Engine.Post(() => onInitComplete?.Invoke());
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Account account = DeviceAccount();
            Result result = new Result();
            if (!IsInitialized)
            {
                result.Error = "FB.Init() has not been called";
            }
            else if (account == null)
            {
                result.Error = "Facebook stand-in: no account is set on this device (" + AccountSetting + ")";
            }
            else
            {
                AccessToken.CurrentAccessToken = Issue(account.Id, permissions ?? new string[0], DateTime.UtcNow.AddDays(60));
            }
            Engine.Post(() => callback?.Invoke(result));
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>The Graph API calls of a profile: /me (id and the asked-for fields) and /me/picture (a blank image).</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            Result result = new Result();
            AccessToken token = AccessToken.CurrentAccessToken;
            string[] parts = query.Split('?');
            if (token == null)
            {
                result.Error = "An active access token must be used to query information about the current user.";
            }
            else if (parts[0] == "/me")
            {
                Account account = accounts[token.UserId];
                Dictionary<string, string> fields = new Dictionary<string, string>
                {
                    { "first_name", account.FirstName },
                    { "last_name", account.LastName },
                    { "name", account.FirstName + " " + account.LastName },
                    { "email", token.Permissions.Contains("email") ? account.Email : null }
                };
                string asked = parts.Length > 1 ? parts[1].Split('&').FirstOrDefault(p => p.StartsWith("fields=")) : null;
                result.ResultDictionary["id"] = account.Id;
                foreach (string field in (asked ?? "fields=name").Substring("fields=".Length).Split(','))
                {
                    if (fields.TryGetValue(field, out string value) && value != null)
                    {
                        result.ResultDictionary[field] = value;
                    }
                }
            }
            else if (parts[0] == "/me/picture")
            {
                // Always a blank 128 by 128 texture in this stub, whatever size is asked; the real
                // Graph API returns the user's picture at the requested size.
                result.Texture = new Texture2D(128, 128) { name = "Facebook picture of " + accounts[token.UserId].FirstName };
            }
            else
            {
                // Any other path fails in this stub, while the real SDK sends the query on to the
                // Graph API.
                result.Error = "Facebook stand-in: " + query + " is not served";
            }
            Engine.Post(() => callback?.Invoke(result));
        }

        public static void ShareLink(Uri contentURL, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            // Shows no dialog and always reports success with a new post id, while the real SDK
            // opens the share dialog, which the user may cancel.
            Debug.Log("Facebook stand-in: the share dialog would post the link " + contentURL);
            Result result = new Result { PostId = Guid.NewGuid().ToString("N") };
            Engine.Post(() => callback?.Invoke(result));
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            // Likewise no dialog and always a new request id here, where the real SDK lets the
            // user pick friends and send or cancel.
            Debug.Log("Facebook stand-in: the app request dialog would send \"" + title + "\": " + message);
            Result result = new Result { RequestID = Guid.NewGuid().ToString("N") };
            Engine.Post(() => callback?.Invoke(result));
        }

        public static class Mobile
        {
            /// <summary>A new token for the same account and permissions, with a later expiry.</summary>
            public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null)
            {
                Result result = new Result();
                AccessToken current = AccessToken.CurrentAccessToken;
                if (current == null)
                {
                    result.Error = "No active access token to refresh";
                }
                else
                {
                    AccessToken.CurrentAccessToken = Issue(current.UserId, current.Permissions, DateTime.UtcNow.AddDays(60).AddSeconds(1));
                    result.AccessToken = AccessToken.CurrentAccessToken;
                }
                Engine.Post(() => callback?.Invoke(result));
            }
        }

        private static AccessToken Issue(string accountId, IEnumerable<string> permissions, DateTime expirationTime)
        {
            AccessToken token = new AccessToken(accountId, permissions, expirationTime);
            tokens[token.TokenString] = token;
            return token;
        }

        /// <summary>The account set on this device: "First Last &lt;email&gt;".</summary>
        private static Account DeviceAccount()
        {
            string setting = Environment.GetEnvironmentVariable(AccountSetting);
            if (string.IsNullOrWhiteSpace(setting))
            {
                return null;
            }
            int open = setting.IndexOf('<');
            string[] names = (open < 0 ? setting : setting.Substring(0, open)).Trim().Split(new[] { ' ' }, 2);
            string email = open < 0 ? null : setting.Substring(open + 1).TrimEnd('>', ' ');
            Account account = new Account { Id = email ?? setting.Trim(), FirstName = names[0], LastName = names.Length > 1 ? names[1] : string.Empty, Email = email };
            accounts[account.Id] = account;
            return account;
        }

        internal static string AccountIdForToken(string tokenString)
        {
            return tokenString != null && tokens.TryGetValue(tokenString, out AccessToken token) ? token.UserId : null;
        }

        internal static string AccountEmail(string accountId)
        {
            return accounts[accountId].Email;
        }

        internal static string AccountName(string accountId)
        {
            return (accounts[accountId].FirstName + " " + accounts[accountId].LastName).Trim();
        }

        internal static void Reset()
        {
            IsInitialized = false;
            AccessToken.CurrentAccessToken = null;
            accounts.Clear();
            tokens.Clear();
        }
    }
}
