/*
 * Grants or denies a permission requirement against a resource that may belong to an access group.
 * Each check builds a MasterUser from the context's user and the injected services, and an admin
 * user passes at once. For any other user, the requirement's permission string is parsed and
 * checked against the resource's access group when it has one. When it has none, the permission is
 * checked on its own.
 */
using System;
#nullable enable
using System.Threading.Tasks;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.FeatureManagement;
using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace Master.UserAuth
{
    internal class GroupAuthorizationHandler : AuthorizationHandler<PermissionRequirement, IRestrictedEntity>
    {
        private readonly IIdentityProvider _identityProvider;

        private readonly IUserReadService _userReadService;
        private readonly IMasterDatabaseFactory _databaseFactory;
        private readonly IMasterUserCacheService _masterUserCacheService;
        private readonly IClaimService _claimService;
        private readonly IFeatureManager _featureManager;

        public GroupAuthorizationHandler(IUserReadService userReadService, IMasterDatabaseFactory databaseFactory,
            IMasterUserCacheService masterUserCacheService, IIdentityProvider identityProvider, IClaimService claimService, IFeatureManager featureManager)
        {
            _userReadService = userReadService;
            _databaseFactory = databaseFactory;
            _masterUserCacheService = masterUserCacheService;
            _featureManager = featureManager;
            _identityProvider = identityProvider;
            _claimService = claimService;
        }
        
        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context,
            PermissionRequirement requirement, IRestrictedEntity resource)
        {
            // A new MasterUser is built on every call, so this handler keeps nothing about the
            // user between checks.
            var masterUser = new MasterUser(context.User, _userReadService, _databaseFactory, _masterUserCacheService, _identityProvider, _claimService, _featureManager);

            if (masterUser.IsAdmin)
            {
                context.Succeed(requirement);
                return;
            }

            // Enum.Parse is case-sensitive and throws when the string names no PermissionEnum
            // member, so requirement names must match the enum exactly.
            var permission = Enum.Parse<PermissionEnum>(requirement.Permission);
            // A null AccessGroupId falls back to the user's general permission rather than denying
            // access.
            var authorized = resource.AccessGroupId.HasValue ? 
                await masterUser.CheckAccessGroupAsync(resource.AccessGroupId, permission) : 
                await masterUser.HasPermissionAsync(permission);

            if (authorized)
            {
                context.Succeed(requirement);
            }
            else
            {
                // Fail marks the whole authorization as failed, so another handler that succeeds
                // for this requirement can't make it pass.
                context.Fail();
            }
        }
    }
}
