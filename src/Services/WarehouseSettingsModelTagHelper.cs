/*
 * Binds the WarehouseType attribute of WarehouseSetting elements in Razor markup to ProvidedType,
 * with no processing of its own.
 */
using EVVIVIO.Master.Common.Enums.WarehouseStatic;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Master.Services;

[HtmlTargetElement("WarehouseSetting")]
public sealed class WarehouseSettingsModelTagHelper : TagHelper
{
    [HtmlAttributeName("WarehouseType")]
    public WarehouseProviderType ProvidedType { get; set; }
}
