/*
 * Converts RPA parameter data for AutoMapper in two ways. A list request becomes a filter for the
 * "Data" list. An edit model becomes a secret details response, with Password values decrypted and
 * Credential values decrypted and split into login and password. The response converter runs one
 * helper over the parameter's own value and over every agent-specific value, always using the
 * parameter's own type.
 */
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaParameters;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.Contracts.Requests.V2.RpaParameters;
using EVVIVIO.Master.Contracts.Responses.V2.RpaParameters;

namespace Master.Api.Mappings;

public class RpaParameterFilterSetTypeConverter : ITypeConverter<RpaParameterListRequest, RpaParameterListFilter>
{
    public RpaParameterListFilter Convert(RpaParameterListRequest source, RpaParameterListFilter destination, ResolutionContext context)
    {
		// Fast filters are never filled here, so this list is passed on empty.
		var fastFilters = new List<FastFilterItem>();

		var customFilters = new List<CustomFilterItem>();

		// A null or empty type adds no filter. A type that does not name a DataType (matched
		// case-insensitively) still adds the filter, but with an empty value. For example,
		// "password" is kept as given while "abc" becomes an empty string.
		if (!string.IsNullOrEmpty(source.Type))
		{
            customFilters.Add(new CustomFilterItem
            {
                FieldId = "Type",
                ValueType = FilterValueTypes.Selection,
                FilterElement = FilterElements.Parameters_Filter_Type,
                Value = Enum.TryParse(typeof(DataType), source.Type, true, out _) ? source.Type : string.Empty,
            });
        }

		// The access group id is sent as its string form in a selection filter.
		if (source.AccessGroupId.HasValue)
		{
			customFilters.Add(new CustomFilterItem
			{
				FieldId = "AccessGroup",
				ValueType = FilterValueTypes.Selection,
				FilterElement = FilterElements.Parameters_Filter_AccessGroups,
				Value = source.AccessGroupId.Value.ToString()
			});
		}

		var filter = new RpaParameterListFilter
        {
            ListName = "Data",
            SearchTerm = source.SearchTerm,
            FastFilters = fastFilters,
            CustomFilters = customFilters
        };

		return filter;
    }
}

public class RpaParameterSecretDetailsResponseConverter : ITypeConverter<RpaParameterModelEdit, RpaParameterSecretDetailsResponse>
{
	private readonly IEncryptionService _encryptionService;

    public RpaParameterSecretDetailsResponseConverter(IEncryptionService encryptionService)
        => _encryptionService = encryptionService;

    public RpaParameterSecretDetailsResponse Convert(RpaParameterModelEdit source, RpaParameterSecretDetailsResponse destination, ResolutionContext context)
    {
		var parameterValue = PrepareParameterValue(source.Value, source.Type);

		// Agent values are keyed by AgentId, so two entries with the same agent id make
		// ToDictionary throw.
		var agentValues = source.AgentParameterList
			.ToDictionary(
				p => p.AgentId,
				p => PrepareParameterValue(p.Value, source.Type)
			);

		// Value, Login and Password all come from the same helper result. For a Credential the
		// helper fills only Login and Password, and for other types only Value.
		var result = new RpaParameterSecretDetailsResponse
        {
            Key = source.Key,
            Description = source.Description,
            Type = source.Type.ToString(),
            Value = parameterValue.Value,
            Login = parameterValue.AuthLogin,
            Password = parameterValue.AuthPassword,
            AccessGroupId = source.AccessGroupId,
            AgentParameterList = agentValues
				.Select(p => new AgentRpaParameterApiModel
				{
					AgentId = p.Key,
					ParameterId = source.Id,
					Value = p.Value.Value,
					Login = p.Value.AuthLogin,
					Password = p.Value.AuthPassword
				}).ToList(),
			Id = source.Id
        };

        return result;
	}

    /// <summary>
    /// Password and Credential values are passed on as not null even when the incoming value is null.
    /// </summary>
    private ParameterValue PrepareParameterValue(string? incomingValue, DataType parameterType)
    {
        var result = new ParameterValue();

        switch (parameterType)
        {
            case DataType.Password:
                // Decryption is awaited synchronously because the converter interface is
                // synchronous.
                result.Value = _encryptionService.DecryptValue(incomingValue!).GetAwaiter().GetResult();
                break;
            case DataType.Credential:
				var incomingValueDecrypted = _encryptionService.DecryptValue(incomingValue!).GetAwaiter().GetResult();
				// The decrypted text is read as JSON of an AuthCredentialModel, whose login and
				// password become the result's AuthLogin and AuthPassword.
				var credentialModel = System.Text.Json.JsonSerializer.Deserialize<AuthCredentialModel>(incomingValueDecrypted)!;
				result.AuthLogin = credentialModel.Login;
				result.AuthPassword = credentialModel.Password;
				break;
            default:
                // Types other than Password and Credential pass the stored text through unchanged,
                // with null turned into an empty string.
                result.Value = incomingValue ?? string.Empty;
                break;
        }

        return result;
    }
}
