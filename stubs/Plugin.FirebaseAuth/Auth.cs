// Stand-in for the Plugin.FirebaseAuth package (not served here). Sign-in: plain stand-in. Accounts
// live in memory for this process: e-mail and password, anonymous, Facebook and OAuth (Apple), one
// signed-in user, and auth-state listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.FirebaseAuth
{
    /// <summary>
    /// Keeps the accounts, the signed-in user and the auth-state listeners in an Auth object. One
    /// lock guards them, and Account also takes it through Gate. No server is contacted, so every
    /// operation finishes its task before it returns, unlike the real Firebase Auth, whose calls
    /// finish only when the service answers. A sign-in or link changes state under the lock, then
    /// calls the listeners outside it.
    /// </summary>
    public interface IAuth
    {
        /// <summary>
        /// Null while nobody is signed in.
        /// </summary>
        IUser CurrentUser { get; }

        Task<IAuthResult> CreateUserWithEmailAndPasswordAsync(string email, string password);

        Task<IAuthResult> SignInWithCredentialAsync(AuthCredential credential);

        Task<IAuthResult> SignInAnonymouslyAsync();

        Task<string[]> FetchSignInMethodsForEmailAsync(string email);

        Task SendPasswordResetEmailAsync(string email, ActionCodeSettings actionCodeSettings);

        void SignOut();

        /// <summary>
        /// The listener is called once right away with the current state, then after every
        /// sign-in, sign-out and link, until its registration is removed.
        /// </summary>
        IListenerRegistration AddAuthStateChangedListener(Action<IAuth> listener);
    }

    public interface IAuthResult
    {
        IUser User { get; }
    }

    public interface IUser
    {
        string Uid { get; }

        /// <summary>
        /// True while the account has no sign-in method: no password, Facebook or OAuth account.
        /// </summary>
        bool IsAnonymous { get; }

        IEnumerable<IUserInfo> ProviderData { get; }

        Task<IAuthResult> LinkWithCredentialAsync(AuthCredential credential);

        Task SendEmailVerificationAsync(ActionCodeSettings actionCodeSettings);

        Task ReloadAsync();

        Task UpdateEmailAsync(string email);

        Task UpdatePasswordAsync(string password);
    }

    public interface IUserInfo
    {
        /// <summary>
        /// "password", "facebook.com" or "apple.com".
        /// </summary>
        string ProviderId { get; }
    }

    public interface IListenerRegistration
    {
        void Remove();
    }

    internal sealed class Auth : IAuth
    {
        internal const string PasswordProviderId = "password";
        internal const string FacebookProviderId = "facebook.com";

        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        private readonly object _gate = new object();
        private readonly List<Account> _accounts = new List<Account>();
        private readonly List<Action<IAuth>> _listeners = new List<Action<IAuth>>();
        private Account _currentUser;

        public IUser CurrentUser
        {
            get
            {
                lock (_gate)
                {
                    return _currentUser;
                }
            }
        }

        public Task<IAuthResult> CreateUserWithEmailAndPasswordAsync(string email, string password)
        {
            return Answer(() =>
            {
                Account account;
                lock (_gate)
                {
                    CheckEmailAndPassword(email, password);
                    if (FindByEmail(email) != null)
                    {
                        throw new FirebaseAuthException(ErrorType.EmailAlreadyInUse, "The email address is already in use by another account.");
                    }

                    account = NewAccount();
                    account.Email = email;
                    account.Password = password;
                }

                return SignIn(account);
            });
        }

        /// <summary>
        /// E-mail: the account with that e-mail and password. Facebook and OAuth: the account
        /// holding that provider account, made on first sign-in unless its e-mail already belongs
        /// to another account.
        /// </summary>
        public Task<IAuthResult> SignInWithCredentialAsync(AuthCredential credential)
        {
            return Answer(() =>
            {
                Account account;
                lock (_gate)
                {
                    if (credential.ProviderId == PasswordProviderId)
                    {
                        account = FindByEmail(credential.Email);
                        if (account == null)
                        {
                            throw new FirebaseAuthException(ErrorType.InvalidUserid, "There is no user record corresponding to this identifier.");
                        }
                        if (account.Password == null || account.Password != credential.Secret)
                        {
                            throw new FirebaseAuthException(ErrorType.InvalidPassword, "The password is invalid or the user does not have a password.");
                        }
                    }
                    else
                    {
                        var providerAccount = ResolveProviderAccount(credential, out var email);
                        account = FindByProviderAccount(credential.ProviderId, providerAccount);
                        if (account == null)
                        {
                            if (FindByEmail(email) != null)
                            {
                                throw new FirebaseAuthException(ErrorType.ACCOUNT_EXISTS_WITH_DIFFERENT_CREDENTIAL, "An account already exists with the same email address but different sign-in credentials.");
                            }

                            account = NewAccount();
                            account.Email = string.IsNullOrEmpty(email) ? null : email;
                            account.ProviderAccounts[credential.ProviderId] = providerAccount;
                        }
                    }
                }

                return SignIn(account);
            });
        }

        /// <summary>
        /// An anonymous user already signed in is kept; otherwise a new anonymous account is made.
        /// </summary>
        public Task<IAuthResult> SignInAnonymouslyAsync()
        {
            return Answer(() =>
            {
                Account account;
                lock (_gate)
                {
                    account = _currentUser != null && _currentUser.IsAnonymous ? _currentUser : NewAccount();
                }

                return SignIn(account);
            });
        }

        /// <summary>
        /// The sign-in methods of the account with this e-mail; empty when there is none.
        /// </summary>
        public Task<string[]> FetchSignInMethodsForEmailAsync(string email)
        {
            lock (_gate)
            {
                var account = FindByEmail(email);
                var methods = account == null ? new string[0] : account.ProviderIds().ToArray();
                return Task.FromResult(methods);
            }
        }

        public Task SendPasswordResetEmailAsync(string email, ActionCodeSettings actionCodeSettings)
        {
            lock (_gate)
            {
                if (FindByEmail(email) == null)
                {
                    return Task.FromException(new FirebaseAuthException(ErrorType.InvalidUserid, "There is no user record corresponding to this identifier."));
                }
            }

            // Only writes a console line; the real service e-mails a reset link to this address.
            Console.WriteLine($"[auth] password reset e-mail to {email} ({actionCodeSettings?.Url})");
            return Task.CompletedTask;
        }

        public void SignOut()
        {
            lock (_gate)
            {
                _currentUser = null;
            }

            NotifyListeners();
        }

        public IListenerRegistration AddAuthStateChangedListener(Action<IAuth> listener)
        {
            lock (_gate)
            {
                _listeners.Add(listener);
            }

            // Like the real SDK, the first call comes after the listener is added, on the caller's
            // SynchronizationContext when it has one.
            var context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(_ => listener(this), null);
            }
            else
            {
                listener(this);
            }

            return new ListenerRegistration(() =>
            {
                lock (_gate)
                {
                    _listeners.Remove(listener);
                }
            });
        }

        /// <summary>
        /// Adds the credential's sign-in method to the account. Fails with CredentialAlreadyInUse
        /// when another account holds the credential or the account already has that method.
        /// </summary>
        internal Task<IAuthResult> Link(Account account, AuthCredential credential)
        {
            return Answer(() =>
            {
                lock (_gate)
                {
                    if (account.ProviderIds().Contains(credential.ProviderId))
                    {
                        throw new FirebaseAuthException(ErrorType.CredentialAlreadyInUse, "User has already been linked to the given provider.");
                    }

                    if (credential.ProviderId == PasswordProviderId)
                    {
                        CheckEmailAndPassword(credential.Email, credential.Secret);
                        var holder = FindByEmail(credential.Email);
                        if (holder != null && holder != account)
                        {
                            throw new FirebaseAuthException(ErrorType.CredentialAlreadyInUse, "This credential has already been linked to another account.");
                        }

                        account.Email = credential.Email;
                        account.Password = credential.Secret;
                    }
                    else
                    {
                        var providerAccount = ResolveProviderAccount(credential, out var email);
                        if (FindByProviderAccount(credential.ProviderId, providerAccount) != null)
                        {
                            throw new FirebaseAuthException(ErrorType.CredentialAlreadyInUse, "This credential has already been linked to another account.");
                        }

                        // The provider's e-mail becomes the account's when it has none.
                        if (account.Email == null && !string.IsNullOrEmpty(email))
                        {
                            if (FindByEmail(email) != null)
                            {
                                throw new FirebaseAuthException(ErrorType.ACCOUNT_EXISTS_WITH_DIFFERENT_CREDENTIAL, "An account already exists with the same email address but different sign-in credentials.");
                            }

                            account.Email = email;
                        }

                        account.ProviderAccounts[credential.ProviderId] = providerAccount;
                    }
                }

                NotifyListeners();
                return new AuthResult(account);
            });
        }

        internal Task UpdateEmail(Account account, string email)
        {
            lock (_gate)
            {
                // No recent sign-in is required here, while the real service can refuse an e-mail
                // change from a user who has not signed in recently.
                if (!IsEmail(email))
                {
                    return Task.FromException(new FirebaseAuthException(ErrorType.InvalidEmail, "The email address is badly formatted."));
                }

                var holder = FindByEmail(email);
                if (holder != null && holder != account)
                {
                    return Task.FromException(new FirebaseAuthException(ErrorType.EmailAlreadyInUse, "The email address is already in use by another account."));
                }

                account.Email = email;
                return Task.CompletedTask;
            }
        }

        internal Task UpdatePassword(Account account, string password)
        {
            lock (_gate)
            {
                // No recent sign-in is required here either, while the real service can refuse a
                // password change with a requires-recent-login error.
                if (password == null || password.Length < 6)
                {
                    return Task.FromException(new FirebaseAuthException(ErrorType.WEAK_PASSWORD, "The given password is invalid. Password should be at least 6 characters."));
                }

                account.Password = password;
                return Task.CompletedTask;
            }
        }

        internal object Gate => _gate;

        /// <summary>
        /// Runs the work now and hands back its result, or its FirebaseAuthException, as a task.
        /// </summary>
        private static Task<IAuthResult> Answer(Func<IAuthResult> work)
        {
            try
            {
                return Task.FromResult(work());
            }
            catch (FirebaseAuthException e)
            {
                return Task.FromException<IAuthResult>(e);
            }
        }

        private IAuthResult SignIn(Account account)
        {
            lock (_gate)
            {
                _currentUser = account;
            }

            NotifyListeners();
            return new AuthResult(account);
        }

        private void NotifyListeners()
        {
            Action<IAuth>[] listeners;
            lock (_gate)
            {
                listeners = _listeners.ToArray();
            }

            // The listeners run synchronously on the calling thread. The real SDK delivers
            // auth-state changes on the app's main thread.
            foreach (var listener in listeners)
            {
                listener(this);
            }
        }

        private Account NewAccount()
        {
            var account = new Account(this, Guid.NewGuid().ToString("N"));
            _accounts.Add(account);
            return account;
        }

        private Account FindByEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return null;
            }

            return _accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        private Account FindByProviderAccount(string providerId, string providerAccount)
        {
            return _accounts.FirstOrDefault(a => a.ProviderAccounts.TryGetValue(providerId, out var held) && held == providerAccount);
        }

        /// <summary>
        /// The provider's account key: the Facebook user a registered token stands for, or the
        /// OAuth id token itself. Facebook also gives the account's e-mail.
        /// </summary>
        private static string ResolveProviderAccount(AuthCredential credential, out string email)
        {
            email = null;
            if (credential.ProviderId == FacebookProviderId)
            {
                // The token is checked only against the tokens registered in this process, not
                // with Facebook's servers, so a token that was never registered fails as expired.
                var identity = FacebookAuthProvider.FindToken(credential.Secret);
                if (identity == null)
                {
                    throw new FirebaseAuthException(ErrorType.ExpiredCredential, "The supplied auth credential is malformed or has expired.");
                }

                email = identity.Email;
                return identity.UserId;
            }

            if (string.IsNullOrEmpty(credential.Secret))
            {
                throw new FirebaseAuthException(ErrorType.ExpiredCredential, "The supplied auth credential is malformed or has expired.");
            }

            return credential.Secret;
        }

        private static void CheckEmailAndPassword(string email, string password)
        {
            if (!IsEmail(email))
            {
                throw new FirebaseAuthException(ErrorType.InvalidEmail, "The email address is badly formatted.");
            }
            if (password == null || password.Length < 6)
            {
                throw new FirebaseAuthException(ErrorType.WEAK_PASSWORD, "The given password is invalid. Password should be at least 6 characters.");
            }
        }

        private static bool IsEmail(string email)
        {
            return email != null && EmailPattern.IsMatch(email);
        }

        private sealed class AuthResult : IAuthResult
        {
            public AuthResult(IUser user)
            {
                User = user;
            }

            public IUser User { get; }
        }

        private sealed class ListenerRegistration : IListenerRegistration
        {
            private readonly Action _remove;

            public ListenerRegistration(Action remove)
            {
                _remove = remove;
            }

            public void Remove()
            {
                _remove();
            }
        }
    }

    /// <summary>
    /// One account. Its fields change only under the Auth's lock.
    /// </summary>
    internal sealed class Account : IUser
    {
        private readonly Auth _auth;

        public Account(Auth auth, string uid)
        {
            _auth = auth;
            Uid = uid;
        }

        public string Uid { get; }

        public string Email { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Provider id ("facebook.com", "apple.com") to the provider's account key.
        /// </summary>
        public Dictionary<string, string> ProviderAccounts { get; } = new Dictionary<string, string>();

        public bool IsAnonymous
        {
            get
            {
                lock (_auth.Gate)
                {
                    return !ProviderIds().Any();
                }
            }
        }

        public IEnumerable<IUserInfo> ProviderData
        {
            get
            {
                lock (_auth.Gate)
                {
                    return ProviderIds().Select(id => (IUserInfo)new UserInfo(id)).ToList();
                }
            }
        }

        public IEnumerable<string> ProviderIds()
        {
            if (Password != null)
            {
                yield return Auth.PasswordProviderId;
            }

            foreach (var providerId in ProviderAccounts.Keys)
            {
                yield return providerId;
            }
        }

        public Task<IAuthResult> LinkWithCredentialAsync(AuthCredential credential)
        {
            return _auth.Link(this, credential);
        }

        public Task SendEmailVerificationAsync(ActionCodeSettings actionCodeSettings)
        {
            // Only writes a console line; the real service sends a verification e-mail to the
            // account's address.
            Console.WriteLine($"[auth] verification e-mail to {Email} ({actionCodeSettings?.Url})");
            return Task.CompletedTask;
        }

        /// <summary>
        /// The account lives in this process, so it is always up to date.
        /// </summary>
        public Task ReloadAsync()
        {
            return Task.CompletedTask;
        }

        public Task UpdateEmailAsync(string email)
        {
            return _auth.UpdateEmail(this, email);
        }

        public Task UpdatePasswordAsync(string password)
        {
            return _auth.UpdatePassword(this, password);
        }

        private sealed class UserInfo : IUserInfo
        {
            public UserInfo(string providerId)
            {
                ProviderId = providerId;
            }

            public string ProviderId { get; }
        }
    }
}
