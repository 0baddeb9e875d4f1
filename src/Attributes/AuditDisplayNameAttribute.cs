using EVVIVIO.Master.Common.Enums;

namespace Master.Attributes;

/// <summary>
///     Specify a display name of a section.
///     If not specified, the class name will be the displayed name.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class AuditDisplayNameAttribute(Sections name) : Attribute
{
    /// <summary>
    /// Section value shown in audit entries instead of the class name.
    /// </summary>
    public Sections Name { get; } = name;
}
