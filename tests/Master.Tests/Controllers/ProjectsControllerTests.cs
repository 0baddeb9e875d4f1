/*
 * Drives the projects list screen against the shared test database. It creates two access groups
 * and three projects (one in each group and one with no group), then builds the services for a
 * user who belongs only to the first group and calls the controller's Index with a search term
 * unique to this run. The model must list only that user's project and the public one, and offer
 * only the user's group as a filter. GroupUser plays the signed-in user as a DispatchProxy: it
 * answers the few members the services call and throws on any other.
 */
using System.Reflection;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.BusinessLogic.Services.Presentation;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.UserAuth;
using Master.Controllers;
using Master.Requests;
using Master.Shared;
using Master.ViewModels;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Session;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Master.Tests.Controllers;

/// <summary>
/// The projects screen lists the projects of the user's access groups and the public ones, not the others.
/// </summary>
[Collection("Database")]
public class ProjectsControllerTests(DatabaseFixture fixture)
{
    [Fact]
    public async Task IndexListsOnlyTheProjectsTheUserMaySee()
    {
        await using (var context = fixture.CreateContext())
        {
            // The fixture drops the database before the collection starts, so the schema is
            // created here if no earlier test in the collection has done it.
            await context.Database.EnsureCreatedAsync();
        }

        var factory = fixture.Services.GetRequiredService<IMasterDatabaseFactory>();
        // Random suffixes keep these rows apart from the rows of other tests that share the
        // database.
        var mine = new AccessGroup { Name = "mine-" + Guid.NewGuid(), CreatedOn = DateTime.UtcNow };
        var other = new AccessGroup { Name = "other-" + Guid.NewGuid(), CreatedOn = DateTime.UtcNow };
        // The groups are committed in their own transaction first, so the projects below can refer
        // to their Ids.
        await factory.RunInTransactionAsync(async db =>
        {
            db.Insert(mine);
            db.Insert(other);
            await db.CommitAsync();
        });
        // An eight-character prefix such as "prj-1a2b3c4d" is given to Index as the search term,
        // so the listing holds only the three projects made here.
        var prefix = "prj-" + Guid.NewGuid().ToString("N")[..8];
        await factory.RunInTransactionAsync(async db =>
        {
            db.Insert(new RpaProject { Name = prefix + "-mine", AccessGroupId = mine.Id, CreatedOn = DateTime.UtcNow });
            // No AccessGroupId: this is the public project the user must still see.
            db.Insert(new RpaProject { Name = prefix + "-public", CreatedOn = DateTime.UtcNow });
            db.Insert(new RpaProject { Name = prefix + "-other", AccessGroupId = other.Id, CreatedOn = DateTime.UtcNow });
            await db.CommitAsync();
        });

        var user = GroupUser.Create(mine.Id, mine.Name);
        var service = new ProjectsService(factory, user, new ProjectListService(factory, user), null!);
        var users = new UsersService(fixture.Services.GetRequiredService<UserManager<MasterAppUser>>(), factory, user);
        var localizer = new HtmlLocalizer<SharedResource>(new HtmlLocalizerFactory(
            new ResourceManagerStringLocalizerFactory(Options.Create(new LocalizationOptions()), NullLoggerFactory.Instance)));
        var controller = new ProjectsController(new ConfigurationBuilder().Build(), service, null!, localizer, users, null!);
        var http = new DefaultHttpContext();
        // A DefaultHttpContext has no session of its own, and reading HttpContext.Session without
        // an ISessionFeature throws, so a session over an in-memory cache is attached by hand.
        http.Features.Set<ISessionFeature>(new SessionFeature
        {
            Session = new DistributedSession(new MemoryDistributedCache(Options.Create(new MemoryDistributedCacheOptions())), "s",
                TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1), () => true, NullLoggerFactory.Instance, true),
        });
        controller.ControllerContext = new ControllerContext { HttpContext = http };

        var view = Assert.IsType<ViewResult>(await controller.Index(new IndexPageRequest { SearchTerm = prefix }));
        var model = Assert.IsType<IndexPageViewModel<ProjectViewModelTable, ProjectViewModelFilter>>(view.Model);

        // Order() sorts the names so the check does not depend on the screen's sort order; "-mine"
        // comes before "-public", and "-other" must be missing.
        Assert.Equal([prefix + "-mine", prefix + "-public"], model.Items.Select(p => p.Name).Order());
        // Exactly one filter is offered, the user's own group; the other group must not appear.
        Assert.Equal([mine.Id], model.Filters.Select(f => f.AccessGroupId!.Value));
    }

    /// <summary>
    /// A user with every permission who belongs to one access group.
    /// </summary>
    public class GroupUser : DispatchProxy
    {
        /// <summary>
        /// DispatchProxy builds the instance itself through a parameterless constructor, so these
        /// fields are set by Create right after the proxy exists.
        /// </summary>
        private long _group;
        private string _name = "";

        public static IMasterUser Create(long group, string name)
        {
            // The returned object implements IMasterUser and derives from GroupUser, so the double
            // cast through object reaches its fields.
            var user = Create<IMasterUser, GroupUser>();
            ((GroupUser)(object)user)._group = group;
            ((GroupUser)(object)user)._name = name;
            return user;
        }

        /// <summary>
        /// Every interface call arrives here by member name, with properties as their getter names
        /// such as get_IsAdmin. CheckAccessGroupAsync grants a null group or the user's own one:
        /// for a user in group 5 it gives true for 5 and false for 6. Any other member throws, so a
        /// call the test did not plan for fails at once.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
        {
            "get_IsAdmin" => false,
            "get_Login" => "tester",
            "GetAccessGroupIdsAsync" => Task.FromResult(new List<long> { _group }),
            "ListAvailableGroupsAsync" => Task.FromResult(new Dictionary<long, string> { [_group] = _name }),
            "HasPermissionAsync" => Task.FromResult(true),
            "CheckAccessGroupAsync" => Task.FromResult(args![0] == null || (long)args[0]! == _group),
            _ => throw new NotSupportedException(method.Name),
        };
    }
}
