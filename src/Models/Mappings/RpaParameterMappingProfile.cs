/*
 * An AutoMapper profile that converts RPA parameter data between view models, business models and
 * entities, in both directions. For incoming Create and Edit view models, the value, login and
 * password members come from the four-argument PrepareParameterValue. It turns credential pairs
 * into JSON and defaults empty booleans to "false". Going back to the edit view, the stored value
 * is read through the injected encryption service, and each agent-specific entry is prepared the
 * same way using the parent parameter's Type. The constructor lambdas capture the encryption
 * service for the whole life of the profile.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaParameters;
using EVVIVIO.Master.Common;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Models.Mappings;

public class RpaParameterMappingProfile : Profile
{
    public RpaParameterMappingProfile(IEncryptionService encryptionService)
    {
        // Each ForMember calls a separate helper, so PrepareParameterValue runs once for every
        // member it fills, and each member keeps only its own field of the result.
        CreateMap<ViewModels.Data.RpaParameterViewModelCreate, RpaParameterModelCreate>()
            .ForMember(m => m.Value, m => m.MapFrom(p => MapValue(p)))
            .ForMember(m => m.Login, m => m.MapFrom(p => MapAuthLogin(p)))
            .ForMember(m => m.Password, m => m.MapFrom(p => MapAuthPassword(p)))
            .ForMember(m => m.AgentParameterList, m => m.MapFrom(p => MapAgentParameterValues(p)));

        CreateMap<ViewModels.Data.RpaParameterViewModelEdit, RpaParameterModelEdit>()
            .ForMember(m => m.Value, m => m.MapFrom(p => MapValue(p)))
            .ForMember(m => m.Login, m => m.MapFrom(p => MapAuthLogin(p)))
            .ForMember(m => m.Password, m => m.MapFrom(p => MapAuthPassword(p)))
            .ForMember(m => m.AgentParameterList, m => m.MapFrom(p => MapAgentParameterValues(p)));

        CreateMap<RpaParameter, RpaParameterModelEdit>()
            .ForMember(m => m.AgentParameterList, m => m.MapFrom(p => p.AgentParameter));

        CreateMap<AgentParameter, AgentRpaParameterModel>();

        // AuthPassword is always mapped to an empty string, so a stored password never reaches the
        // edit view. Value and AuthLogin go through the decrypting overloads.
        CreateMap<RpaParameterModelEdit, ViewModels.Data.RpaParameterViewModelEdit>()
            .ForMember(m => m.Value, m => m.MapFrom(p => MapValue(p, encryptionService)))
            .ForMember(m => m.AuthLogin, m => m.MapFrom(p => MapAuthLogin(p, encryptionService)))
            .ForMember(m => m.AuthPassword, m => m.MapFrom(p => string.Empty))
            .ForMember(m => m.AgentParameterList, m => m.MapFrom(p => MapAgentParameterValues(p, encryptionService)));

        CreateMap<RpaParameterModelEdit, ViewModels.Data.DataViewModelDelete>();

        CreateMap<ViewModels.Data.DataViewModel2, RpaParameterModel>();
        CreateMap<RpaParameterModel, RpaParameter>();
        CreateMap<RpaParameter, RpaParameterModel>();
        CreateMap<RpaParameterModel, ViewModels.Data.DataViewModel2>();
        CreateMap<RpaParameter, ViewModels.Data.DataViewModel2>();
        CreateMap<AgentRpaParameterModel, AgentParameter>();
        CreateMap<RpaParameter, ViewModels.Data.DataViewModelDelete>();

        // The view model's Id is the referenced WorkDefinitionId, not an identifier of the
        // DependentWork itself.
        CreateMap<DependentWork, DependentWorkDefinitionInputViewModel>()
            .ForMember(m => m.Id, m => m.MapFrom(p => p.WorkDefinitionId));
    }

    /// <summary>
    /// Carries the three derived outputs of one preparation, so a single switch on the type can
    /// fill all of them together.
    /// </summary>
    private sealed record ParameterValue
    {
        public string Value { get; set; }

        public string AuthLogin { get; set; }

        public string AuthPassword { get; set; }
    }

    private static string MapValue(ViewModels.Data.RpaParameterViewModel model)
    {
        return PrepareParameterValue(model.Value, model.AuthLogin, model.AuthPassword, model.Type).Value;
    }

    private static string MapAuthLogin(ViewModels.Data.RpaParameterViewModel model)
    {
        return PrepareParameterValue(model.Value, model.AuthLogin, model.AuthPassword, model.Type).AuthLogin;
    }

    private static string MapAuthPassword(ViewModels.Data.RpaParameterViewModel model)
    {
        return PrepareParameterValue(model.Value, model.AuthLogin, model.AuthPassword, model.Type).AuthPassword;
    }

    private static string MapValue(RpaParameterModelEdit model, IEncryptionService encryptionService)
    {
        return PrepareParameterValue(model.Value, model.Type, encryptionService).Value;
    }

    private static string MapAuthLogin(RpaParameterModelEdit model, IEncryptionService encryptionService)
    {
        return PrepareParameterValue(model.Value, model.Type, encryptionService).AuthLogin;
    }

    /// <summary>
    /// Every agent entry is prepared with the parent model's Type, so all entries follow that
    /// parameter's boolean or credential rules.
    /// </summary>
    private static List<AgentRpaParameterModel> MapAgentParameterValues(ViewModels.Data.RpaParameterViewModel model)
    {
        var parameterList = new List<AgentRpaParameterModel>();
        foreach (var parameter in model.AgentParameterList)
        {
            var preparedValue = PrepareParameterValue(parameter.Value, parameter.AuthLogin, parameter.AuthPassword, model.Type);
            parameterList.Add(new AgentRpaParameterModel
            {
                AgentId = parameter.AgentId,
                ParameterId = parameter.ParameterId,
                Value = preparedValue.Value,
                AuthLogin = preparedValue.AuthLogin,
                AuthPassword = preparedValue.AuthPassword,
            });
        }

        return parameterList;
    }

    /// <summary>
    /// AuthPassword is left unset here, which keeps passwords out of the per-agent view entries
    /// just as it does for the parent.
    /// </summary>
    private static List<ViewModels.Data.RpaParameterAgentViewModel> MapAgentParameterValues(RpaParameterModelEdit model, IEncryptionService encryptionService)
    {
        var viewModel = new List<ViewModels.Data.RpaParameterAgentViewModel>();
        foreach (var parameter in model.AgentParameterList)
        {
            var preparedValue = PrepareParameterValue(parameter.Value, model.Type, encryptionService);
            var item = new ViewModels.Data.RpaParameterAgentViewModel
            {
                AgentId = parameter.AgentId,
                ParameterId = parameter.ParameterId,
                Value = preparedValue.Value,
                AuthLogin = preparedValue.AuthLogin,
            };
            viewModel.Add(item);
        }

        return viewModel;
    }

    /// <summary>
    /// Outbound preparation. For Password both Value and AuthLogin stay null. For Credential only
    /// the decrypted login is exposed, and Value stays null. For any other type Value is the
    /// incoming value, or "" when that is null.
    /// </summary>
    private static ParameterValue PrepareParameterValue(string incomingValue, DataType parameterType, IEncryptionService encryptionService)
    {
        var result = new ParameterValue();

        switch (parameterType)
        {
            case DataType.Password:
                // Password values are not sent back
                break;

            case DataType.Credential:
                // The decryption is asynchronous, but AutoMapper resolvers are synchronous, so the
                // call blocks until it completes. The decrypted text must be JSON for
                // AuthCredentialModel.
                var credValueStr = encryptionService.DecryptValue(incomingValue).GetAwaiter().GetResult();
                var cred = JsonSerializer.Deserialize<AuthCredentialModel>(credValueStr);
                result.AuthLogin = cred!.Login;
                break;

            default:
                result.Value = incomingValue ?? string.Empty;
                break;
        }

        return result;
    }

    /// <summary>
    /// Inbound preparation. Login and password are always passed through unchanged, and only Value
    /// depends on the type. For example, a Boolean with a null value yields "false", a Boolean
    /// "true" stays "true", and a Credential ignores the incoming value entirely.
    /// </summary>
    private static ParameterValue PrepareParameterValue(string incomingValue, string authLogin, string authPassword, DataType parameterType)
    {
        // normalize -> "" instead of null
        var value = incomingValue ?? string.Empty;

        return new ParameterValue
        {
            Value = parameterType switch
            {
                DataType.Boolean => string.IsNullOrEmpty(value) ? "false" : value,
                DataType.Credential => SerializeCredValue(authLogin, authPassword),
                _ => value
            },
            AuthLogin = authLogin,
            AuthPassword = authPassword
        };
    }

    /// <summary>
    /// Builds the JSON that ends up stored as a credential's Value.
    /// </summary>
    private static string SerializeCredValue(string authLogin, string authPassword)
    {
        // Both parts must be non-empty. For example, login "svc" with an empty password gives ""
        // rather than JSON holding only a login.
        var val = string.IsNullOrEmpty(authLogin) || string.IsNullOrEmpty(authPassword) ? null : new AuthCredentialModel(authLogin, authPassword);
        return val is null ? string.Empty : JsonSerializer.Serialize(val);
    }
}
