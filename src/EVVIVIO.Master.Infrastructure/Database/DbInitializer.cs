using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.UserAuth;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace EVVIVIO.Master.Infrastructure.Database;

/// <summary>
/// Creates the schema and the rows the program needs: the built-in roles, the administrator whose
/// login and password come from the "DefaultAdmin" configuration section with its employee card,
/// and default settings.
/// Rows that already exist are left as they are.
/// </summary>
public class DbInitializer : IDbInitializer
{
    public static readonly string[] BuiltInRoles = ["Admin", "Developer", "Business analyst"];

    private static readonly Dictionary<SettingType, string> DefaultSettings = new()
    {
        [SettingType.CsvExportRecordsLimit] = "50000",
        [SettingType.UseCsvExportRecordsLimit] = "True",
        [SettingType.Maintenance] = nameof(MaintenanceMode.Normal),
    };

    private readonly IDbContextFactory<MasterDbContext> _contextFactory;
    private readonly UserManager<MasterAppUser> _userManager;
    private readonly RoleManager<MasterAppRole> _roleManager;
    private readonly IConfiguration _configuration;

    public DbInitializer(IDbContextFactory<MasterDbContext> contextFactory, UserManager<MasterAppUser> userManager,
        RoleManager<MasterAppRole> roleManager, IConfiguration configuration)
    {
        _contextFactory = contextFactory;
        _userManager = userManager;
        _roleManager = roleManager;
        _configuration = configuration;
    }

    public async Task InitializeAsync()
    {
        await using (var context = await _contextFactory.CreateDbContextAsync())
        {
            await context.Database.EnsureCreatedAsync();

            var existing = await context.Set<Setting>().Select(s => s.SettingType).ToListAsync();
            context.AddRange(DefaultSettings.Where(s => !existing.Contains(s.Key))
                .Select(s => new Setting { SettingType = s.Key, Value = s.Value }));
            // The default work queue: a work definition without a queue goes to queue 1, which the
            // first queue of a fresh database is.
            if (!await context.Set<WorkQueue>().AnyAsync())
            {
                context.Add(new WorkQueue { Name = "Default", Type = WorkQueueType.Global, CreatedOn = DateTime.UtcNow });
            }

            await context.SaveChangesAsync();
        }

        foreach (var role in BuiltInRoles.Where(role => !_roleManager.Roles.Any(r => r.Name == role)))
        {
            Check(await _roleManager.CreateAsync(new MasterAppRole(role)));
        }

        var login = _configuration["DefaultAdmin:Login"];
        var password = _configuration["DefaultAdmin:Password"];
        if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password) || await _userManager.FindByNameAsync(login) != null)
        {
            return;
        }

        var admin = new MasterAppUser { UserName = login, Email = _configuration["DefaultAdmin:Email"], EmailConfirmed = true };
        Check(await _userManager.CreateAsync(admin, password));
        Check(await _userManager.AddToRoleAsync(admin, "Admin"));

        // The administrator's employee card, as the users screen gives every user it creates.
        await using var cardContext = await _contextFactory.CreateDbContextAsync();
        cardContext.Add(new EmployeeCard { IdentityUserId = admin.Id });
        await cardContext.SaveChangesAsync();
    }

    private static void Check(IdentityResult result)
    {
        if (!result.Succeeded)
        {
            throw new InvalidOperationException(string.Join("; ", result.Errors.Select(e => e.Description)));
        }
    }
}
