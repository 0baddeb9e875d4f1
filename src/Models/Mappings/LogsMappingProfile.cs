/*
 * Turns hub log batches and messages into business-logic log models, turning the textual level
 * into an enum.
 */
using System;
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Logs;
using EVVIVIO.Master.Common.Models;
using LogLevel = EVVIVIO.Master.Common.Models.LogLevel;

namespace Master.Models.Mappings;

public class LogsMappingProfile : Profile
{
    public LogsMappingProfile()
    {
        CreateMap<HubModels.Logs.LogsBatch, LogsBatchModel>()
            .ForMember(m => m.LogMessages, opt => opt.MapFrom(p => p.LogMessages));

        // Enum.Parse here is case-sensitive and throws on a level name the enum lacks.
        CreateMap<HubModels.Logs.LogMessage, LogMessageModel>()
            .ForMember(m => m.Level, opt => opt.MapFrom(p => (LogLevel)Enum.Parse(typeof(LogLevel), p.Level)));
    }
}
