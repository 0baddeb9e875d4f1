/*
 * Configures AutoMapper maps for workflows. Schema entities and custom query rows become list
 * items, and workflow details and base info become edit and delete models. The create, edit and
 * delete models convert to and from their schema counterparts. Status values pass through
 * MapStatus, and two MapPortAlignment overloads translate port alignments between the activity
 * enum and the diagram library enum. Members that are not configured explicitly are matched by
 * name.
 */
using AutoMapper;
using Blazor.Diagrams.Core.Models.Base;
using Blazor.Diagrams.Core.Models;

using EVVIVIO.Master.Workflows.Contracts.Models.Presentation;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Schemas;
using EVVIVIO.Master.Workflows.Contracts.Models.CustomQueries;

using EVVIVIO.Master.Workflows.Core.Data.Models;

using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;
using WorkflowListItem = EVVIVIO.Master.Common.ViewModels.Lists.WorkflowListItem;


namespace Master.Models.Mappings
{
    public class WorkflowMappingProfile : Profile
    {
        public WorkflowMappingProfile()
        {
            // List items show the access group's name, or null when the schema has no group. The
            // last status time is the end time when it is set, else the start time, so a run that
            // has started but not ended shows its start time. The status is translated by
            // MapStatus.
            CreateMap<WorkflowSchema, WorkflowListItem>()
                .ForMember(m => m.AccessGroupName, o => o.MapFrom(p => p.AccessGroup == null ? null : p.AccessGroup.Name))
                .ForMember(m => m.CreatedOn, o => o.MapFrom(p => p.CreatedOn))
                .ForMember(m => m.LastStatusTime, o => o.MapFrom(p => p.LastEndTime == null ? p.LastStartTime : p.LastEndTime))
                .ForMember(m => m.LastStatus, o => o.MapFrom(p => MapStatus(p.LastStatus)))
            ;

            // History rows get their status translated by MapStatus, and their schema-named fields
            // become workflow names. ServiceField is ignored, so AutoMapper leaves it at its
            // default and its configuration check does not demand a source for it.
            CreateMap<WorkflowHistoryCustomQueryResultItem, WorkflowHistoryListItem>()
                .ForMember(m => m.Status, o => o.MapFrom(p => MapStatus(p.Status)))
                .ForMember(m => m.StartType, o => o.MapFrom(p => p.StartType))
                .ForMember(m => m.IsWorkflowDeleted, o => o.MapFrom(p => p.IsWorkflowSchemaDeleted))
                .ForMember(m => m.WorkflowName, o => o.MapFrom(p => p.WorkflowSchemaName))
                .ForMember(m => m.ServiceField, o => o.Ignore())
            ;


            // Log rows carry the start type as its enum name text via ToString. IsWorkflowDeleted
            // is ignored, so it stays at its default instead of being filled from the row.
            CreateMap<WorkflowLogCustomQueryResultItem, WorkflowLogListItem>()
                .ForMember(m => m.WorkflowName, o => o.MapFrom(p => p.WorkflowSchemaName))
                .ForMember(m => m.User, o => o.MapFrom(p => p.UserName))
                .ForMember(m => m.StartType, o => o.MapFrom(p => p.StartType.ToString()))
                .ForMember(m => m.IsWorkflowDeleted, o => o.Ignore())
            ;


            // The activity sequence is mapped explicitly, and every other edit-model member comes
            // from the same-named details member.
            CreateMap<WorkflowDetails, WorkflowModelEdit>()
                 .ForMember(m => m.ActivitySequence, o => o.MapFrom(p => p.ActivitySequence))
            ;

            CreateMap<WorkflowBaseInfo, WorkflowModelDelete>();


            // The create and update maps are declared in both directions, so the models can be
            // converted to the schema contracts and back.
            CreateMap<WorkflowModelNew, WorkflowSchemaModelCreate>();
            CreateMap<WorkflowSchemaModelCreate, WorkflowModelNew>();

            CreateMap<WorkflowModelEdit, WorkflowSchemaModelUpdate>();
            CreateMap<WorkflowSchemaModelUpdate, WorkflowModelEdit>();


            // The delete view item can be filled from either the edit model or the delete model.
            CreateMap<WorkflowModelEdit, WorkflowSchemaDeleteViewItem>();
            CreateMap<WorkflowModelDelete, WorkflowSchemaDeleteViewItem>();
        }


