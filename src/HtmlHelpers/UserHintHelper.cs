/*
 * Builds a knowledge-base page link for the current thread culture by picking a language-specific
 * base address and appending a page path to it.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Master.HtmlHelpers
{
    public static class UserHintHelper
    {
        private static readonly Dictionary<string, string> _knowledgeBaseCultureAddresses = new()
        {
            { "ru", "https://docs.example/articles/rpa/master" },
            { "en", "https://docs.example/articles/rpa-en/master" },
            { "es", "https://docs.example/articles/rpa-es/master" },
            { "pt", "https://docs.example/articles/rpa-pt/master" },
        };

        public static string GetKnowledgeBasePageUrl(string relativePagePath)
        {
            var currentCulture = CultureInfo.CurrentCulture;
            // The full culture name is used, so ru-RU or en-US match no key and get the English
            // address; only the neutral names ru, en, es and pt match, and the match is
            // case-sensitive.
            var userLocale = currentCulture.Name;
            // фоллбэк на английский
            if (!_knowledgeBaseCultureAddresses.ContainsKey(userLocale))
            {
                userLocale = "en";
            }
            var basePattern = _knowledgeBaseCultureAddresses[userLocale];
            // The page path is joined with a hyphen: page users gives the chosen base followed by
            // -users.
            return string.Join('-', basePattern, relativePagePath);
        }
    }
}
