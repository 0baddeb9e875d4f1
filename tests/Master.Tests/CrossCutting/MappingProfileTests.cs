/*
 * Builds one AutoMapper configuration from every concrete Profile in the program's assembly and
 * checks maps through it: an agent to its screen model, a host key from the entity through the
 * edit model to the form and back, and mail account settings to and from their form. The mail
 * tests fix that stored passwords reach the form only as empty strings, and that an Office 365
 * form is stored with no protocol entries.
 */
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using Master.Models.Mappings;
using Master.ViewModels.Agents;
using Master.ViewModels.Hosts;

namespace Master.Tests.CrossCutting;

public class MappingProfileTests
{
    // Every profile of the program's assembly, as the start-up scan would add them; services that
    // some profiles capture are only called while their own maps run, so none is given here.
    private static readonly IMapper Mapper = new MapperConfiguration(cfg =>
    {
        // IsSubclassOf leaves out Profile itself, and !IsAbstract leaves out base profiles that
        // cannot be built.
        foreach (var type in typeof(AgentsMappingProfile).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Profile)) && !t.IsAbstract))
        {
            // Single() throws when a profile has more than one public constructor, so such a
            // profile makes every test here fail instead of one constructor being picked silently.
            var constructor = type.GetConstructors().Single();
            // A new object array of the constructor's length holds only nulls, so a two-parameter
            // profile is built with two null arguments.
            cfg.AddProfile((Profile)constructor.Invoke(new object[constructor.GetParameters().Length]));
        }
    }).CreateMapper();

    [Fact]
    public void AgentMapsToItsScreenModelWithKeyHostGroupsAndDetails()
    {
        var key = Guid.NewGuid();
        var agent = new Agent
        {
            Id = 7, Name = "robot-1", Key = key, Host = new Host { Name = "host-1" },
            AgentGroups = [new AgentGroup { Id = 3, Name = "night" }],
            Detailed = new DetailedAgent { Description = "runs invoices", NotificationEmail = "ops@example.com", ScreenWidth = 1920 },
        };

        var view = Mapper.Map<AgentFacadeViewModel>(agent);

        // The Guid key comes out as its string form, and the host as its name.
        Assert.Equal(key.ToString(), view.AgentKey);
        Assert.Equal("host-1", view.Host);
        Assert.Equal("night", Assert.Single(view.AgentGroups).Name);
        // The three detail fields come from the nested DetailedAgent and are compared as one
        // tuple.
        Assert.Equal(("runs invoices", "ops@example.com", 1920), (view.Description, view.NotificationEmail, view.ScreenWidth));
    }

    [Fact]
    public void HostKeyTravelsFromTheEntityToTheEditForm()
    {
        var key = Guid.NewGuid();
        // The key is a Guid on the edit model and a string on the form; both directions are
        // checked.
        var model = Mapper.Map<HostModelEdit>(new Host { Id = 2, Name = "host-1", Key = key });

        Assert.Equal(key.ToString(), Mapper.Map<HostViewModelEdit>(model).HostKey);
        Assert.Equal(key, Mapper.Map<HostModelEdit>(new HostViewModelEdit { HostKey = key.ToString() }).Key);
    }

    [Fact]
    public void MailAccountFormNeverReceivesStoredSecrets()
    {
        var account = new MailAccountSettings
        {
            Name = "mail", Password = "secret", AuthenticationType = MailAuthenticationTypes.Standard,
            Protocols = [new MailAccountSettingsProtocol { Protocol = MailProtocols.Smtp, Host = "smtp.example.com", Port = 25, Password = "smtp-secret" }],
        };

        var form = Mapper.Map<MailAccountSettingsViewModel>(account);

        // The account password "secret" must not reach the form.
        Assert.Equal(string.Empty, form.Password);
        // The SMTP protocol entry turns on the SMTP adjustments and fills their host, but its
        // password is blanked as well; with no IMAP entry the IMAP adjustments stay off.
        Assert.True(form.UseSmtpAdjustments);
        Assert.Equal(("smtp.example.com", string.Empty), (form.SmtpAdjustments.Host, form.SmtpAdjustments.Password));
        Assert.False(form.UseImapAdjustments);
    }

    [Fact]
    public void Office365SettingsRoundTripThroughExtendedSettingsWithoutTheSecret()
    {
        var form = new MailAccountSettingsViewModel
        {
            Name = "o365", UseOffice365 = true,
            Office365Settings = new Office365SettingsModel { Email = "bot@example.com", TenantId = "t", ClientId = "c", ClientSecret = "s", UserObjectId = "u" },
        };

        var stored = Mapper.Map<MailAccountSettings>(form);
        Assert.Equal((MailAuthenticationTypes.Office365, "bot@example.com"), (stored.AuthenticationType, stored.Email));
        // An Office 365 form is stored with no protocol entries.
        Assert.Empty(stored.Protocols);

        var back = Mapper.Map<MailAccountSettingsViewModel>(stored).Office365Settings;
        // The tenant, client and user ids come back from the stored settings, while the client
        // secret "s" comes back empty.
        Assert.Equal(("t", "c", "u", string.Empty), (back.TenantId, back.ClientId, back.UserObjectId, back.ClientSecret));
    }
}
