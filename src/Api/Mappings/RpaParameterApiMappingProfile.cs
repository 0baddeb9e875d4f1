/*
 * Builds AutoMapper maps between the V2 RPA parameter API contracts and the business-logic
 * parameter models, in both directions. On the read side, Password and Credential values are
 * masked, both on the parameter and on each agent row. On the write side, the Type text is parsed
 * into DataType and used to normalise the value, with Credential values rebuilt from login and
 * password. The encryption service from the constructor is handed only to the secret-details
 * converter; the other maps use static helpers.
 */
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaParameters;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.Contracts.Requests.V2.RpaParameters;
using EVVIVIO.Master.Contracts.Responses.V2.RpaParameters;
using System.Text.Json;

namespace Master.Api.Mappings
{
    /// <summary>
    /// Represents RpaParameter API mapping profile.
    /// </summary>
    public sealed class RpaParameterApiMappingProfile : Profile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RpaParameterApiMappingProfile"/> class.
        /// </summary>
        /// <param name="encryptionService">The encryption service.</param>
        public RpaParameterApiMappingProfile(IEncryptionService encryptionService)
        {
            // List requests are turned into filters wholly by the custom type converter, so no
            // member-by-member rules apply to this pair.
            CreateMap<RpaParameterListRequest, RpaParameterListFilter>()
                .ConvertUsing(new RpaParameterFilterSetTypeConverter());

            CreateMap<RpaParameterListItem, RpaParameterListResponseItem>()
                .ForMember(m => m.Key, p => p.MapFrom(p => p.Key))
                .ForMember(m => m.Description, p => p.MapFrom(p => p.Description))
                .ForMember(m => m.Value, p => p.MapFrom(p => p.Value))
                .ForMember(m => m.Type, p => p.MapFrom(p => p.Type.ToString()))
                .ForMember(m => m.AccessGroupId, p => p.MapFrom(p => p.AccessGroup != null ? p.AccessGroup.Id : null));

            // Both the main value and each agent value are masked by the parent's Type, so an
            // agent row of a Password parameter also reads as "*****".
            CreateMap<RpaParameterModelEdit, RpaParameterDetailsResponse>()
                .ForMember(m => m.Value, p => p.MapFrom(p => MapValue(p)))
                .ForMember(m => m.Type, p => p.MapFrom(p => p.Type.ToString()))
                .ForMember(m => m.AgentParameterList, p => p.MapFrom(p => MapReadAgentParameterValues(p)));

            // Only this map gets the encryption service, so it is the path that can return secret
            // content unmasked.
            CreateMap<RpaParameterModelEdit, RpaParameterSecretDetailsResponse>()
                .ConvertUsing(new RpaParameterSecretDetailsResponseConverter(encryptionService));

            // Create and update requests share the same helpers, so a bad Type or a Credential
            // without login and password fails both in the same way.
            CreateMap<RpaParameterCreateRequest, RpaParameterModelCreate>()
                .ForMember(m => m.Value, p => p.MapFrom(p => MapValue(p)))
                .ForMember(m => m.AgentParameterList, p => p.MapFrom(p => MapUpdateAgentParameterValues(p)));
           
            CreateMap<RpaParameterUpdateRequest, RpaParameterModelEdit>()
                .ForMember(m => m.Value, p => p.MapFrom(p => MapValue(p)))
                .ForMember(m => m.AgentParameterList, p => p.MapFrom(p => MapUpdateAgentParameterValues(p)));
        }

        private static string MapValue(RpaParameterModelEdit model)
        {
            return PrepareReadParameterValue(model.Value, model.Type);
        }

        /// <summary>
        /// Enum.TryParse here is case-sensitive and also accepts numeric text, so "Credential"
        /// parses while "credential" throws; the exception carries "Type" as its message.
        /// </summary>
        private static string MapValue(RpaParameterApiModel model)
        {
            if (Enum.TryParse(model.Type, out DataType parameterType))
            {
                return PrepareUpdateParameterValue(model.Value, model.Login, model.Password, parameterType);
            }
            else
            {
                throw new ArgumentException(nameof(model.Type));
            }
        }

