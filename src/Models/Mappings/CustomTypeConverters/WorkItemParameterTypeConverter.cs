/*
 * AutoMapper converter that turns a work definition parameter into a work item parameter. It
 * chooses the concrete subtype by whether the source has an RPA parameter attached. The
 * destination passed in is ignored, and a new object is built on every call.
 */
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkParameters;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Models.Mappings.CustomTypeConverters;

public class WorkItemParameterTypeConverter: ITypeConverter<WorkDefinitionParameter, WorkItemParameter>
{
    public WorkItemParameter Convert(WorkDefinitionParameter source, WorkItemParameter? destination, ResolutionContext context)
    {
        // When an RPA parameter is attached, the value, the type and the data Id all come from it,
        // and the value source is marked static.
        if (source.RpaParameter != null)
        {
            WorkItemParameter workItemParameter = new WorkItemDataParameter
            {
                ParameterId = source.Id,
                ParameterName = source.Name,
                Value = source.RpaParameter.Value,
                ParameterType = source.RpaParameter.Type,
                ValueSourceType = ParameterValueSourceType.Static,
                DataId = source.RpaParameter.Id
            };
            return workItemParameter;
        }
        else
        {
            // Otherwise the value is the definition's own ParameterValue, typed as a string and
            // marked as user input.
            WorkItemParameter workItemParameter = new WorkItemUserInputParameter
            {
                ParameterId = source.Id,
                ParameterName = source.Name,
                Value = source.ParameterValue,
                ParameterType = DataType.String,
                ValueSourceType = ParameterValueSourceType.UserInput,
            };
            return workItemParameter;
        }
        
    }
}
