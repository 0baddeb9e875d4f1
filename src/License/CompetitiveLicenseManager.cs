/*
 * Manages competitive robot licenses stored in the database context that the constructor takes
 * from the injected instance. Licenses are parsed with the competitive robot public key and the
 * UID of the first Master license configuration row. Valid licenses are those that are unexpired,
 * marked Valid and whose stored hash matches their file. The view-model builder marks licenses
 * locked by open utilizations and resolves the user or task holding them, and the studio lookup
 * reuses it. CheckRobotLicensesValidity re-parses unexpired licenses and writes status and type
 * back.
 */
using Microsoft.AspNetCore.Localization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using QLicenseCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Master.Data;
using Master.Models;
using Master.Services;
using Master.ViewModels;
using Task = System.Threading.Tasks.Task;

namespace Master.License;

public class CompetitiveLicenseManager
{
    /// <summary>
    /// Key for every parse in ValidateRobotLicense, so it can only read licenses signed for the
    /// competitive robot certificate.
    /// </summary>
    private byte[] publicKey;
    private RobotizationDbContextBase _db;
    private UsersService _usersService;

    public CompetitiveLicenseManager(DbContextInstance dbContextInstance, UsersService usersService)
    {
        _db = dbContextInstance.GetRobotizationDbContext();
        publicKey = LicenseCertificates.CompetitiveRobot;
        _usersService = usersService;
    }

    public async Task<IEnumerable<RobotLicense>> GetValidRobotLicensesAsync()
    {
        // Date and status are filtered by the query. The hash check runs afterwards on the loaded
        // list.
        var robotLicenses = (await _db.RobotLicenses.Where(w =>
            w.ExpirationDateEnd >= DateTime.Today && w.LicenseStatus == LicenseStatus.Valid).ToListAsync());
        // A license whose file has been edited after its hash was stored drops out here even if
        // its status is Valid.
        robotLicenses = robotLicenses.Where(x => CheckRobotLicenseHash(x)).ToList();
        return robotLicenses;
    }

    /// <summary>
    /// Разбирает лицензию робота из строки BASE64, если она задана и найдена конфигурация лицензии Мастера
    /// </summary>
    /// <returns>LicenseInfo или значение по умолчанию</returns>
    public virtual LicenseInfo ValidateRobotLicense(string license)
    {
        // Without a license string or a configuration row no parsing happens and
        // default(LicenseInfo) is returned.
        var robotLicLoc = _db.MasterLicenseConfig.FirstOrDefault();
        if (!string.IsNullOrEmpty(license) && robotLicLoc != null)
            return LicenseHandler.ParseLicenseFromBASE64String(
                typeof(CompetetiveRobotLicense), license, publicKey, robotLicLoc.LicenseUID);
        return default(LicenseInfo);
    }

