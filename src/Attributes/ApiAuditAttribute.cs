/*
 * Marks an API class or method with audit settings: whether auditing is off, the logged action, a
 * section name, and string templates for the changed object, its name and the canceled, success
 * and error comments. Constructor arguments fill these properties, and a property stays null
 * whenever its argument is left at its default.
 */
using System;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Attributes;

/// <summary>
/// AllowMultiple = false allows at most one audit setting per class or method.
/// </summary>
[
    AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)
]
public sealed class ApiAuditAttribute :
    Attribute
{
    public bool Disabled { get; set; }
    /// <summary>
    /// Null means no action was given, because LoggableAction.None is never stored.
    /// </summary>
    public LoggableAction? Action { get; set; }
    public string? Section { get; set; }

    /// <summary>
    /// Each template property is set from a plain string, which relies on an implicit conversion
    /// from string to ApiAuditStringTemplate.
    /// </summary>
    public Attributes.ApiAudit.Templates.ApiAuditStringTemplate? ChangedObjectTemplate { get; set; }

    public Attributes.ApiAudit.Templates.ApiAuditStringTemplate? ChangedObjectNameTemplate { get; set; }

    public Attributes.ApiAudit.Templates.ApiAuditStringTemplate? CanceledCommentTemplate { get; set; }
    public Attributes.ApiAudit.Templates.ApiAuditStringTemplate? SuccessCommentTemplate { get; set; }
    public Attributes.ApiAudit.Templates.ApiAuditStringTemplate? ErrorCommentTemplate { get; set; }

    public ApiAuditAttribute()
    {
    }

    public ApiAuditAttribute(
        bool disabled = false,
        LoggableAction action = LoggableAction.None,
        string? section = null,
        string? changedObjectTemplate = null,
        string? changedObjectNameTemplate = null,
        string? canceledCommentTemplate = null,
        string? successCommentTemplate = null,
        string? errorCommentTemplate = null
    )
    {
        Disabled = disabled;
        // None is the parameter default, so it counts as "not set" and leaves Action null.
        if (action != LoggableAction.None)
        {
            Action = action;
        }

        Section = section;

        // A null template argument is skipped, so the property keeps its null value.
        if (changedObjectTemplate is not null)
        {
            ChangedObjectTemplate = changedObjectTemplate;
        }

        if (changedObjectNameTemplate is not null)
        {
            ChangedObjectNameTemplate = changedObjectNameTemplate;
        }

        if (canceledCommentTemplate is not null)
        {
            CanceledCommentTemplate = canceledCommentTemplate;
        }

        if (successCommentTemplate is not null)
        {
            SuccessCommentTemplate = successCommentTemplate;
        }

        if (errorCommentTemplate is not null)
        {
            ErrorCommentTemplate = errorCommentTemplate;
        }
    }

    /// <summary>
    /// Takes the section as an enum and passes its name on, for example a value Foo becomes "Foo",
    /// while Sections.None becomes a null section.
    /// </summary>
    public ApiAuditAttribute(
        Sections section,
        bool disabled = false,
        LoggableAction action = LoggableAction.None,
        string? changedObjectTemplate = null,
        string? changedObjectNameTemplate = null,
        string? canceledCommentTemplate = null,
        string? successCommentTemplate = null,
        string? errorCommentTemplate = null
    )
        : this(
            disabled,
            action,
            section is not Sections.None
                ? section.ToString()
                : null,
            changedObjectTemplate,
            changedObjectNameTemplate,
            canceledCommentTemplate,
            successCommentTemplate,
            errorCommentTemplate
        )
    {
    }
}
