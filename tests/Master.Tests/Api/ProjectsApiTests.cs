/*
 * Uploads a project through the V2 projects controller into the shared database. It then checks
 * that listing by the project's name returns exactly that project, with its uploaded version
 * active. The package is an in-memory zip holding one empty Main.xaml entry, which the request
 * also names as its entry point. Real list, project and zip services run over the database. The
 * user stub is an admin with no private items and full access-group rights, and the localizer
 * echoes each key.
 */
using System.IO.Compression;
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.BusinessLogic.Services.Presentation;
using EVVIVIO.Master.BusinessLogic.Services.ZipService;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Contracts.Requests.V2.Projects;
using EVVIVIO.Master.Contracts.Responses.V2.Projects;
using Master.Api.Controllers.V2;
using Master.Api.Mappings;
using Master.Api.Validators;
using Master.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using NuGet.Versioning;

namespace Master.Tests.Api;

[Collection("Database")]
public class ProjectsApiTests(DatabaseFixture fixture)
{
    [Fact]
    public async Task ProjectUploadedThroughTheV2ApiIsListedWithItsFirstVersionActive()
    {
        using (var scope = fixture.Services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<IDbInitializer>().InitializeAsync();
        }

        var db = fixture.Services.GetRequiredService<IMasterDatabaseFactory>();
        var user = Fake<IMasterUser>.With(new()
        {
            ["get_IsAdmin"] = _ => true,
            ["get_Login"] = _ => "admin",
            ["UsesPrivateItemsAsync"] = _ => Task.FromResult(false),
            ["CheckAccessGroupAsync"] = _ => Task.FromResult(true),
        });
        // The localizer returns the key as both name and value, so any validation message equals
        // its resource key.
        var localizer = Fake<IStringLocalizer<SharedResource>>.With(new() { ["get_Item"] = a => new LocalizedString((string)a[0], (string)a[0]) });
        var mapper = new MapperConfiguration(c => c.AddProfile<ProjectApiMappingProfile>()).CreateMapper();
        var controller = new ProjectsApiNewController(new ProjectListService(db, user), new EvvivioProjectService(), new ProjectService(db),
            null!, null!, user, null!, new ZipService(), mapper, null!, new ProjectModelNewValidator(localizer, user), null!)
        {
            ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext() },
        };
        var package = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the archive is disposed. Disposing the
        // archive is what writes the finished zip, so the form file must be built only after this
        // block.
        using (var zip = new ZipArchive(package, ZipArchiveMode.Create, true))
        {
            zip.CreateEntry("Main.xaml");
        }

        // Eight hex characters of a new Guid make the name unique per run, so the search below
        // matches only this project in the shared database.
        var name = "api-" + Guid.NewGuid().ToString("N")[..8];
        await controller.Create(new ProjectCreateRequest
        {
            Name = name, VersionNumber = NuGetVersion.Parse("1.2"), VersionEntryPoint = "Main.xaml",
            File = new FormFile(package, 0, package.Length, "file", name + ".zip"),
        }, null);

        var list = (ProjectListResponse)((OkObjectResult)await controller.List(new ProjectListRequest { SearchTerm = name })).Value!;
        // The version parsed from 1.2 is expected back in its three-part form, 1.2.0.
        Assert.Equal((name, "1.2.0"), (Assert.Single(list.Items).Name, list.Items[0].ActiveVersion));
    }
}
