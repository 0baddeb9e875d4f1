/*
 * AutoMapper profile that converts mail account data between the API contract, workflow and common
 * entity types. Enum pairs are converted by casting through their integer values, so each pair
 * depends on matching numeric values. Create and update requests map onto MailAccountSettings by
 * convention, and then a shared post-map step clears or overrides fields based on the
 * authentication type and the protocols. Entity-to-response mapping blanks the OAuth client
 * secret, and list requests become list filters through the nested converter.
 */
using System;
using AutoMapper;
using System.Linq;
using System.Collections.Generic;
using EVVIVIO.Master.Common;
using EVVIVIO.Master.Contracts.Models.Enums;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.Contracts.Requests.V2.MailAccounts;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Contracts.Responses.V2.MailAccounts;
using EVVIVIO.Master.Workflows.Contracts.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using CommonMailProtocols = EVVIVIO.Master.Common.Enums.MailProtocols;
using ContractMailProtocols = EVVIVIO.Master.Contracts.Models.Enums.MailProtocols;
using CommonMailAuthenticationTypes = EVVIVIO.Master.Common.Enums.MailAuthenticationTypes;
using WorkflowMailAuthenticationTypes = EVVIVIO.Master.Workflows.Contracts.Models.Enums.MailAuthenticationTypes;

namespace Master.Api.Mappings;

public sealed class MailAccountSettingsApiMappingProfile : Profile
{
    public MailAccountSettingsApiMappingProfile()
    {
        // Protocol enum mappings
        CreateMap<ContractMailProtocols, CommonMailProtocols>().ConvertUsing(src => (CommonMailProtocols)(int)src);
        CreateMap<CommonMailProtocols, ContractMailProtocols>().ConvertUsing(src => (ContractMailProtocols)(int)src);

        // Mail authentication type enum mappings
        CreateMap<WorkflowMailAuthenticationTypes, CommonMailAuthenticationTypes>().ConvertUsing(src => (CommonMailAuthenticationTypes)(int)src);
        CreateMap<CommonMailAuthenticationTypes, WorkflowMailAuthenticationTypes>().ConvertUsing(src => (WorkflowMailAuthenticationTypes)(int)src);

        // A type converter builds the whole filter itself, so no member-by-member mapping runs for
        // this pair.
        CreateMap<MailAccountListRequest, MailAccountListFilter>()
            .ConvertUsing(new MailAccountFilterSetTypeConverter());

        // Model mappings
        CreateMap<MailProtocolApiModel, MailAccountSettingsProtocol>()
            .ForMember(dest => dest.Protocol, opt => opt.MapFrom(src => (CommonMailProtocols)(int)src.Protocol));
        CreateMap<MailAccountSettingsProtocol, MailProtocolDetailsResponse>()
            .ForMember(dest => dest.Protocol, opt => opt.MapFrom(src => (ContractMailProtocols)(int)src.Protocol));
        CreateMap<ExtendedSettings, ExtendedSettingsApiModel>();
        CreateMap<ExtendedSetting, ExtendedSettingModel>();
        CreateMap<ExtendedSettingsApiModel, ExtendedSettings>();
        CreateMap<ExtendedSettingModel, ExtendedSetting>();

        // Entity mappings
        CreateMap<MailAccountCreateRequest, MailAccountSettings>()
            .ForMember(dest => dest.AuthenticationType, opt => opt.MapFrom(src =>
                (CommonMailAuthenticationTypes)(int)src.AuthenticationType))
            .ForMember(dest => dest.ExtendedSettings, opt => opt.MapFrom(src => src.ExtendedSettings))
            .AfterMap(MapRequestToEntity);
        CreateMap<MailAccountUpdateRequest, MailAccountSettings>()
            .ForMember(dest => dest.AuthenticationType, opt => opt.MapFrom(src =>
                (CommonMailAuthenticationTypes)(int)src.AuthenticationType))
            .ForMember(dest => dest.ExtendedSettings, opt => opt.MapFrom(src => src.ExtendedSettings))
            .AfterMap(MapRequestToEntity);

        // Response mappings
        CreateMap<MailAccountSettings, MailAccountDetailsResponse>()
            .ForMember(dest => dest.AuthenticationType, opt => opt.MapFrom(src =>
                (WorkflowMailAuthenticationTypes)(int)src.AuthenticationType))
            .AfterMap(ExcludeSecrets);
        CreateMap<MailAccountListItem, MailAccountListResponseItem>();
    }

