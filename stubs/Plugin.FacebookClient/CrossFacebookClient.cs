// Stand-in for the Plugin.FacebookClient package (not served here). Sign-in: plain stand-in. The user
// cancels the Facebook login unless a test's own call has set the profile to log in with.
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Plugin.FirebaseAuth;

namespace Plugin.FacebookClient
{
    public static class CrossFacebookClient
    {
        public static IFacebookClient Current { get; } = new FacebookClientImplementation();
    }

    public interface IFacebookClient
    {
        bool IsLoggedIn { get; }

        /// <summary>
        /// The access token of the logged-in user; null while logged out.
        /// </summary>
        string ActiveToken { get; }

        event EventHandler<FBEventArgs<string>> OnUserData;

        void Logout();

        /// <summary>
        /// Raises OnUserData with the outcome before the returned task completes.
        /// </summary>
        Task RequestUserDataAsync(string[] fields, string[] permissions, FacebookPermissionType permissionType);
    }

    public enum FacebookPermissionType
    {
        Read
    }

    public enum FacebookActionStatus
    {
        Completed,
        Canceled,
        Unauthorized,
        Error
    }

    public class FBEventArgs<T> : EventArgs
    {
        public FBEventArgs(T data, FacebookActionStatus status, string message)
        {
            Data = data;
            Status = status;
            Message = message;
        }

        public T Data { get; }

        public FacebookActionStatus Status { get; }

        public string Message { get; }
    }

    public sealed class FacebookClientImplementation : IFacebookClient
    {
        private static string _nextProfileJson;

        private readonly object _gate = new object();
        private string _activeToken;

        /// <summary>
        /// For tests: the next login (RequestUserDataAsync) succeeds with this profile, the JSON
        /// the Graph API would answer (e.g. {"id":"10","email":"a@b.example","first_name":"Ann"}),
        /// which comes back as given. Used once; without it the user cancels.
        /// </summary>
        public static void SetProfile(string profileJson)
        {
            Interlocked.Exchange(ref _nextProfileJson, profileJson);
        }

        public event EventHandler<FBEventArgs<string>> OnUserData;

        public bool IsLoggedIn
        {
            get
            {
                lock (_gate)
                {
                    return _activeToken != null;
                }
            }
        }

        public string ActiveToken
        {
            get
            {
                lock (_gate)
                {
                    return _activeToken;
                }
            }
        }

        public void Logout()
        {
            lock (_gate)
            {
                _activeToken = null;
            }
        }

        /// <summary>
        /// With a profile set, logs in with a new access token, which is registered with the
        /// Firebase Auth stand-in for the profile's "id" (or its "email" when it has no id) and
        /// e-mail, and answers the profile Completed. Otherwise answers Canceled.
        /// </summary>
        public Task RequestUserDataAsync(string[] fields, string[] permissions, FacebookPermissionType permissionType)
        {
            var profileJson = Interlocked.Exchange(ref _nextProfileJson, null);
            if (profileJson == null)
            {
                OnUserData?.Invoke(this, new FBEventArgs<string>(null, FacebookActionStatus.Canceled, "The user cancelled the login."));
                return Task.CompletedTask;
            }

            var profile = JObject.Parse(profileJson);
            var email = (string)profile["email"];
            var token = "fb-" + Guid.NewGuid().ToString("N");
            FacebookAuthProvider.RegisterToken(token, (string)profile["id"] ?? email, email);
            lock (_gate)
            {
                _activeToken = token;
            }

            OnUserData?.Invoke(this, new FBEventArgs<string>(profileJson, FacebookActionStatus.Completed, null));
            return Task.CompletedTask;
        }
    }
}
