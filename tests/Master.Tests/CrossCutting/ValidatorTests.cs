/*
 * Runs the API and view-model validators directly against a localizer with no resources. The
 * checks are whether a value passes, how many errors it yields and, in one case, what a message
 * contains. The mail account validator is assembled from its sub-validators, and they share one
 * MailValidator. The work definition validator gets a Fake project service that answers only
 * GetByIdAsync.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjects;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.Contracts.Models.Enums;
using EVVIVIO.Master.Workflows.Contracts.Models.Enums;
using Master.Api.Validators;
using Master.Models.Validators;
using Master.Tests.Api;
using Master.Shared;
using Master.ViewModels;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Master.Tests.CrossCutting;

public class ValidatorTests
{
    // The framework's localizer with no resources: messages are their keys.
    private static readonly IStringLocalizer<SharedResource> Localizer = new StringLocalizer<SharedResource>(
        new ResourceManagerStringLocalizerFactory(Options.Create(new LocalizationOptions()), NullLoggerFactory.Instance));

    /// <summary>
    /// The domain needs a dot, so localhost fails. An address with no @ fails, and so does the
    /// empty string.
    /// </summary>
    [Theory]
    [InlineData("robot@example.com", true)]
    [InlineData("first.last-1@mail.example.org", true)]
    [InlineData("robot@localhost", false)]
    [InlineData("robot.example.com", false)]
    [InlineData("", false)]
    public void MailValidatorAcceptsOnlyAddressesWithADottedDomain(string address, bool valid)
        => Assert.Equal(valid, new MailValidator(Localizer).Validate(address).IsValid);

    [Fact]
    public void MailValidatorLimitsAddressesToOneHundredCharacters()
    {
        var validator = new MailValidator(Localizer);

        // 88 letters plus @example.com (12 characters) make exactly 100 and pass. 89 letters make
        // 101 and give one error whose message contains 100.
        Assert.True(validator.Validate(new string('a', 88) + "@example.com").IsValid);
        var tooLong = validator.Validate(new string('a', 89) + "@example.com");
        Assert.Contains("100", Assert.Single(tooLong.Errors).ErrorMessage);
    }

    /// <summary>
    /// An empty version passes, and so does a prerelease. The entry point must end in lower-case
    /// .evvivio with a name before it. With the valid version 1.0, an empty entry point gives two
    /// errors.
    /// </summary>
    [Theory]
    [InlineData("1.2.3", "Main.evvivio", 0)]
    [InlineData("", "Main.evvivio", 0)]
    [InlineData("1.2.3-beta.1", "Main.evvivio", 0)]
    [InlineData("one", "Main.evvivio", 1)]
    [InlineData("1.0", "Main.EVVIVIO", 1)]
    [InlineData("1.0", ".evvivio", 1)]
    [InlineData("1.0", "", 2)]
    public void ProjectVersionNeedsANuGetVersionAndAnEvvivioEntryPoint(string version, string entryPoint, int errors)
    {
        var model = new ProjectVersionViewModelCreate { Version = version, EntryPoint = entryPoint };

        Assert.Equal(errors, new ProjectVersionViewModelCreateValidator(Localizer).Validate(model).Errors.Count);
    }

    [Fact]
    public void AMailAccountListingAProtocolTwiceIsRefused()
    {
        var mail = new MailValidator(Localizer);
        var validator = new MailAccountApiModelValidator(new MailAccountSettingsProtocolValidator(Localizer), new MailProtocolApiModelCredentialsValidator(mail, Localizer),
            new MailAccountApiModelCredentialsValidator(mail, Localizer), new ExtendedSettingsApiModelValidator(mail, Localizer), Localizer);
        MailAccountApiModel Account(params MailProtocols[] protocols) => new()
        {
            Name = "robot mail", Login = "robot", Password = "secret", AuthenticationType = MailAuthenticationTypes.Password,
            Protocols = [.. protocols.Select(p => new MailProtocolApiModel { Protocol = p, Host = "mail.example.com", Port = 993 })],
        };

        // Two distinct protocols pass, but listing Smtp twice fails the whole account even with
        // Imap present.
        Assert.True(validator.Validate(Account(MailProtocols.Smtp, MailProtocols.Imap)).IsValid);
        Assert.False(validator.Validate(Account(MailProtocols.Smtp, MailProtocols.Smtp, MailProtocols.Imap)).IsValid);
    }

    [Fact]
    public async Task AWorkDefinitionSentWithoutParametersIsValidated()
    {
        // The Fake answers by method name, so a call to any other project service method fails the
        // test. The validator's other constructor arguments are null.
        var projects = Fake<IProjectListService>.With(new() { ["GetByIdAsync"] = _ => Task.FromResult(new ProjectModelEdit()) });

        // A work definition whose WorkParams is null is expected to come out valid.
        var result = await new WorkDefinitionValidator(null!, projects, null!, null!).ValidateAsync(new WorkDefinitionApiModel { Name = "no parameters", ProjectId = 1, WorkParams = null });

        Assert.True(result.IsValid);
    }
}
