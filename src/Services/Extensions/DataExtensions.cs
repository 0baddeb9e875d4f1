/*
 * Parses a JSON string into an AuthCredentialModel and never returns null.
 */
using System.Text.Json;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaParameters;

namespace Master.Services.Extensions;

public static class DataExtensions
{
    public static AuthCredentialModel GetAuthCredentialModel(this string authCredentialString)
    {
        AuthCredentialModel? result = null;
        // Malformed JSON is swallowed, and null, empty or JSON "null" input falls through, so
        // every failure yields a new empty model.
        try
        {
            if (!string.IsNullOrEmpty(authCredentialString))
            {
                result = JsonSerializer.Deserialize<AuthCredentialModel>(authCredentialString);
            }
        }
        catch
        {
            // ignored
        }

        return result ?? new AuthCredentialModel();
    }
}
