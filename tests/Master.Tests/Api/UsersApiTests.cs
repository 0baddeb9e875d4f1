/*
 * Creates, updates and reads a role through the roles controller, backed by ASP.NET Core
 * Identity's RoleManager. The create sets two permissions. An update naming the permission "5" is
 * refused, and an update down to one permission succeeds. Reading back then shows
 * AdminUsersRolesRead together with AdminUsersRead, which returns although it was never sent. The
 * role is deleted at the end so the shared database keeps only its built-in roles.
 */
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Contracts.Requests.V2.Roles;
using EVVIVIO.Master.Contracts.Responses.V2.Roles;
using Master.Api.Controllers.V2;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Master.Tests.Api;

[Collection("Database")]
public class UsersApiTests(DatabaseFixture fixture)
{
    [Fact]
    public async Task RoleKeepsItsPermissionsAndTheImpliedUsersReadThroughCreateAndUpdate()
    {
        // Only the schema is ensured here; unlike the other tests this one does not run the
        // database initializer.
        await using (var context = fixture.CreateContext())
        {
            await context.Database.EnsureCreatedAsync();
        }

        using var scope = fixture.Services.CreateScope();
        // The writer's RoleManager comes from a scope that lives for the whole test, while the
        // reader opens its own scopes through the factory.
        var writer = new RoleWriteService(scope.ServiceProvider.GetRequiredService<RoleManager<MasterAppRole>>());
        var controller = new RolesApiController(null!, null!, null!,
            new RoleReadService(fixture.Services.GetRequiredService<IServiceScopeFactory>()), writer,
            null!, null!, null!, null!, NullLogger<RolesApiController>.Instance, null!)
        {
            ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext() },
        };
        // A Guid in the name keeps repeated runs from colliding on the shared database.
        var name = $"auditors-{Guid.NewGuid():N}";

        var created = (RoleDetailsResponse)Assert.IsType<OkObjectResult>(
            await controller.Create(new RoleCreateRequest { Name = name, Permissions = ["AdminUsersRolesRead", "AgentEdit"] }, null)).Value;
        Assert.IsType<BadRequestObjectResult>(
            await controller.Update(Guid.Parse(created.Id), new RoleUpdateRequest { Name = name, Permissions = ["5"] }));
        Assert.IsType<OkResult>(
            await controller.Update(Guid.Parse(created.Id), new RoleUpdateRequest { Name = name, Permissions = ["AdminUsersRolesRead"] }));

        var read = (RoleDetailsResponse)Assert.IsType<OkObjectResult>(await controller.GetById(Guid.Parse(created.Id))).Value;
        // Order sorts the names, so the comparison does not depend on the order in which
        // permissions are stored.
        Assert.Equal(["AdminUsersRead", "AdminUsersRolesRead"], read.Permissions.Order());
        Assert.False(read.IsReadOnly);
        // Other tests count the built-in roles of the shared database.
        Assert.True((await writer.DeleteAsync(new MasterAppRole { Id = created.Id })).Succeeded);
    }
}