        /// <summary>
        /// Translates an activity port alignment to the diagram library's alignment by comparing it
        /// with each of the eight named values in turn. Null or any other value falls back to Top,
        /// so BottomLeft gives BottomLeft but null gives Top.
        /// </summary>
        private static Blazor.Diagrams.Core.Models.PortAlignment MapPortAlignment(ActivityPortAlignment? portAllign)
        {
            var pAlign =
                portAllign == ActivityPortAlignment.Bottom
                    ? Blazor.Diagrams.Core.Models.PortAlignment.Bottom
                    : portAllign == ActivityPortAlignment.BottomLeft
                        ? Blazor.Diagrams.Core.Models.PortAlignment.BottomLeft

                        : portAllign == ActivityPortAlignment.BottomRight
                        ? Blazor.Diagrams.Core.Models.PortAlignment.BottomRight

                            : portAllign == ActivityPortAlignment.Left
                                ? Blazor.Diagrams.Core.Models.PortAlignment.Left

                                : portAllign == ActivityPortAlignment.Right
                                    ? Blazor.Diagrams.Core.Models.PortAlignment.Right

                                    : portAllign == ActivityPortAlignment.Top
                                        ? Blazor.Diagrams.Core.Models.PortAlignment.Top

                                        : portAllign == ActivityPortAlignment.TopLeft
                                            ? Blazor.Diagrams.Core.Models.PortAlignment.TopLeft

                                            : portAllign == ActivityPortAlignment.TopRight
                                                ? Blazor.Diagrams.Core.Models.PortAlignment.TopRight
                                                : Blazor.Diagrams.Core.Models.PortAlignment.Top
                ;
            return pAlign;
        }

        /// <summary>
        /// Works the other way: a diagram alignment maps to the activity alignment of the same
        /// name, and null or any unlisted value falls back to Top.
        /// </summary>
        private static ActivityPortAlignment MapPortAlignment(PortAlignment? portAllign)
        {
            var pAlign =
                portAllign == Blazor.Diagrams.Core.Models.PortAlignment.Bottom
                    ? ActivityPortAlignment.Bottom
                    : portAllign == Blazor.Diagrams.Core.Models.PortAlignment.BottomLeft
                        ? ActivityPortAlignment.BottomLeft

                        : portAllign == Blazor.Diagrams.Core.Models.PortAlignment.BottomRight
                        ? ActivityPortAlignment.BottomRight

                            : portAllign == Blazor.Diagrams.Core.Models.PortAlignment.Left
                                ? ActivityPortAlignment.Left

                                : portAllign == Blazor.Diagrams.Core.Models.PortAlignment.Right
                                    ? ActivityPortAlignment.Right

                                    : portAllign == Blazor.Diagrams.Core.Models.PortAlignment.Top
                                        ? ActivityPortAlignment.Top

                                        : portAllign == Blazor.Diagrams.Core.Models.PortAlignment.TopLeft
                                            ? ActivityPortAlignment.TopLeft

                                            : portAllign == Blazor.Diagrams.Core.Models.PortAlignment.TopRight
                                                ? ActivityPortAlignment.TopRight
                                                : ActivityPortAlignment.Top
                ;
            return pAlign;
        }


        /// <summary>
        /// Translates a workflow status to a process status: Draft gives Created, Failure gives
        /// Faulted, Executing gives Running and Success gives Completed. Paused and Fatal keep
        /// their names, and null or any other value falls back to Created.
        /// </summary>
        private static ProcessStatus MapStatus(WorkflowStatuses? wStatus)
        {
            var pStatus =
                wStatus == WorkflowStatuses.Draft
                    ? ProcessStatus.Created

                    : wStatus == WorkflowStatuses.Paused
                        ? ProcessStatus.Paused

                        : wStatus == WorkflowStatuses.Failure
                            ? ProcessStatus.Faulted

                            : wStatus == WorkflowStatuses.Executing
                                ? ProcessStatus.Running

                                : wStatus == WorkflowStatuses.Success
                                    ? ProcessStatus.Completed

                                    : wStatus == WorkflowStatuses.Fatal
                                        ? ProcessStatus.Fatal

                                        : ProcessStatus.Created
                ;
            return pStatus;
        }
    }
}