    public class MailAccountFilterSetTypeConverter : ITypeConverter<MailAccountListRequest, MailAccountListFilter>
    {
        /// <summary>
        /// The passed destination is ignored and a new filter is returned each time. Fast filters
        /// always stay empty. An AccessGroupId of 7 becomes one custom filter with Value "7";
        /// without one, CustomFilters is an empty list.
        /// </summary>
        public MailAccountListFilter Convert(MailAccountListRequest source, MailAccountListFilter destination, ResolutionContext context)
        {
            var fastFilters = new List<FastFilterItem>();
            var customFilters = new List<CustomFilterItem>();

            if (source.AccessGroupId.HasValue)
            {
                customFilters.Add(new CustomFilterItem
                {
                    FieldId = "AccessGroup",
                    ValueType = FilterValueTypes.Int,
                    FilterElement = FilterElements.ListBox,
                    Value = source.AccessGroupId.Value.ToString()
                });
            }

            var filter = new MailAccountListFilter
            {
                ListName = "MailAccounts",
                SearchTerm = source.SearchTerm,
                FastFilters = fastFilters,
                CustomFilters = customFilters
            };

            return filter;
        }
    }

    /// <summary>
    /// Runs as AfterMap for both create and update, after member mapping, so every assignment here
    /// overrides the conventionally mapped value.
    /// </summary>
    private static void MapRequestToEntity(MailAccountApiModel src, MailAccountSettings dest)
    {
        dest.EnableSsl = src.EnableSsl;

        // For OAuth, protocols and credentials are dropped and SSL is turned off. Email comes from
        // the extended setting named "Email", or is null if that setting is missing. Other types
        // discard extended settings.
        if (src.AuthenticationType == WorkflowMailAuthenticationTypes.OAuth)
        {
            dest.Protocols = new List<MailAccountSettingsProtocol>();
            dest.Login = null;
            dest.Password = null;
            dest.EnableSsl = false;
            dest.Email = src.ExtendedSettings?.Settings?
                .FirstOrDefault(s => s.Name == "Email")?.Value;
        }
        else
        {
            dest.ExtendedSettings = null;
        }

        // This reads src.Protocols, so it runs even after the OAuth branch emptied dest.Protocols.
        // If any protocol has both a login and an email, the account-level login, email and
        // password are cleared and SSL is set to false.
        if (src.Protocols.Exists(p =>
            !string.IsNullOrEmpty(p.Login) && !string.IsNullOrEmpty(p.Email)))
        {
            dest.Login = dest.Email = null;
            dest.Password = null;
            dest.EnableSsl = false;
        }
    }

    /// <summary>
    /// Only the response object is changed. Non-OAuth accounts return it as mapped.
    /// </summary>
    private static void ExcludeSecrets(MailAccountSettings src, MailAccountDetailsResponse dest)
    {
        if (src.AuthenticationType != CommonMailAuthenticationTypes.OAuth)
        {
            return;
        }

        // Null-conditionals leave the response unchanged when there are no extended settings. Only
        // the first setting named "ClientSecret" is blanked.
        var clientSecretSetting = dest?.ExtendedSettings?.Settings?.Find(s => s.Name == "ClientSecret");

        if (clientSecretSetting != null)
        {
            clientSecretSetting.Value = string.Empty;
        }
    }
}
