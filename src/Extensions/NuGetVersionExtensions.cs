/*
 * Parses version strings with NuGet semantic-version rules and accepts only release versions:
 * major above zero, no prerelease label and no build metadata.
 */
using NuGet.Versioning;
using System.Diagnostics.CodeAnalysis;

namespace Master.Extensions;

public static class NuGetVersionExtensions
{
    public static bool TryParseNormalizeVersion(this string? version, [NotNullWhen(true)] out NuGetVersion? parsedVersion)
    {
        // The check runs only after a successful parse, and parsedVersion stays set even when it
        // fails: "1.0.0-beta" returns false with a non-null out value, and "0.9.0" fails on its
        // major.
        return NuGetVersion.TryParse(version, out parsedVersion) && IsValidProductionVersion(parsedVersion);
    }

    public static bool IsValidProductionVersion(this NuGetVersion version) => version is { Major: > 0, IsPrerelease: false, HasMetadata: false };
}
