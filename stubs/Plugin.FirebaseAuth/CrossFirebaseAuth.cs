// Stand-in for the Plugin.FirebaseAuth package (not served here). Sign-in: plain stand-in. The entry
// point, the credential providers and the settings of the e-mails a real server would send.
using System.Collections.Concurrent;

namespace Plugin.FirebaseAuth
{
    public static class CrossFirebaseAuth
    {
        public static FirebaseAuthImplementation Current { get; } = new FirebaseAuthImplementation();
    }

    public sealed class FirebaseAuthImplementation
    {
        internal FirebaseAuthImplementation()
        {
        }

        /// <summary>
        /// The accounts of this process, kept in memory.
        /// </summary>
        public IAuth Instance { get; } = new Auth();

        public EmailAuthProvider EmailAuthProvider { get; } = new EmailAuthProvider();

        public FacebookAuthProvider FacebookAuthProvider { get; } = new FacebookAuthProvider();

        public OAuthProvider OAuthProvider { get; } = new OAuthProvider();
    }

    /// <summary>
    /// What a sign-in or a link presents: an e-mail and password, a Facebook access token or an
    /// OAuth id token. Nothing is checked until it is used.
    /// </summary>
    public sealed class AuthCredential
    {
        internal AuthCredential(string providerId, string email, string secret)
        {
            ProviderId = providerId;
            Email = email;
            Secret = secret;
        }

        /// <summary>
        /// "password", "facebook.com", or the OAuth provider's id ("apple.com").
        /// </summary>
        internal string ProviderId { get; }

        internal string Email { get; }

        /// <summary>
        /// The password, the Facebook access token or the OAuth id token.
        /// </summary>
        internal string Secret { get; }
    }

    public sealed class EmailAuthProvider
    {
        internal EmailAuthProvider()
        {
        }

        public AuthCredential GetCredential(string email, string password)
        {
            return new AuthCredential(Auth.PasswordProviderId, email, password);
        }
    }

    public sealed class FacebookAuthProvider
    {
        private static readonly ConcurrentDictionary<string, FacebookIdentity> _issuedTokens = new ConcurrentDictionary<string, FacebookIdentity>();

        internal FacebookAuthProvider()
        {
        }

        /// <summary>
        /// Makes an access token known, as Facebook's servers know the tokens they issue. The
        /// Facebook sign-in stand-in (Plugin.FacebookClient) calls this for each token it hands
        /// out. A credential with a token nobody registered fails with ExpiredCredential.
        /// </summary>
        /// <param name="accessToken">The token the Facebook client hands out.</param>
        /// <param name="facebookUserId">The Facebook account it stands for; one Firebase account per Facebook account.</param>
        /// <param name="email">The Facebook account's e-mail; null or empty when it has none.</param>
        public static void RegisterToken(string accessToken, string facebookUserId, string email)
        {
            _issuedTokens[accessToken] = new FacebookIdentity(facebookUserId, email);
        }

        internal static FacebookIdentity FindToken(string accessToken)
        {
            if (accessToken != null && _issuedTokens.TryGetValue(accessToken, out var identity))
            {
                return identity;
            }

            return null;
        }

        public AuthCredential GetCredential(string accessToken)
        {
            return new AuthCredential(Auth.FacebookProviderId, null, accessToken);
        }

        internal sealed class FacebookIdentity
        {
            public FacebookIdentity(string userId, string email)
            {
                UserId = userId;
                Email = email;
            }

            public string UserId { get; }

            public string Email { get; }
        }
    }

    public sealed class OAuthProvider
    {
        internal OAuthProvider()
        {
        }

        /// <summary>
        /// The id token is taken as an opaque string, not decoded: it is itself the key of the
        /// provider's account, so the same token always signs in to the same Firebase account and
        /// carries no e-mail. Any non-empty token is accepted; the access token is not used.
        /// </summary>
        public AuthCredential GetCredential(string providerId, string idToken, string accessToken)
        {
            return new AuthCredential(providerId, null, idToken);
        }
    }

    /// <summary>
    /// Settings of the link in a verification or password-reset e-mail. No e-mail leaves this
    /// process, so only the URL is shown in the log line that stands for it.
    /// </summary>
    public sealed class ActionCodeSettings
    {
        public bool HandleCodeInApp { get; set; }

        public string Url { get; set; }

        public string IosBundleId { get; set; }

        /// <summary>
        /// No phone opens the link here, so the Android package is not kept.
        /// </summary>
        public void SetAndroidPackageName(string packageName, bool installIfNotAvailable, string minimumVersion)
        {
        }
    }
}
