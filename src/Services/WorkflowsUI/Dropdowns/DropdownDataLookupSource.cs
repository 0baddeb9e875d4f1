/*
 * Every nested record passes a fixed cacheability flag to the base constructor. Record value
 * equality means two instances of the same subtype with equal parameters compare equal, so each
 * distinct parameter set is a separate key.
 */
using EVVIVIO.Master.Common.Enums;
 
namespace Master.Services.WorkflowsUI.Dropdowns;

/// <summary>
/// Identifies the data source that a dropdown component retrieves its options from. Each
/// subtype states whether its options may be cached and carries any parameter the lookup needs.
/// </summary>
public abstract record DropdownDataLookupSource(bool IsCacheable)
{
    public sealed record Undefined() : DropdownDataLookupSource (false);

    public sealed record Empty() : DropdownDataLookupSource (false);

    public sealed record WorkDefinitions() : DropdownDataLookupSource (true);

    public sealed record WorkQueues() : DropdownDataLookupSource (true);

    public sealed record Activities(string UniqueName = "") : DropdownDataLookupSource (false);

    /// <summary>
    /// Cacheable, with Permission part of equality, so options looked up under different
    /// permissions stay distinct.
    /// </summary>
    public sealed record AccessGroups(PermissionEnum Permission) : DropdownDataLookupSource (true);

    public sealed record RpaParameter() : DropdownDataLookupSource (true);

    public sealed record QueueItemPriority() : DropdownDataLookupSource (true);

    /// <summary>
    /// Not cacheable. The nullable StartActivityGuid allows a lookup without a start activity.
    /// </summary>
    public sealed record BlockResults(Guid? StartActivityGuid) : DropdownDataLookupSource (false);

    public sealed record HttpRequestMethod() : DropdownDataLookupSource (false);

    public sealed record HttpRequestContentType() : DropdownDataLookupSource (false);

    public sealed record DataQueues() : DropdownDataLookupSource (true);

    public sealed record QueueItemStatusProcessing() : DropdownDataLookupSource (false);

    public sealed record EmailFilter() : DropdownDataLookupSource (false);

    public sealed record ScheduleDefinitions() : DropdownDataLookupSource (true);

    /// <summary>
    /// Cacheable even though MailAccountId may be null, so null and each account id are separate
    /// values.
    /// </summary>
    public sealed record PostServerFolders(long? MailAccountId) : DropdownDataLookupSource (true);

    public sealed record Schedulers() : DropdownDataLookupSource (true);

    public sealed record WorkflowParameter() : DropdownDataLookupSource (false);

    public sealed record MailAccounts() : DropdownDataLookupSource (true);

    public sealed record SmtpMailAccounts() : DropdownDataLookupSource (true);

    /// <summary>
    /// MailAccoubntId defaults to null, so the parameterless form is valid and equals every other
    /// instance created without an id.
    /// </summary>
    public sealed record ImapMailAccounts(long? MailAccoubntId = default) : DropdownDataLookupSource (true);
}
