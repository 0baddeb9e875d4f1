/*
 * Registers an AutoMapper map from workflow definition parameters to work item parameters, and
 * hands the whole conversion to WorkItemParameterTypeConverter instead of matching members by
 * name.
 */
using AutoMapper;

using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkParameters;

using Master.Models.Mappings.CustomTypeConverters;

namespace Master.Models.Mappings
{
    public class WorkParametersMappingProfile : Profile
    {
        public WorkParametersMappingProfile()
        {
            CreateMap<WorkDefinitionParameter, WorkItemParameter>().ConvertUsing<WorkItemParameterTypeConverter>();
        }
    }
}
