/*
 * Shared helpers for the API documentation filters. They pick a language from the request's lang
 * query value, look up resource strings by key, and build resource key parts from controller and
 * property names. They also pull one language's text out of descriptions written with per-language
 * tags such as <en>…</en><ru>…</ru>. Compiled tag regexes are cached per language for the life of
 * the process.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Resources;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.OpenApi.Models;

namespace Master.Filters;

internal static class ApiLocalizer
{
    internal const string DefaultLanguage = "en";
    /// <summary>
    /// Keyed by language code, with one entry for each distinct language passed in; each regex is
    /// built once on first use and then shared across threads.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Regex> RegexCache = new();

    private static readonly ResourceManager ResourceManager = new("Master.Resources.Api.ApiDescriptions", typeof(ApiLocalizer).Assembly);

    /// <summary>
    /// Accepts only two or three lowercase letters, so region forms such as en-us fall back to the
    /// default.
    /// </summary>
    private static readonly Regex LanguageCodeRegex = new("^[a-z]{2,3}$", RegexOptions.Compiled);
    private static readonly string[] ControllerSuffixes = ["ApiNewController", "ApiController", "Controller"];

    public static string GetLanguage(HttpContext? httpContext)
    {
        if (httpContext?.Request.Query.TryGetValue("lang", out var langValues) == true)
        {
            // The value is lowercased before the check, so ?lang=RU yields ru; a repeated lang
            // parameter joins into a comma-separated string, fails the pattern and gives the
            // default.
            var lang = langValues.ToString().ToLowerInvariant();
            if (LanguageCodeRegex.IsMatch(lang))
                return lang;
        }

        return DefaultLanguage;
    }

    public static string? GetFromResources(string key, string language)
    {
        try
        {
            // A language name unknown to CultureInfo throws here and yields null; a missing key
            // also yields null, so callers can fall back.
            return ResourceManager.GetString(key, CultureInfo.GetCultureInfo(language));
        }
        catch (CultureNotFoundException)
        {
            return null;
        }
    }

    public static string GetControllerShortName(Type controllerType)
    {
        var name = controllerType.Name;
        // Longer suffixes are tried first, so UsersApiNewController becomes Users rather than
        // UsersApiNew; a name with none of the suffixes is returned whole.
        foreach (var suffix in ControllerSuffixes)
        {
            if (name.EndsWith(suffix))
                return name[..^suffix.Length];
        }

        return name;
    }

    public static string ToPascalCase(string camelCase)
    {
        if (string.IsNullOrEmpty(camelCase))
            return camelCase;
        // Only the first character changes: userName becomes UserName.
        return char.ToUpperInvariant(camelCase[0]) + camelCase[1..];
    }

    public static string ExtractLocalizedText(string content, string language)
    {
        if (string.IsNullOrWhiteSpace(content))
            return string.Empty;

        // Tries the requested language, then English, then the raw text. For
        // "<en>Hi</en><fr>Salut</fr>" and language de the result is Hi, and untagged text comes
        // back unchanged.
        return TryExtractLanguageContent(content, language)
               ?? TryExtractLanguageContent(content, DefaultLanguage)
               ?? content;
    }

    public static void SetSchemaDescription(OpenApiSchema? schema, string language)
    {
        if (schema?.Description is not { } desc)
            return;
        schema.Description = ExtractLocalizedText(desc, language);
    }

    private static string? TryExtractLanguageContent(string content, string language)
    {
        // Lazily matches the first <lang>…</lang> pair, ignoring case, and captures the inner text
        // with surrounding whitespace trimmed; a match running longer than one second throws
        // RegexMatchTimeoutException.
        var pattern = $@"<{Regex.Escape(language)}>\s*([\s\S]*?)\s*</{Regex.Escape(language)}>";
        var regex = RegexCache.GetOrAdd(language, _ =>
            new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled, TimeSpan.FromSeconds(1)));
        var match = regex.Match(content);
        return match.Success ? match.Groups[1].Value.Trim() : null;
    }
}
