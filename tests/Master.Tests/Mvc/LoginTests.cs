using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.BusinessLogic.Services.SignInState;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Infrastructure.UserAuth;
using Master.Areas.Identity.Pages.Account;
using Master.Common;
using Master.UserAuthentication;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Master.Tests.Mvc;

/// <summary>
/// The local password sign-in of the Login page.
/// </summary>
[Collection("Database")]
public class LoginTests(DatabaseFixture fixture)
{
    [Fact]
    public async Task WrongPasswordsUpToTheLimitLockTheUserOutAndALockedOutUserCannotSignIn()
    {
        await using (var context = fixture.CreateContext())
        {
            await context.Database.EnsureCreatedAsync();
        }

        var scopes = fixture.Services.GetRequiredService<IServiceScopeFactory>();
        var claims = new ClaimService(scopes, fixture.Services.GetRequiredService<IConfiguration>());
        var writer = new UserWriteService(scopes, claims);
        var user = new MasterAppUser { UserName = $"login-{Guid.NewGuid():N}" };
        Assert.True((await writer.CreateAsync(user, "Secret123!", false)).Succeeded);

        var security = new SecurityConfiguration { MaxFailedLoginAttempts = 2 };
        var factory = fixture.Services.GetRequiredService<IMasterDatabaseFactory>();
        var lockOut = new LockOutManager(new UserReadService(scopes), writer, security, new DateTimeProvider(), null,
            new AdminHistoryListService(factory));
        var signInState = new SignInStateDictionaryService();

        async Task<IActionResult> SignInAsync(string password)
        {
            using var scope = fixture.Services.CreateScope();
            var users = scope.ServiceProvider.GetRequiredService<UserManager<MasterAppUser>>();
            var http = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
            var identityOptions = Options.Create(new IdentityOptions());
            var schemes = new AuthenticationSchemeProvider(Options.Create(new AuthenticationOptions()));
            var signInManager = new SignInManager<MasterAppUser>(users, new HttpContextAccessor { HttpContext = http },
                new UserClaimsPrincipalFactory<MasterAppUser>(users, identityOptions), identityOptions,
                NullLogger<SignInManager<MasterAppUser>>.Instance, schemes, new DefaultUserConfirmation<MasterAppUser>());
            var actionContext = new ActionContext(http, new RouteData(), new ActionDescriptor(), new ModelStateDictionary());
            var page = new LoginModel(signInManager, lockOut, claims, signInState, new AuditService(factory, new DateTimeProvider()), schemes, new EVVIVIO.Master.UserAuthentication.Core.DesktopSsoService(), null!)
            {
                PageContext = new PageContext(actionContext)
                {
                    ViewData = new ViewDataDictionary(new EmptyModelMetadataProvider(), actionContext.ModelState),
                },
                Input = new LoginModel.InputModel { Email = user.UserName, Password = password },
            };
            return await page.OnPostAsync();
        }

        // The first wrong password counts but leaves the user free to try again.
        Assert.IsType<PageResult>(await SignInAsync("Wrong123!"));
        Assert.Equal("./Lockout", Assert.IsType<RedirectToPageResult>(await SignInAsync("Wrong123!")).PageName);

        // Locked out, the right password no longer signs in.
        Assert.Equal("./Lockout", Assert.IsType<RedirectToPageResult>(await SignInAsync("Secret123!")).PageName);
        Assert.Empty(await signInState.GetAllLoginUsers());
    }
}
