/*
 * Reads and writes the value held by a Data record, only after UsersService confirms the current
 * user belongs to one of the record's groups. SecureData and AuthCredential values are encrypted
 * on write and decrypted on read through CredentialManager, using the key and salt of the row
 * FirstOrDefault returns from CredentialInfos. On a missing record, a refused group check or a
 * wrong type, the methods return null or do nothing. They also set an HTTP status on the current
 * response, but only when the caller has a "target" claim whose value is not "hub".
 */
using Master.Data;
using Master.Models;
using Master.Models.Enums;
using System.Security.Claims;
using System.Security.Principal;

namespace Master.Services
{
    public class DataService
    {
        private RobotizationDbContextBase _db;
        private UsersService _usersService;
        private CredentialManager _credentialManager;
        private Microsoft.AspNetCore.Http.IHttpContextAccessor _httpContextAccessor;

        public DataService(DbContextInstance dbInstance, UsersService usersService, CredentialManager credentialManager, Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor)
        {
            _db = dbInstance.GetRobotizationDbContext();
            _usersService = usersService;
            _credentialManager = credentialManager;
            _httpContextAccessor = httpContextAccessor;
        }

        public async Task<string> GetValueFromData(Models.Data data)
        {
            // Only a present "target" claim with a value other than "hub" leads to a status code.
            // With no claim, or with "hub", a failure is reported to the caller by the null alone.
            var targetClaim = _httpContextAccessor.HttpContext.User.Claims.FirstOrDefault(f => f.Type == "target");

            if (data == null)
            {
                if (targetClaim != null && targetClaim.Value != "hub")
                    _httpContextAccessor.HttpContext.Response.StatusCode = StatusCodes.Status404NotFound;
                return null;
            }

            if (await _usersService.CheckCurrectUserGroupAuthorization(data.Groups))
            {
                // Only these two types are stored encrypted; every other type is returned exactly
                // as stored.
                if (data.Type == DataType.SecureData || data.Type == DataType.AuthCredential)
                {
                    // The key and salt come from the same CredentialInfos row that SetValueToData
                    // uses, so a value decrypts correctly only while that row still returns the
                    // same key and salt.
                    var credentialInfo = _db.CredentialInfos.FirstOrDefault()!;
                    return _credentialManager.DecryptCredential(data.Value, credentialInfo.SecretKey, credentialInfo.Salt);
                }
                else
                    return data.Value;
            }
            else
            if (targetClaim != null && targetClaim.Value != "hub")
                _httpContextAccessor.HttpContext.Response.StatusCode = StatusCodes.Status403Forbidden;
            // Reached after a refused group check, with or without a 403 depending on the target
            // claim.
            return null;
        }

        /// <summary>
        /// Unlike GetValueFromData, a plain-typed record is refused with 400 and null rather than
        /// having its value returned.
        /// </summary>
        public async Task<string> GetCredentialFromData(Models.Data data)
        {
            var targetClaim = _httpContextAccessor.HttpContext.User.Claims.FirstOrDefault(f => f.Type == "target");

            if (data == null)
            {
                if (targetClaim != null && targetClaim.Value != "hub")
                    _httpContextAccessor.HttpContext.Response.StatusCode = StatusCodes.Status404NotFound;
                return null;
            }

            if (await _usersService.CheckCurrectUserGroupAuthorization(data.Groups))
            {
                if (data.Type != DataType.SecureData && data.Type != DataType.AuthCredential)
                {
                    if (targetClaim != null && targetClaim.Value != "hub")
                        _httpContextAccessor.HttpContext.Response.StatusCode = StatusCodes.Status400BadRequest;
                    return null;
                }

                var credentialInfo = _db.CredentialInfos.FirstOrDefault()!;
                return _credentialManager.DecryptCredential(data.Value, credentialInfo.SecretKey, credentialInfo.Salt);
            }
            else
                if (targetClaim != null && targetClaim.Value != "hub")
                _httpContextAccessor.HttpContext.Response.StatusCode = StatusCodes.Status403Forbidden;
            return null;
        }

        /// <summary>
        /// type defaults to String, so a call that omits it turns an existing SecureData record
        /// into a String record. Example: a SecureData record and SetValueToData(data, "abc") gives
        /// Type String and Value "abc", stored unencrypted.
        /// </summary>
        public async Task SetValueToData(Models.Data data, string value, string? description = null, DataType type = DataType.String)
        {
            var targetClaim = _httpContextAccessor.HttpContext.User.Claims.FirstOrDefault(f => f.Type == "target");

            if (data == null)
            {
                if (targetClaim != null && targetClaim.Value != "hub")
                    _httpContextAccessor.HttpContext.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }

            if (await _usersService.CheckCurrectUserGroupAuthorization(data.Groups))
            {
                if (data.Type != type)
                {
                    data.Type = type;
                    data.Value = ""; // In this way, we are sure that the value will no more be integer or secure data or boolean for example !
                                     // Example : when we create a secure data, then create again but choose string type, then the value can be encrypted if we don't set it to empty string before assigning
                }
                // At this point data.Type always equals the requested type.
                switch (data.Type)
                {
                    case DataType.String:
                        // A null value is stored as an empty string.
                        data.Value = value ?? "";
                        break;
                    case DataType.Int:
                        // "42" passes; "4.2" or "x" throws before SaveChangesAsync. The in-memory
                        // entity may already have had its Type and Value changed above.
                        if (!int.TryParse(value, out _))
                        {
                            throw new FormatException("Value must be integer");
                        }
                        data.Value = value!;
                        break;
                    case DataType.Bool:
                        if (!bool.TryParse(value, out _))
                        {
                            throw new FormatException("Value must be boolean");
                        }
                        // bool.TryParse ignores case, so "TRUE" passes and is stored as "true".
                        data.Value = value!.ToLower();
                        break;
                    case DataType.SecureData:
                    case DataType.AuthCredential:
                        var credentialInfo = _db.CredentialInfos.FirstOrDefault()!;
                        data.Value = _credentialManager.EncryptCredential(value, credentialInfo.SecretKey, credentialInfo.Salt);
                        break;
                }
                // A null description leaves the existing one untouched.
                if (description != null)
                {
                    data.Description = description;
                }

                // Update marks the whole entity modified, so every column is written by the save
                // that follows.
                _db.Update(data);
                await _db.SaveChangesAsync();
            }
            else
            if (targetClaim != null && targetClaim.Value != "hub")
                _httpContextAccessor.HttpContext.Response.StatusCode = StatusCodes.Status403Forbidden;
        }
    }
}
