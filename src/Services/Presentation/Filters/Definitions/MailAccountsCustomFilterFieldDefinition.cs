/*
 * Declares the one custom filter field for the mail-accounts list. It is an access-group field
 * with the List value type, tied to FilterElements.AccessGroups and labelled through the shared
 * resource localizer.
 */
using Microsoft.Extensions.Localization;

using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using Master.Shared;
using MailAccount = EVVIVIO.Master.Common.Models.Entities.MailAccountSettings;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class MailAccountsCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<SharedResource> _localizer;

    public MailAccountsCustomFilterFieldDefinition(IStringLocalizer<SharedResource> localizer)
    {
        _localizer = localizer;
    }

    /// <summary>
    /// The literal "mailAccounts" is not derived from any type name, so renaming types leaves it
    /// unchanged.
    /// </summary>
    public string ListName => "mailAccounts";

    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        // nameof on the aliased MailAccountSettings keeps the field name in step with that
        // property.
        return
        [
            new FilterFieldDefinitionModel(_localizer["AccessGroup"], nameof(MailAccount.AccessGroup),
                filterType: FilterValueTypes.List, complexforeignKey: FilterElements.AccessGroups)
        ];
    }
}
