using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.ViewModels;

public record SettingsViewModel
{
    public bool IsDisabled { get; set; }
    /// <summary>
    /// One string value per SettingType key; a type missing from the dictionary has no entry to
    /// show.
    /// </summary>
    public Dictionary<SettingType, string> Settings { get; set; }
    public List<SelectListItem> WarehouseSettings { get; set; }
    public List<SelectListItem> AttachmentFilesWarehouseSettings { get; set; }
    public List<SelectListItem> SmtpMailAccountSettings { get; set; }
    /// <summary>
    /// Each nullable id is the chosen option from the matching list; null means nothing is
    /// selected.
    /// </summary>
    public long? ProjectsWarehouseSettingsId { get; set; }
    public long? ProjectTemplatesWarehouseSettingsId { get; set; }
    public long? DependenciesWarehouseSettingsId { get; set; }
    public long? AttachmentFilesWarehouseSettingsId { get; set; }
    public long? DefaultMailAccountSettingsId { get; set; }
    /// <summary>
    /// Kept as a string, not a flag.
    /// </summary>
    public string MigrationInProcess { get; set; }
}
