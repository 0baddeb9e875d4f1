/*
 * Writes audit records: each call resolves the acting user's name to an id through UsersService,
 * stamps the current UTC time and saves one Audit row immediately.
 */
using Master.Data;
using Master.Extensions;
using Master.Models;
using Master.Models.Enums;
using System.Threading.Tasks;
using System;

namespace Master.Services
{
    public class AuditService
    {
		private readonly RobotizationDbContextBase _db;
        private readonly UsersService _usersService;
        public AuditService(DbContextInstance dbContextInstance, UsersService usersService)
		{
            _db = dbContextInstance.GetRobotizationDbContext();
            _usersService = usersService;
		}
        public async Task AddAuditRecord(Audit audit)
        {
            // A null audit is ignored. Its User is passed on as a name and resolved again, and its
            // ActionTime and UserIpAddress are not passed, so the time becomes now and the IP
            // address becomes empty.
            if(audit != null)
            {
                await AddAuditRecord(audit.User, audit.Action, audit.Section,
                    audit.ChangedObject, audit.Comment, audit.ChangedObjectName);
            }
        }

		public async Task AddAuditRecord(string userName, LoggableAction action, string actionSection,
			string changedObject, string comment, string changedObjectName, string UserIpAddress = "")
		{
			Audit audit = new Audit();
            // The stored User is the id returned by UsersService, not the name passed in.
            string user = await _usersService.GetUserIdByName(userName);
			audit.User = user;
			audit.ActionTime = DateTime.UtcNow;
			audit.Action = action;
			audit.Section = actionSection;
			audit.ChangedObject = changedObject;
			audit.Comment = comment;
			audit.ChangedObjectName = changedObjectName;
			audit.UserIpAddress = UserIpAddress;

            _db.Add(audit);
            await _db.SaveChangesAsync();
		}

	}
}
