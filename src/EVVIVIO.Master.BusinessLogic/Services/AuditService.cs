/*
 * Every audit overload ends in SaveAsync, which sets each line's ActionTime from
 * IDateTimeProvider, inserts the lines in one transaction and commits once. The Sections overload
 * passes the enum's name as the section and its action argument as Parameter. AuditRecord objects
 * pass through ToLine. Listing searches, filters and sorts the AuditLogLine rows themselves, and
 * only then projects them to list items.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Audit;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Master.Common;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Writes audit lines to the database, stamped with the current UTC time, and lists them, newest first
/// unless sorted otherwise.
/// </summary>
public class AuditService(IMasterDatabaseFactory databaseFactory, IDateTimeProvider dateTimeProvider) : IAuditService
{
    public Task AddAuditRecord(string userName, LoggableAction loggableAction, string section, string objectId = null,
        string comment = null, string objectName = null, string userIp = null, string errorMessage = null,
        string oldValue = null, string parameter = null, string AccessorType = null)
        => SaveAsync([new AuditLogLine
        {
            User = userName, Action = loggableAction, Section = section, ChangedObject = objectId, Comment = comment,
            ChangedObjectName = objectName, UserIpAddress = userIp, ErrorMessage = errorMessage, OldValue = oldValue,
            Parameter = parameter, AccessorType = AccessorType,
        }]);

    public Task AddAuditRecord(string userName, LoggableAction loggableAction, Sections section, string objectId = null,
        string comment = null, string objectName = null, string userIp = null, string action = null)
        => AddAuditRecord(userName, loggableAction, section.ToString(), objectId, comment, objectName, userIp, parameter: action);

    public Task AddAuditRecord(AuditRecord record) => AddAuditRecordsAsync([record]);

    public Task AddAuditRecordsAsync(IEnumerable<AuditRecord> records) => SaveAsync(records.Select(ToLine).ToList());

    /// <summary>
    /// This takes the same path as AddAuditRecord, with no extra handling.
    /// </summary>
    public Task AddAuditRecordAnywayAsync(AuditRecord record) => AddAuditRecord(record);

    public Task AddAuditRecordAsync(AuthAuditRecord record)
        => AddAuditRecord(record.UserName, record.Action, record.Section, comment: record.Comment, userIp: record.UserIP);

    public Task<ListItemsResult<AuditListItem>> ListAsync(AuditListFilter? filters, ListSortingModel[] sorters, int skip, int take)
        => databaseFactory.QueryAsync<AuditLogLine, ListItemsResult<AuditListItem>>(q => q
            .Search(filters?.SearchTerm, l => l.User, l => l.Section, l => l.ChangedObject, l => l.ChangedObjectName, l => l.Comment)
            .Filter(filters)
            .Sort(sorters, nameof(AuditLogLine.ActionTime), true)
            .Select(l => new AuditListItem
            {
                Id = l.Id, User = l.User, ActionTime = l.ActionTime, Action = l.Action.ToString(), Section = l.Section,
                ChangedObject = l.ChangedObject, ChangedObjectName = l.ChangedObjectName, UserIpAddress = l.UserIpAddress, Comment = l.Comment,
            })
            .ToPageAsync(skip, take));

    public async IAsyncEnumerable<AuditListItem> StreamAsync(AuditListFilter? filters, ListSortingModel[] sorters)
    {
        // As in the other list services, skip and take of 0 are passed, and items are yielded only
        // after the query completes.
        foreach (var item in (await ListAsync(filters, sorters, 0, 0)).Items)
        {
            yield return item;
        }
    }

    /// <summary>
    /// ActionTime is left unset here because SaveAsync stamps it.
    /// </summary>
    private static AuditLogLine ToLine(AuditRecord record) => new()
    {
        User = record.UserName, Action = record.Action, Section = record.Section, Comment = record.Comment,
        UserIpAddress = record.UserIP, ChangedObject = record.ObjectId, ChangedObjectName = record.ObjectName,
        AccessorType = record.AccessorType, FromStatus = record.FromStatus, ToStatus = record.ToStatus,
    };

    private Task SaveAsync(IReadOnlyCollection<AuditLogLine> lines) => databaseFactory.RunInTransactionAsync(async db =>
    {
        foreach (var line in lines)
        {
            // Any time already on the line is overwritten; Now is read once per line.
            line.ActionTime = dateTimeProvider.Now;
            db.Insert(line);
        }

        // A single commit stores all lines of the batch together.
        await db.CommitAsync();
    });
}
