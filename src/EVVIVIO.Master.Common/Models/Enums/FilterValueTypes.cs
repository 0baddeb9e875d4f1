namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// How a filter value is read and compared.
/// </summary>
public enum FilterValueTypes
{
    Array,
    Boolean,
    BooleanOrNumericOrCombobox,
    Date,
    DateOrTime,
    DateOrTime2,
    DateTime,
    Entity,
    Enum,
    Guid,
    GuidList,
    Int,
    List,
    Long,
    MultiEnum,
    MultiEnumList,
    MultiList,
    MultipleSelect,
    Number,
    NumberType,
    Period,
    Selection,
    String,
    Text,
    TextArray,
    TextArrayWithAutoComplete,
}
