using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.NuGetServer.Core.Entities;
using EVVIVIO.Master.Workflows.Core.Data.Models;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.Infrastructure.Database;

/// <summary>
/// The one database context: ASP.NET Identity and every class of the entity namespaces.
/// </summary>
public class MasterDbContext : IdentityDbContext<MasterAppUser, MasterAppRole, string>
{
    private static readonly string[] EntityNamespaces =
    [
        typeof(Agent).Namespace!,
        typeof(WorkflowSchema).Namespace!,
        typeof(EVVIVIO.Master.EventHandling.Core.Data.Models.EventLog).Namespace!,
        typeof(EVVIVIO.Master.Common.Models.Idp.Entities.IdpTemplate).Namespace!,
        typeof(EVVIVIO.Master.IDP.Core.Models.Entities.IdpProcess).Namespace!,
    ];

    public MasterDbContext(DbContextOptions<MasterDbContext> options) : base(options)
    {
    }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        base.OnModelCreating(builder);

        var entityTypes = typeof(MasterDbContext).Assembly.GetTypes()
            .Where(t => t is { IsClass: true, IsAbstract: false, IsNested: false } && EntityNamespaces.Contains(t.Namespace));
        foreach (var type in entityTypes)
        {
            if (type.GetProperty("Id") != null)
            {
                builder.Entity(type);
                continue;
            }

            // Link tables have no Id of their own: their key is made of the ids they link. A class
            // with no ids at all is a part of the entity that holds it.
            var keys = type.GetProperties().Where(p => p.Name.EndsWith("Id") && p.PropertyType.IsValueType).Select(p => p.Name).ToArray();
            if (keys.Length > 0)
            {
                builder.Entity(type).HasKey(keys);
            }
            else
            {
                builder.Owned(type);
            }
        }

        // The role of a link is a value of it, not part of its key.
        builder.Entity<AccessGroupToUserGroup>().HasKey(l => new { l.AccessGroupId, l.UserGroupId });
        builder.Entity<MailAccountSettings>().OwnsOne(m => m.ExtendedSettings, b => b.ToJson().OwnsMany(e => e.Settings));
        // The details of an agent share its id.
        builder.Entity<Agent>().HasOne(a => a.Detailed).WithOne(d => d.Agent).HasForeignKey<DetailedAgent>(d => d.Id);
        // An entity with both its versions and an active one among them.
        builder.Entity<RpaProject>().HasMany(p => p.ProjectVersions).WithOne(v => v.Project).HasForeignKey(v => v.ProjectId);
        builder.Entity<RpaProject>().HasOne(p => p.ActiveVersion).WithMany().HasForeignKey(p => p.ActiveVersionId);
        builder.Entity<RpaProjectTemplate>().HasMany(t => t.TemplateVersions).WithOne(v => v.ProjectTemplate).HasForeignKey(v => v.ProjectTemplateId);
        builder.Entity<RpaProjectTemplate>().HasOne(t => t.ActiveVersion).WithMany().HasForeignKey(t => t.ActiveVersionId);
        // The NuGet feed and the personal access tokens.
        builder.Entity<PersonalAccessToken>().HasIndex(t => t.TokenHash).IsUnique();
        builder.Entity<EFNugetDependency>().HasIndex(d => d.Name).IsUnique();
        builder.Entity<EFNugetDependencyVersion>().HasIndex(v => new { v.NugetDependencyId, v.Version }).IsUnique();
        builder.Entity<EFNugetAuthor>().HasIndex(a => a.Name).IsUnique();
        builder.Entity<EFNugetTag>().HasIndex(t => t.Name).IsUnique();
    }
}