    private bool CheckRobotLicenseHash(RobotLicense robotLicense)
    {
        // Decodes the base64 file, takes its MD5 and re-encodes it as base64 so it can be compared
        // with the stored text. A file that is not valid base64 makes Convert throw instead of
        // returning false.
        string hash = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(
            Convert.FromBase64String(robotLicense.LicenseFile)));
        // Ordinal, case-sensitive comparison of the two base64 strings.
        return string.Equals(hash, robotLicense.licenseHash);
    }

    public async Task<IQueryable<CompetitiveLicenseViewModel>> GetRobotLicensesViewModel(bool onlyValid)
    {
        // Loaded once so GetGroupNames can map each license's group ids to names without further
        // queries.
        Dictionary<int, string> groupIdAndNames = await _db.Groups.ToDictionaryAsync(k => k.Id, v => v.Name);
        // Only utilizations without an end time are kept, and they count as active.
        var robotLicenses = await _db.RobotLicenses.Select(s =>
                new
                {
                    LicenseEntity = s,
                    ActiveUtilizations = s.LicenseUtilizations.Where(w => w.UtilizeEndTime == null)
                }).ToArrayAsync();
        
        var licUsers = await _usersService.GetUserNamesByIdsDictionary();
        
        var licenseViewModels = new List<CompetitiveLicenseViewModel>();

        foreach (var rec in robotLicenses)
        {
            // For example, a license with one ended and one open utilization is locked. One with
            // only ended utilizations is not.
            var locked = rec.ActiveUtilizations.Any();
            var item = new CompetitiveLicenseViewModel()
            {
                LicenseEntity = rec.LicenseEntity,
                LicenseStatus = rec.LicenseEntity.LicenseStatus == LicenseStatus.Valid
                    ? LicenseViewStatus.Valid
                    : LicenseViewStatus.NotValid,
                LicenseType = rec.LicenseEntity.LicenseType,
                IsLicenseLocked = locked,
                GroupNames = rec.LicenseEntity.GetGroupNames(groupIdAndNames)
            };

            if (locked)
            {
                // Only the first open utilization is shown, and a user id takes precedence over a
                // task id.
                var utilization = rec.ActiveUtilizations.First();
                if (!string.IsNullOrEmpty(utilization.UserID))
                {
                    item.UtilizationUserId = utilization.UserID;
                    item.UtilizationUserName = licUsers[utilization.UserID];
                }
                else if (utilization.TaskID != null)
                {
                    item.UtilizationTaskId = utilization.TaskID;
                    // One lookup per locked task license.
                    var task = await _db.Tasks.FindAsync(utilization.TaskID.Value);
                    item.UtilizationTaskName = task.Name;
                }
            }

            licenseViewModels.Add(item);
        }

        // Filtering on the view status happens after every model, including locked-by lookups, has
        // been built.
        if (onlyValid)
            licenseViewModels = licenseViewModels.Where(w => w.LicenseStatus == LicenseViewStatus.Valid).ToList();
        // The queryable wraps the in-memory list, so further operators run as LINQ to Objects.
        return licenseViewModels.AsQueryable();
    }

    /// <summary>
    /// Получение лицензии StudioX и соответствующего ей имени группы
    /// </summary>
    public async Task<KeyValuePair<string,string>> GetLicenseForStudioAsync()
    {
        // получить список лицензий
        var rls = await GetRobotLicensesViewModel(false);

        // фильтровать по типу лицензии StudioX
        QLicenseCore.LicenseTypes[] studioLicenceTypes =
            { LicenseTypes.StudioXRuntimeLicense, LicenseTypes.StudioXWithRuntimeLicense, LicenseTypes.StudioDefault };
        // Keeps the three StudioX-related license types, whatever their validity.
        var filteredLicViewModels = rls.Where(f => studioLicenceTypes.Contains(f.LicenseType)).ToList();

        var currentUserGroups = await _db.Users.GetUserGroupsIdsByUserIdAsync(GenericIdentityHelper.CurrentUserId);
        // Drops licenses whose groups do not make them available to the current user.
        filteredLicViewModels = filteredLicViewModels.Where(f => f.LicenseEntity.IsRecordAvailable(currentUserGroups)).ToList();

        // Both key and value are null when nothing matches.
        if (filteredLicViewModels.Count == 0)
            return new KeyValuePair<string, string>(null,null);

        // взять первую лицензию (их не должно быть несколько)
        var studioLicense = filteredLicViewModels[0];

        // The key is the group names text and the value is the base64 license file.
        var groupName = studioLicense.GroupNames;
        return new KeyValuePair<string, string>(groupName, studioLicense.LicenseEntity.LicenseFile);
    }


    public async Task CheckRobotLicensesValidity()
    {
        // Every unexpired license is checked whatever its stored status, so a license can return
        // to Valid or leave it.
        var licenses =
            await _db.RobotLicenses.Where(w => w.ExpirationDateEnd >= DateTime.Today).ToArrayAsync();
        foreach (RobotLicense license in licenses)
        {
            LicenseInfo licenseInfo = ValidateRobotLicense(license.LicenseFile);
            license.LicenseStatus = licenseInfo.Status;
            // The type is only overwritten when parsing produced an entity.
            if (licenseInfo.Entity != null)
            {
                license.LicenseType = licenseInfo.Entity.LicenseType;
            }

            // The change is only tracked here. Everything is written by the single save below.
            this._db.Update(license);
        }

        try
        {
            // Exceptions from saving are caught and not rethrown.
            await _db.SaveChangesAsync();
        }
        catch
        {
        }
    }
}
