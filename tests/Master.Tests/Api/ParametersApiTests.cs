/*
 * Exercises the V2 RPA parameter API against the shared test database. A credential created
 * through the normal controller must be stored without its password in plain text. It must be
 * shown masked and hidden from the normal GetById, and returned in full only by the secret
 * controller. Both controllers share one service and one mapper built over the same SecretCipher,
 * so what one writes the other can read back. A second test runs the validator alone on a
 * credential with no login.
 */
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.BusinessLogic.Services.Presentation;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.Contracts.Requests.V2.RpaParameters;
using EVVIVIO.Master.Contracts.Responses.V2.RpaParameters;
using Master.Api.Controllers.V2;
using Master.Api.Mappings;
using Master.Api.Validators;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using static Master.Tests.Services.WorkTests;

namespace Master.Tests.Api;

[Collection("Database")]
public class ParametersApiTests(DatabaseFixture fixture)
{
    private static RpaParameterCreateRequest Credential(string key) =>
        new() { Key = key, Type = "Credential", Login = "robot", Password = "s3cret" };

    [Fact]
    public async Task ACredentialCreatedThroughV2IsStoredEncryptedAndReadDecryptedOnlyThroughTheSecretApi()
    {
        // The scope is disposed right after initialization, while the factory below is resolved
        // from the root provider and outlives it.
        using (var scope = fixture.Services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<IDbInitializer>().InitializeAsync();
        }

        var factory = fixture.Services.GetRequiredService<IMasterDatabaseFactory>();
        // The same cipher instance feeds the CredentialManager that writes values and the
        // EncryptionService in the mapping profile. A different key on either side would break the
        // decrypted read through the secret API.
        var cipher = new SecretCipher(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["EncryptionKey"] = "test-key" }).Build());
        var service = new ParameterListService(factory, TestUser.Create(true), new CredentialManager(cipher));
        var mapper = new MapperConfiguration(c => c.AddProfile(new RpaParameterApiMappingProfile(new EncryptionService(cipher)))).CreateMapper();
        var groups = Fake<IAccessGroupsService>.With([]);
        // Dependencies passed as null! must stay unused by Create and GetById, or the test fails
        // with a null reference.
        var controller = new RpaParametersApiNewController(service, null!, TestUser.Create(true), null!, mapper, groups,
            new RpaParameterApiModelValidator(groups)) { ControllerContext = new() { HttpContext = new DefaultHttpContext() } };
        var secretController = new RpaParametersSecretApiNewController(service, mapper);

        var created = (RpaParameterDetailsResponse)Assert.IsType<OkObjectResult>(await controller.Create(Credential("v2-credential"), null)).Value!;

        // Reads the raw Value column straight from the database, past the service and mapper, so
        // the check sees exactly what was stored.
        var stored = await factory.QueryAsync<RpaParameter, string?>(q => q.Where(p => p.Id == created.Id).Select(p => p.Value).SingleAsync());
        Assert.DoesNotContain("s3cret", stored);
        Assert.Equal("*****", created.Value);
        // The normal API answers NotFound for a credential instead of returning it.
        Assert.IsType<NotFoundResult>(await controller.GetById((int)created.Id));
        var secret = (RpaParameterSecretDetailsResponse)Assert.IsType<OkObjectResult>(await secretController.GetById((int)created.Id)).Value!;
        Assert.Equal(("robot", "s3cret"), (secret.Login, secret.Password));
    }

    [Fact]
    public async Task ACredentialWithoutLoginIsRefused()
    {
        var request = Credential("no-login");
        // Password stays set, so the refusal can come only from the missing login.
        request.Login = null;

        var result = await new RpaParameterApiModelValidator(Fake<IAccessGroupsService>.With([])).ValidateAsync(request);

        Assert.Contains(result.Errors, e => e.ErrorMessage.StartsWith("Login and password should not be empty"));
    }
}
