namespace EVVIVIO.Master.Common.Filters;

/// <summary>
/// Type names a filter field can have (FilterTypeDescription.TypeName).
/// </summary>
public static class TypeFilterName
{
    public const string String = "String";
}
