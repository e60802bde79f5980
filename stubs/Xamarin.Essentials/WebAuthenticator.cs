// Stand-in for Xamarin.Essentials' platform part (the package's netstandard build throws off a
// phone): web and Apple sign-in. A sign-in service is not rebuilt here: the user cancels, unless a
// test's own call sets the result of the next sign-in.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class WebAuthenticatorResult
    {
        public WebAuthenticatorResult(IDictionary<string, string> properties)
        {
            Properties = new Dictionary<string, string>(properties);
        }

        public Dictionary<string, string> Properties { get; }

        public string IdToken => Get("id_token");

        public string AccessToken => Get("access_token");

        public string Get(string key) => Properties.TryGetValue(key, out var value) ? value : null;
    }

    public static class WebAuthenticator
    {
        /// <summary>
        /// For tests: the answer of the next sign-in; it is used once.
        /// </summary>
        public static WebAuthenticatorResult NextResult { get; set; }

        public static Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            var result = NextResult;
            NextResult = null;
            if (result == null)
                throw new TaskCanceledException("The user canceled the sign-in.");

            return Task.FromResult(result);
        }
    }

    public static class AppleSignInAuthenticator
    {
        public static Task<WebAuthenticatorResult> AuthenticateAsync(Options options = null)
            => WebAuthenticator.AuthenticateAsync(null, null);

        public class Options
        {
            public bool IncludeFullNameScope { get; set; }

            public bool IncludeEmailScope { get; set; }
        }
    }
}
