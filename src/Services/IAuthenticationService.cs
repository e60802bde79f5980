/*
 * Contract for creating accounts and signing in by email and password, by Facebook, or by Apple
 * via Firebase. The OnBoarding variants also carry the user's gender and the partner's nickname
 * and gender, the same details that AddNewUserAsync and CompleteLogIn accept.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.FacebookClient;
using ZenroTix.Enums;
using ZenroTix.Models;

namespace ZenroTix.Services
{
    public interface IAuthenticationService
    {
        FacebookProfile Profile { get; }
        IFacebookClient AccessData { get; }

        /// <summary>
        /// The email argument is optional and defaults to empty text.
        /// </summary>
        Task AddNewUserAsync(string userId, string currentUserGender, string partnerNickname, string partnerGender, string email = "");
        /// <summary>
        /// Both partner arguments are optional and default to empty text.
        /// </summary>
        Task CompleteLogIn(string userId, string partnerNickname = "", string partnerGender = "");
        string GetAuthenticationUserId();
        List<Partner> GetCurrentUserPartnerList();
        /// <summary>
        /// Lists the UserSignUpMethod values that an email address is registered with.
        /// </summary>
        Task<List<UserSignUpMethod>> GetUserSignUpMethods(string email);
        Task<bool> SendResetPasswordEmail(string email);
        Task SignInWithEmailAndPassword(string email, string password, bool shouldLogOut = true);
        Task SignUpWithEmailAndPassword(string email, string password);
        Task SignUpWithEmailAndPasswordOnBoarding(string email, string password, string currentUserGender, string partnerNickname, string partnerGender);
        Task LoginToFacebookAsync();
        Task SignInWithFacebook(string accessToken);
        Task SignUpWithFacebook(string accessToken, FacebookProfile facebookProfile);
        Task SignInWithFacebookOnBoarding(string accessToken, string email, string currentUserGender, string partnerNickname, string partnerGender);
        Task<AppleAccount> SignInAppleAsync();
        /// <summary>
        /// The Apple Firebase methods take both an identity token and an access token.
        /// </summary>
        Task SignInWithAppleFirebase(string idToken, string accessToken);
        /// <summary>
        /// Sign-up also takes the email, which sign-in does not.
        /// </summary>
        Task SignUpWithAppleFirebase(string idToken, string accessToken, string email);
        Task SignInWithAppleFirebaseOnBoarding(string idToken, string accessToken, string email, string currentUserGender, string partnerNickname, string partnerGender);
    }
}
