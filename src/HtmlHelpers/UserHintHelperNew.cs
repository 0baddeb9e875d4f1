/*
 * Builds a knowledge-base link from the lowercased current culture name and a page name.
 */
using System;
using System.Globalization;

namespace Master.HtmlHelpers
{
    public static class UserHintHelperNew
    {
        public static string GetKnowledgeBasePageUrl(string masterPageName)
        {
            var userLocale = CultureInfo.CurrentCulture.Name.ToLower();
            // Only exact neutral names match: ru gets no language segment, es and pt get -es and
            // -pt, and anything else, including ru-ru, gets -en.
            var localeAddress = userLocale switch
            {
                "ru" => string.Empty,
                "es" => userLocale,
                "pt" => userLocale,
                _ => "en"
            };
            return string.Format("https://docs.example/articles/rpa{0}/master-{1}", string.IsNullOrEmpty(localeAddress) ? string.Empty : $"-{localeAddress}", masterPageName);
        }
    }
}
