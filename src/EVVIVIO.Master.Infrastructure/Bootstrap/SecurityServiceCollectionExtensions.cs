using System.Text;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Infrastructure.Database;
using EVVIVIO.Master.Infrastructure.UserAuth;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.IdentityModel.Tokens;

namespace EVVIVIO.Master.Infrastructure.Bootstrap;

public static class SecurityServiceCollectionExtensions
{
    /// <summary>
    /// The "SecurityConfiguration" section, the redirect paths, and the key that signs the API
    /// tokens ("TokenKey", at least 32 characters).
    /// </summary>
    public static IServiceCollection AddAppSecurityConfiguration(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddSingleton(configuration.GetSection("SecurityConfiguration").Get<SecurityConfiguration>() ?? new SecurityConfiguration());
        services.AddSingleton<RedirectPaths>();
        var tokenKey = configuration["TokenKey"];
        if (string.IsNullOrEmpty(tokenKey) || tokenKey.Length < 32)
        {
            throw new InvalidOperationException("Configuration key TokenKey must hold at least 32 characters.");
        }
        services.AddSingleton(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(tokenKey)));
        return services;
    }

    /// <summary>
    /// ASP.NET Identity over the database. Identity only counts failed sign-ins: the lockout after
    /// SecurityConfiguration MaxFailedLoginAttempts failures is LockOutManager's.
    /// </summary>
    public static IServiceCollection AddAppIdentity(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddIdentity<MasterAppUser, MasterAppRole>(options =>
            {
                options.User.RequireUniqueEmail = false;
                options.Lockout.MaxFailedAccessAttempts = int.MaxValue;
            })
            .AddEntityFrameworkStores<MasterDbContext>()
            .AddDefaultTokenProviders();
        return services;
    }

    public static IServiceCollection AddCredentialManager(this IServiceCollection services)
    {
        services.TryAddSingleton<SecretCipher>();
        services.AddSingleton<ICredentialManager, CredentialManager>();
        return services;
    }

    public static IServiceCollection AddEncryptionService(this IServiceCollection services)
    {
        services.TryAddSingleton<SecretCipher>();
        services.AddSingleton<IEncryptionService, EncryptionService>();
        return services;
    }

    /// <summary>
    /// Keys of the data protection (sign-in cookies, antiforgery) kept in the folder
    /// "DataProtection:KeysPath" when set, so that restarts and the nodes of a cluster share them.
    /// </summary>
    public static IServiceCollection AddAppDataProtection(this IServiceCollection services, IConfiguration configuration)
    {
        var builder = services.AddDataProtection().SetApplicationName("Master");
        var keysPath = configuration["DataProtection:KeysPath"];
        if (!string.IsNullOrEmpty(keysPath))
        {
            builder.PersistKeysToFileSystem(new DirectoryInfo(keysPath));
        }
        return services;
    }
}
