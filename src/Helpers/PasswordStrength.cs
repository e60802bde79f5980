using System.Linq;
using ZenroTix.Enums;

namespace ZenroTix
{
    public static class PasswordStrength
    {
        /// <summary>
        /// One point each for 8 or more characters, 12 or more, a digit, both lower and upper
        /// case, and a character that is neither letter nor digit.
        /// </summary>
        public static PasswordScore CheckStrength(string password)
        {
            if (string.IsNullOrEmpty(password))
                return PasswordScore.Blank;

            var score = 1;
            if (password.Length >= 8)
                score++;
            if (password.Length >= 12)
                score++;
            if (password.Any(char.IsDigit))
                score++;
            if (password.Any(char.IsLower) && password.Any(char.IsUpper))
                score++;
            if (password.Any(c => !char.IsLetterOrDigit(c)))
                score++;

            return (PasswordScore)System.Math.Min(score, (int)PasswordScore.VeryStrong);
        }
    }
}
