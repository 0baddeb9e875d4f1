using EVVIVIO.Master.Common.Enums;
using WarehouseStatic = EVVIVIO.Master.Common.Enums.WarehouseStatic;
using Master.Resources;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels;

/// <summary>
/// Create form for a storage connection. Path may be a drive path such as "C:\data", a rooted path
/// such as "/data" or "\data", or a relative one.
/// </summary>
public class WarehouseSettingViewModelCreate
{
    /// <summary>
    /// Warehouse setting identification.
    /// </summary>
    [HiddenInput]
    public int Id { get; set; }

    /// <summary>
    /// Name of the connection.
    /// </summary>
    [Display(Name = "Name")]
    [Required]
    public string Name { get; set; }

    /// <summary>
    /// Path (URI) of the connection.
    /// </summary>
    [Display(Name = "Path")]
    [RegularExpression(@"^([a-zA-Z]{1}:\\|\\|/|)(([^\\\p{C}<>:|?*\\/]+)([^\s][\\/]{1}[^\s]|)(?<![\s]+))*$",
        ErrorMessageResourceType = typeof(ValidationMessages), ErrorMessageResourceName = "InvalidPathAttribute")]
    [Required]
    public string Path { get; set; }

    /// <summary>
    /// Type of the warehouse setting.
    /// </summary>
    [Display(Name = "Connector")]
    public WarehouseStatic.WarehouseProviderType Type { get; set; }
}

public class WarehouseSettingViewModelDelete
{
    /// <summary>
    /// Warehouse setting identification.
    /// </summary>
    [HiddenInput]
    public int Id { get; set; }

    /// <summary>
    /// Name of the connection.
    /// </summary>
    [Display(Name = "Name")]
    [Required]
    public string Name { get; set; }

    /// <summary>
    /// Path (URI) of the connection.
    /// </summary>
    [Display(Name = "Path")]
    [Required]
    public string Path { get; set; }

    /// <summary>
    /// Type of the warehouse setting.
    /// </summary>
    [Display(Name = "Connector")]
    public WarehouseStatic.WarehouseProviderType Type { get; set; }
}

/// <summary>
/// Unlike Create, Name carries no Required rule here.
/// </summary>
public class WarehouseSettingViewModelEdit
{
    /// <summary>
    /// Warehouse setting identification.
    /// </summary>
    [HiddenInput]
    public int Id { get; set; }

    /// <summary>
    /// Name of the connection.
    /// </summary>
    [Display(Name = "Name")]
    public string Name { get; set; }

    /// <summary>
    /// Path (URI) of the connection.
    /// </summary>
    [Display(Name = "Path")]
    [RegularExpression(@"^([a-zA-Z]{1}:\\|\\|/|)(([^\\\p{C}<>:|?*\\/]+)([^\s][\\/]{1}[^\s]|)(?<![\s]+))*$",
        ErrorMessageResourceType = typeof(ValidationMessages), ErrorMessageResourceName = "InvalidPathAttribute")]
    [Required]
    public string Path { get; set; }

    /// <summary>
    /// Type of the warehouse setting.
    /// </summary>
    [Display(Name = "Connector")]
    public WarehouseStatic.WarehouseProviderType Type { get; set; }

    /// <summary>
    /// Extra named settings, empty by default.
    /// </summary>
    public Dictionary<string, string> Parameters { get; set; } = [];
}
