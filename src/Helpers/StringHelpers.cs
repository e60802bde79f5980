using System.Text.RegularExpressions;

namespace ZenroTix
{
    /// <summary>
    /// Texts of questions and commands name the partner with the placeholder X, a capital X
    /// standing alone as a word.
    /// </summary>
    public static class StringHelpers
    {
        /// <summary>
        /// The name a partner gave the user, else the user's first name.
        /// </summary>
        public static string GetDisplayName(this string nickname, string firstName)
        {
            return string.IsNullOrWhiteSpace(nickname) ? firstName : nickname;
        }

        public static string ReplacePlaceholderWithPartnerName(string text, string name)
        {
            return Regex.Replace(text, @"\bX\b", name ?? string.Empty);
        }

        /// <summary>
        /// Tidies a command once a name is put in: no doubled spaces, no space before punctuation.
        /// </summary>
        public static string ReplaceDisplayCommandErrors(string command)
        {
            var spaced = Regex.Replace(command, @"\s{2,}", " ");
            return Regex.Replace(spaced, @"\s+([.,!?;:])", "$1").Trim();
        }
    }
}
