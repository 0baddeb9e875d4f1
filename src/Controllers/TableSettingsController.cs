/*
 * Serves per-list table preferences over HTTP. List asks the settings service for the stored
 * settings of a list name and maps them into a view model; if nothing is stored, it returns a
 * model with only ListName set. Update builds a fresh TableSettings entity stamped with the
 * current user's id from the posted model and passes it to the service. ExtendedSettings is an
 * object in the view model but a JSON string on the entity, so List deserializes it and Update
 * serializes it with System.Text.Json. The remaining actions toggle auto-refresh and reset the
 * success period through the same service.
 */
using System.Text.Json;
using Master.Services.Presentation.Lists;
using Microsoft.AspNetCore.Mvc;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Controllers;

public class TableSettingsController : Controller
{
    private readonly ILogger<TableSettingsController> _logger;
    private readonly ITableSettingsService _tableSettingsService;
    private readonly IMasterUser _user;

    public TableSettingsController(
        ILogger<TableSettingsController> logger, ITableSettingsService tableSettingsService,
        IMasterUser user)
    {
        _logger = logger;
        _tableSettingsService = tableSettingsService;
        _user = user;
    }

    [HttpGet]
    public async Task<TableSettingsViewModel> List(string listName)
    {
        var model = new TableSettingsViewModel
        {
            ListName = listName
        };
        // The `is { } settings` pattern binds only a non-null result. When nothing is stored, the
        // mapping below is skipped and the other properties keep their defaults.
        if (await _tableSettingsService.ListTableSettingsAsync(listName) is { } settings)
        {
            // Select is deferred, so this projection runs only when ColumnSettings is enumerated,
            // for example when the response is serialized. The enum is sent as its name, which
            // Update turns back into the enum with Enum.Parse.
            model.ColumnSettings = settings.ColumnSettings.Select(p =>
                new TableColumnSettingViewModel
                {
                    SettingType = p.SettingType.ToString(),
                    ColumnName = p.ColumnName,
                    Order = p.OrderNum
                });
            model.Id = settings.Id;
            model.SuccessPeriod = settings.SuccessPeriod;
            model.AutoRefreshEnabled = settings.AutoRefreshEnabled;
            model.AutoRefreshInterval = settings.AutoRefreshInterval;
            // A null stored string gives a null ExtendedSettings rather than an empty object.
            model.ExtendedSettings = settings.ExtendedSettings != null
                ? JsonSerializer.Deserialize<TableExtendedSettings>(settings.ExtendedSettings)
                : null;
        }

        return model;
    }

    [HttpGet]
    public TableSpecification TableSpecification(string listName)
    {
        // The column specification comes from the static provider by list name, not from per-user
        // stored settings.
        return TableSettingsProvider.ColumnsSettings(listName);
    }

    [HttpPost]
    public async Task<ActionResult> Update(TableSettingsViewModel model)
    {
        try
        {
            var settings = new TableSettings
            {
                UserId = _user.Id,
                ControllerName = model.ListName,
                CreationTime = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc),
                ColumnSettings = new List<TableColumnSetting>(),
                SuccessPeriod = model.SuccessPeriod,
                AutoRefreshEnabled = model.AutoRefreshEnabled,
                AutoRefreshInterval = model.AutoRefreshInterval,
                ExtendedSettings = model.ExtendedSettings != null
                    ? JsonSerializer.Serialize(model.ExtendedSettings)
                    : null
            };

            // If the client posts no columns, the entity keeps the empty list created above, so
            // the service receives zero column settings rather than null.
            if (model.ColumnSettings != null)
            { 
                settings.ColumnSettings = model.ColumnSettings.Select(
                    p => new TableColumnSetting
                    {
                        ColumnName = p.ColumnName,
                        SettingType = Enum.Parse<TableColumnSettingType>(p.SettingType),
                        OrderNum = p.Order
                    }).ToList();
            }

            await _tableSettingsService.UpdateTableSettingsAsync(settings);
        }
        catch (Exception e)
        {
            // Any failure, whether in mapping or in saving, is logged and returned as BadRequest
            // carrying the exception message.
            _logger.LogError(e, "");

            return BadRequest(e.Message);
        }

        return Ok();
    }

    [HttpPost]
    public async Task<bool> UpdateTimerStatusAsync(string listName, bool autoRefreshEnabled)
    {
        await _tableSettingsService.UpdateTimerStatusAsync(listName, autoRefreshEnabled, _user);

        // Returns the requested value as passed in, not a value read back from storage.
        return autoRefreshEnabled;
    }

    [HttpGet]
    public async Task ResetSuccessPeriod()
    {
        await _tableSettingsService.ResetSuccessPeriodAsync();
    }
}
