/*
 * Converts mail account settings in both directions between the edit view model and the stored
 * entity using AutoMapper. Going to the entity, the Office 365 flag picks the authentication type
 * and the email source. Office 365 settings are wrapped into ExtendedSettings, and an after-map
 * step rebuilds the SMTP/IMAP protocol list. Going back, the Office 365 settings are unwrapped,
 * the protocol list refills the adjustment sections, and each password and the client secret are
 * blanked.
 */
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Models.Mappings;
public class MailAccountMappingProfile : AutoMapper.Profile
{
	public MailAccountMappingProfile()
	{
		CreateMap<MailAccountSettingsViewModel, MailAccountSettings>()
			.ForMember(dest => dest.AuthenticationType, opt => opt.MapFrom(src => src.UseOffice365 ? MailAuthenticationTypes.Office365 : MailAuthenticationTypes.Standard))
			.ForMember(dest => dest.Email, opt => opt.MapFrom(src => src.UseOffice365 ? src.Office365Settings.Email : src.Email))
			.ForMember(dest => dest.ExtendedSettings, opt => opt.MapFrom(src => GetExtendedSettings(src)))
			.AfterMap((src, dest) => MapViewModelToProtocols(src, dest));

		CreateMap<MailAccountSettings, MailAccountSettingsViewModel>()
			.ForMember(dest => dest.Password, opt => opt.MapFrom(_ => string.Empty))
			.ForMember(dest => dest.UseOffice365, opt => opt.MapFrom(src => src.AuthenticationType == MailAuthenticationTypes.Office365))
			.ForMember(dest => dest.Office365Settings, opt => opt.MapFrom(src => MapOffice365Settings(src)))
			.AfterMap((src, dest) => MapProtocolsToViewModel(src, dest));
	}

	/// <summary>
	/// Builds one protocol entry from the matching adjustments section. Callers pass only sections
	/// that are non-null, and a null Port throws at the Value access. Login, password and email are
	/// copied only when per-protocol credentials are enabled.
	/// </summary>
	private static MailAccountSettingsProtocol ConvertProtocol(MailAccountSettingsViewModel src, MailProtocols mailProtocol)
	{
		MailProtocolSettingsModel? protocol = mailProtocol switch
		{
			MailProtocols.Smtp => src.SmtpAdjustments,
			MailProtocols.Imap => src.ImapAdjustments,
			_ => throw new NotImplementedException(),
		};

		var result = new MailAccountSettingsProtocol
		{
			Id = protocol.Id,
			Protocol = protocol.Protocol,
			Host = protocol.Host,
			Port = protocol.Port!.Value,
			EnableSsl = protocol.EnableSsl,
			AnonymousAuthentication = protocol.AnonymousAuthentication,
		};

		if (src.UseDifferentEmailCredentials)
		{
			result.Login = protocol.Login;
			result.Password = protocol.Password;
			result.Email = protocol.Email;
		}

		return result;
	}

	private static ExtendedSettings? GetExtendedSettings(MailAccountSettingsViewModel src)
	{
		if (!src.UseOffice365)
		{
			return null;
		}

		return ExtendedSettingsConverter.ToExtendedSettingsWrapper(src.Office365Settings);
	}

	private static Office365SettingsModel MapOffice365Settings(MailAccountSettings src)
	{
		// Email is restored from the entity because the forward map stored the Office 365 email in
		// the entity's Email field.
		var result = ExtendedSettingsConverter.FromExtendedSettingsWrapper<Office365SettingsModel>(src.ExtendedSettings);
		result.Email = src.Email;
		result.ClientSecret = string.Empty;
		return result;
	}

	private static void MapViewModelToProtocols(MailAccountSettingsViewModel src, MailAccountSettings dest)
	{
		// The list is reset on every map, so an Office 365 account always ends with an empty
		// protocol list.
		dest.Protocols = [];

		if (src.UseOffice365)
		{
			return;
		}

		if ((src.UseSmtpAdjustments) && (src.SmtpAdjustments != null))
		{
			dest.Protocols.Add(ConvertProtocol(src, MailProtocols.Smtp));
		}

		if ((src.UseImapAdjustments) && (src.ImapAdjustments != null))
		{
			dest.Protocols.Add(ConvertProtocol(src, MailProtocols.Imap));
		}

		if ((src.UseDifferentEmailCredentials))
		{
			// AfterMap runs after member mapping, so this overwrites the account-level values
			// already copied. The reverse map relies on these being empty to detect per-protocol
			// credentials.
			dest.Email = dest.Password = dest.Login = null;
		}
	}

	private static void MapProtocolsToViewModel(MailAccountSettings src, MailAccountSettingsViewModel dest)
	{
		if ((src.Protocols == null) || (src.Protocols.Count == 0))
		{
			return;
		}

		var smtpProtocol = src[MailProtocols.Smtp];
		if (smtpProtocol != null)
		{
			dest.UseSmtpAdjustments = true;
			dest.SmtpAdjustments = new(smtpProtocol)
			{
				Password = string.Empty,
			};
		}

		var imapProtocol = src[MailProtocols.Imap];
		if (imapProtocol != null)
		{
			dest.UseImapAdjustments = true;
			dest.ImapAdjustments = new(imapProtocol);
			dest.ImapAdjustments.Password = string.Empty;
		}

		// Example: an entity with an SMTP entry, an empty Email and an empty Login gives true. A
		// non-empty Email gives false even when protocols are present.
		dest.UseDifferentEmailCredentials = ((smtpProtocol != null) || (imapProtocol != null)) && string.IsNullOrEmpty(dest.Email) && string.IsNullOrEmpty(dest.Login);
	}
}
