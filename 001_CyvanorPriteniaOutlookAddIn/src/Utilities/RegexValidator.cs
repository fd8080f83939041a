/*
 * Checks e-mail addresses against one case-insensitive regular expression, which is built once and
 * shared by every call to EmailIsValid.
 */
using System.Text.RegularExpressions;

namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities
{
    public static class RegexValidator
    {
        private static Regex ValidEmailRegex = CreateValidEmailRegex();

        /// <summary>
        /// Creates the regular expression used to validate e-mail addresses
        /// </summary>
        /// <returns></returns>
        private static Regex CreateValidEmailRegex()
        {
            // The local part is a quoted string or unquoted characters with no leading, trailing
            // or doubled dot, and the domain starts with a letter or digit.
            string validEmailPattern = @"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|"
                + @"([-a-zæøåÆØÅ0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)"
                + @"@[a-zæøåÆØÅ0-9][\w\.-]*[a-zæøåÆØÅ0-9]\.[a-zæøåÆØÅ][a-zæøåÆØÅ\.]*[a-zæøåÆØÅ]$";

            return new Regex(validEmailPattern, RegexOptions.IgnoreCase);
        }

        internal static bool EmailIsValid(string emailAddress)
        {
            // A null address makes IsMatch throw ArgumentNullException instead of returning false.
            return ValidEmailRegex.IsMatch(emailAddress);
        }

    }
}
