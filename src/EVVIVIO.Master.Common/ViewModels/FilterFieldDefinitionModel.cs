using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// A custom filter field of a list: its label, the field it filters, how its value is entered and
/// read, and the filter element that supplies its choices. TypeName names the entity or enum the
/// field's values come from, where one is given.
/// </summary>
public class FilterFieldDefinitionModel
{
    public FilterFieldDefinitionModel(
        string title,
        string fieldId,
        Type type,
        FilterValueTypes filterType,
        FilterElements listFilter = default)
    {
        Title = title;
        FieldId = fieldId;
        TypeName = type?.Name;
        ValueType = filterType;
        FilterElement = listFilter;
    }

    public FilterFieldDefinitionModel(
        string title,
        string fieldId,
        FilterValueTypes filterType = default,
        FilterElements listFilter = default,
        FilterElements complexforeignKey = default)
    {
        Title = title;
        FieldId = fieldId;
        ValueType = filterType;
        FilterElement = listFilter;
        ComplexForeignKey = complexforeignKey;
    }

    public FilterFieldDefinitionModel(
        string title,
        string fieldId,
        FilterElements filterElement,
        FilterValueTypes filterValueType)
    {
        Title = title;
        FieldId = fieldId;
        ValueType = filterValueType;
        FilterElement = filterElement;
    }

    public string Title { get; }

    public string FieldId { get; }

    public string TypeName { get; }

    public FilterValueTypes ValueType { get; }

    public FilterElements FilterElement { get; }

    /// <summary>
    /// The lookup element whose id and title pairs the field's value refers to.
    /// </summary>
    public FilterElements ComplexForeignKey { get; }
}
