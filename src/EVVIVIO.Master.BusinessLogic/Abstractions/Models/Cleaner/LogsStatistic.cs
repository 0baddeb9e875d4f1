namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Cleaner;

/// <param name="LogsCount">number of logs selected</param>
/// <param name="LastLogTime">time of the newest log selected; null when none is</param>
public record LogsStatistic(long LogsCount, DateTime? LastLogTime);