        /// <summary>
        /// Enumerating a null AgentParameterList throws, so the edit model must provide at least an
        /// empty list.
        /// </summary>
        private static List<AgentRpaParameterApiModel> MapReadAgentParameterValues(RpaParameterModelEdit model)
        {
            var outList = new List<AgentRpaParameterApiModel>();

            foreach (var agentRow in model.AgentParameterList)
            {
                outList.Add(new AgentRpaParameterApiModel
                {
                    AgentId = agentRow.AgentId,
                    ParameterId = agentRow.ParameterId,
                    Value = PrepareReadParameterValue(agentRow.Value, model.Type)
                });
            }

            return outList;
        }

        /// <summary>
        /// Each agent row is normalised with the parent's Type text, which is parsed again per row
        /// by the string overload below.
        /// </summary>
        private static List<AgentRpaParameterModel> MapUpdateAgentParameterValues(RpaParameterApiModel model)
        {
            var outList = new List<AgentRpaParameterModel>();

            foreach (var agentRow in model.AgentParameterList)
            {
                outList.Add(new AgentRpaParameterModel
                {
                    AgentId = agentRow.AgentId,
                    ParameterId = agentRow.ParameterId,
                    AuthLogin = agentRow.Login,
                    AuthPassword = agentRow.Password,
                    Value = PrepareUpdateParameterValue(
                        agentRow.Value,
                        agentRow.Login,
                        agentRow.Password,
                        model.Type)
                });
            }

            return outList;
        }

        private static string PrepareReadParameterValue(string incomingValue, DataType parameterType)
        {
            // Null becomes an empty string, so non-secret types never return null.
            var value = incomingValue ?? string.Empty;

            // Password and Credential values are always replaced by five asterisks, even when the stored
            // value is null, so the details response never carries a secret. Unmasked data goes
            // only through the secret details converter.
            return parameterType switch
            {
                DataType.Password => "*****",
                DataType.Credential => "*****",
                _ => value
            };
        }

        /// <summary>
        /// Bridges the string Type of the request models to the DataType overload, throwing the
        /// same way as MapValue when the text does not parse.
        /// </summary>
        private static string PrepareUpdateParameterValue(string incomingValue, string authLogin, string authPassword, string parameterType)
        {
            if (!Enum.TryParse<DataType>(parameterType, out var resultParameterType))
            {
                throw new ArgumentException(nameof(parameterType));
            }

            return PrepareUpdateParameterValue(incomingValue, authLogin, authPassword, resultParameterType);
        }

        private static string PrepareUpdateParameterValue(string incomingValue, string authLogin, string authPassword, DataType parameterType)
        {
            // As on the read side, null is first turned into an empty string, so a null
            // non-Credential value is stored as "".
            var value = incomingValue ?? string.Empty;

            // For Credential the incoming value is ignored and rebuilt from the login and password. For
            // Boolean, a null or empty value is stored as "false"; any other text is kept as it
            // is.
            return parameterType switch
            {
                DataType.Boolean => string.IsNullOrEmpty(value) ? "false" : value,
                DataType.Credential => SerializeCredValue(authLogin, authPassword),
                _ => value
            };
        }

        /// <summary>
        /// Example: login "a" and password "b" produce the JSON of an AuthCredentialModel built
        /// from ("a", "b"); an empty login throws before any serialisation.
        /// </summary>
        private static string SerializeCredValue(string authLogin, string authPassword)
        {
            // A Credential parameter must have both a login and a password. Otherwise the whole mapping
            // of the request fails with an ArgumentException.
            if (string.IsNullOrEmpty(authLogin) || string.IsNullOrEmpty(authPassword))
            {
                throw new ArgumentException("Login or password are not defined");
            }

            var valueCred = !string.IsNullOrEmpty(authLogin) && !string.IsNullOrEmpty(authPassword)
                ? new AuthCredentialModel(authLogin, authPassword)
                : null;

            if (valueCred is null)
            {
                return string.Empty;
            }

            // The stored Credential value is the JSON form of AuthCredentialModel built from the pair.
            return JsonSerializer.Serialize(valueCred);
        }
    }
}
