// Stand-in for Firebase Auth, a sign-in service that is not rebuilt: anonymous users, and users
// signed in or linked with a Facebook credential, one user for each Facebook account (the Facebook
// stand-in knows the account behind a token). Users last as long as the process.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Facebook.Unity;

namespace Firebase.Auth
{
    public class FirebaseAuth
    {
        private static FirebaseAuth instance;

        internal readonly Dictionary<string, FirebaseUser> usersByAccount = new Dictionary<string, FirebaseUser>();

        public static FirebaseAuth DefaultInstance => instance ?? (instance = new FirebaseAuth());

        public FirebaseUser CurrentUser { get; private set; }

        public Task<FirebaseUser> SignInAnonymouslyAsync()
        {
            // Every call makes a new user with a new id. Firebase instead returns the user already
            // signed in anonymously, if there is one.
            CurrentUser = new FirebaseUser(this, null);
            return Task.FromResult(CurrentUser);
        }

        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            string accountId = FB.AccountIdForToken(credential.accessToken);
            if (accountId == null)
            {
                return Task.FromException<FirebaseUser>(new FirebaseException("The supplied auth credential is malformed or has expired."));
            }
            if (!usersByAccount.TryGetValue(accountId, out FirebaseUser user))
            {
                user = new FirebaseUser(this, null);
                user.Link(accountId);
            }
            CurrentUser = user;
            return Task.FromResult(user);
        }

        public void SignOut()
        {
            CurrentUser = null;
        }

        internal static void Reset()
        {
            instance = null;
        }
    }

    public class FirebaseUser
    {
        private readonly FirebaseAuth auth;

        internal FirebaseUser(FirebaseAuth auth, string displayName)
        {
            this.auth = auth;
            UserId = Guid.NewGuid().ToString("N").Substring(0, 28);
            DisplayName = displayName;
        }

        public string UserId { get; }
        public string DisplayName { get; private set; }
        public string Email { get; private set; }

        /// <summary>The user keeps its id; a Facebook account already used by another user is refused.</summary>
        public Task<FirebaseUser> LinkWithCredentialAsync(Credential credential)
        {
            string accountId = FB.AccountIdForToken(credential.accessToken);
            if (accountId == null)
            {
                return Task.FromException<FirebaseUser>(new FirebaseException("The supplied auth credential is malformed or has expired."));
            }
            if (auth.usersByAccount.TryGetValue(accountId, out FirebaseUser other) && other != this)
            {
                return Task.FromException<FirebaseUser>(new FirebaseException("This credential is already associated with a different user account."));
            }
            Link(accountId);
            return Task.FromResult(this);
        }

        internal void Link(string accountId)
        {
            auth.usersByAccount[accountId] = this;
            Email = Email ?? FB.AccountEmail(accountId);
            DisplayName = DisplayName ?? FB.AccountName(accountId);
        }

        public Task UpdateUserProfileAsync(UserProfile profile)
        {
            DisplayName = profile.DisplayName;
            return Task.CompletedTask;
        }
    }

    public class UserProfile
    {
        public string DisplayName { get; set; }
    }

    public class Credential
    {
        internal string accessToken;
    }

    public static class FacebookAuthProvider
    {
        public static Credential GetCredential(string accessToken)
        {
            return new Credential { accessToken = accessToken };
        }
    }
}
