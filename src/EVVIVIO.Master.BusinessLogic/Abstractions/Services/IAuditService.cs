/*
 * Writes audit entries in several shapes and reads them back as a page or a stream. A record can
 * be built from loose arguments, passed in as a prepared AuditRecord, written in a batch, or
 * written as an authentication record of its own type.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Audit;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Writes the audit log. The AddAuditRecord methods honour the audit settings; the "Anyway"
/// method writes even where auditing would skip the entry.
/// </summary>
public interface IAuditService
{
    /// <summary>
    /// The loose-argument form with a free-text section name. Every detail after the section is
    /// optional and defaults to null, so callers name only the fields that apply.
    /// </summary>
    Task AddAuditRecord(
        string userName,
        LoggableAction loggableAction,
        string section,
        string objectId = null,
        string comment = null,
        string objectName = null,
        string userIp = null,
        string errorMessage = null,
        string oldValue = null,
        string parameter = null,
        string AccessorType = null);

    /// <summary>
    /// The same idea, but the section is a Sections enum value, and a single action string takes
    /// the place of the error, old-value, parameter and accessor-type fields.
    /// </summary>
    Task AddAuditRecord(
        string userName,
        LoggableAction loggableAction,
        Sections section,
        string objectId = null,
        string comment = null,
        string objectName = null,
        string userIp = null,
        string action = null);

    Task AddAuditRecord(AuditRecord record);

    /// <summary>
    /// The batch form, for several prepared records in one call.
    /// </summary>
    Task AddAuditRecordsAsync(IEnumerable<AuditRecord> records);

    Task AddAuditRecordAnywayAsync(AuditRecord record);

    /// <summary>
    /// Authentication events use their own record type, AuthAuditRecord.
    /// </summary>
    Task AddAuditRecordAsync(AuthAuditRecord record);

    Task<ListItemsResult<AuditListItem>> ListAsync(AuditListFilter? filters, ListSortingModel[] sorters, int skip, int take);

    IAsyncEnumerable<AuditListItem> StreamAsync(AuditListFilter? filters, ListSortingModel[] sorters);
}
