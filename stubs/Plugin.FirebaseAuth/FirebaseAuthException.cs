// Stand-in for the Plugin.FirebaseAuth package (not served here). Sign-in: plain stand-in. The error
// a failed sign-in, sign-up or account change raises.
using System;

namespace Plugin.FirebaseAuth
{
    public enum ErrorType
    {
        InvalidEmail,
        InvalidPassword,
        InvalidUserid,
        WEAK_PASSWORD,
        EmailAlreadyInUse,
        CredentialAlreadyInUse,
        ACCOUNT_EXISTS_WITH_DIFFERENT_CREDENTIAL,
        ExpiredCredential,
        RequiresRecentLogin
    }

    public class FirebaseAuthException : Exception
    {
        public FirebaseAuthException(ErrorType errorType, string message)
            : base(message)
        {
            ErrorType = errorType;
        }

        public ErrorType ErrorType { get; }
    }
}
