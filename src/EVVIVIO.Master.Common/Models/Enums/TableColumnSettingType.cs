namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Kinds of stored table column settings.
/// </summary>
public enum TableColumnSettingType
{
    DefaultFastFilter,
}
