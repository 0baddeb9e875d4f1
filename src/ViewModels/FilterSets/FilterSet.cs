/*
 * Plain data classes for a saved, named filter set. A FilterSet holds two lists of child entries,
 * and each child record carries a FilterSetId value alongside its own Id; none of the classes
 * contains logic.
 */
using System.Diagnostics.CodeAnalysis;

namespace Master.ViewModels.FilterSets;

public class FilterSet
{
    public int    Id             { get; set; }
    public string User           { get; set; }
    public string ControllerName { get; set; }
    public string Name           { get; set; }

    public DateTime CreationTime { get; set; }

    /// <summary>
    /// Neither list has an initializer, so both are null on a new FilterSet until a caller assigns
    /// them.
    /// </summary>
    public List<FilterSetItem>     FilterSetItems     { get; set; }
    public List<FilterSetFastItem> FilterSetFastItems { get; set; }

    public int OrderNum { get; set; }
}

public class FilterSetItem
{
    public long         Id                {get; set;}
    public long         FilterSetId       {get; set;}
    public string       FullName          {get; set;}
    public string       DisplayName       {get; set;}
    public string       TypeName          {get; set;}
    /// <summary>
    /// Enum names, the condition operator and the value are all held as plain strings, so any
    /// parsing into typed values happens outside these classes.
    /// </summary>
    public string       EnumNames         {get; set;}
    public string       ConditionOperator {get; set;}
    public string       Value             {get; set;}
}

public class FilterSetFastItem
{
    public long   Id          { get; set; }
    public long   FilterSetId { get; set; }
    public string Name        { get; set; }
    public string Value       { get; set; }
}
