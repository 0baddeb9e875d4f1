/*
 * Issues signed JWTs for username and password logins and reports the application version. A token
 * request with a missing credential is audited, logged and refused. Otherwise the attempt is
 * audited and logged, then each active authentication strategy is tried in turn. The first success
 * gets a token with the user's id, name, roles and stored claims, signed with HMAC-SHA256 and
 * valid for the configured number of minutes. The version endpoint needs no login but is
 * rate-limited.
 */
using Asp.Versioning;
using Master.Attributes;
using Master.Common;
using Master.Models.ApiModels.Token;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Logging;
using Microsoft.FeatureManagement;
using Microsoft.IdentityModel.Tokens;
using EVVIVIO.Master.BusinessLogic.Abstractions.Auth;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Audit;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Helpers;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Infrastructure.UserAuth;
using EVVIVIO.Master.UserAuthentication.Core;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Claim = System.Security.Claims.Claim;
using LoggableAction = EVVIVIO.Master.Common.Models.Enums.LoggableAction;

namespace Master.ApiControllers
{
	[Route("api/[action]")]
	[ApiVersion("1.0")]
	[ApiController]
	[AuditDisplayName(Sections.TokenApiController)]
	public class TokenApiController(
		IUserReadService userReadService,
		IClaimService claimService,
		ILogger<TokenApiController> logger,
		IAuthenticationManager authenticationManager,
		IAuthenticationMethodManager authenticationMethodManager,
		SymmetricSecurityKey securityKey,
		IMasterPreferencesService masterPreferencesService,
		IAuditService auditService,
		IMasterUser user,
		IFeatureManager featureManager,
		SecurityConfiguration securityConfiguration,
		IDateTimeProvider dateTimeProvider
		) : AbstractApiControllerBase(auditService, user, featureManager)
	{
		/// <summary>
		/// Built once from the injected key, so every token this controller instance writes is
		/// signed with the same HMAC-SHA256 credentials.
		/// </summary>
		private readonly SigningCredentials _signingCreds = new(securityKey, SecurityAlgorithms.HmacSha256);
		private readonly IUserReadService _userReadService = userReadService;
		private readonly IClaimService _claimService = claimService;
		private readonly ILogger<TokenApiController> _logger = logger;
		private readonly IAuthenticationManager _authenticationManager = authenticationManager;
		private readonly IAuthenticationMethodManager _authenticationMethodManager = authenticationMethodManager;
		private readonly IMasterPreferencesService _masterPreferencesService = masterPreferencesService;
		private readonly SecurityConfiguration _securityConfiguration = securityConfiguration;
		private readonly IDateTimeProvider _dateTimeProvider = dateTimeProvider;

		protected override Sections Section => Sections.TokenApiController;

		[HttpPost]
		public async Task<IActionResult> TokenByBodyData([FromBody] TokenRequest tokenRequest)
		{

			// Blank credentials are rejected before any strategy runs; the audit record names the
			// supplied user name as the user.
			if (string.IsNullOrEmpty(tokenRequest.UserName) || string.IsNullOrEmpty(tokenRequest.Password))
			{
				await AddAuditRecordAsync(new AuthAuditRecord(
						LoggableAction.Login,
						Sections.LoginComponent,
						tokenRequest.UserName,
						AuditMessages.InvalidLoginTemplate(tokenRequest.UserName),
						IpAddressHelper.Get(Request)));

				_logger.LogWarning("Invalid login attempt with username/email: '{Message}'", tokenRequest.UserName);

				return Unauthorized();
			}

			string tokenRequestedComment = AuditMessages.TokenRequestedTemplate(tokenRequest.UserName);
			// No user is set on this record because nobody is authenticated yet; if every strategy
			// then fails, this method adds no further audit record.
			await AddAuditRecordAsync(new AuthAuditRecord(
				LoggableAction.Login,
				Sections.LoginComponent,
				null,
				tokenRequestedComment,
				IpAddressHelper.Get(Request)));

			_logger.LogInformation(tokenRequestedComment);

			// The context carries the client IP and the raw User-Agent header along with the
			// credentials, for the strategies to use.
			var context = new AuthenticationContext(
				tokenRequest.UserName,
				tokenRequest.Password,
				false,
				IpAddressHelper.Get(Request),
				Request.Headers.UserAgent.ToString());

			// Strategies are tried in the order returned; the first that reports Authenticated issues
			// the token and the rest are skipped. If none succeeds, or the list is empty, the
			// request ends as Unauthorized.
			var strategies = await _authenticationMethodManager.GetActiveStrategiesAsync(true);
			foreach (var strategy in strategies)
			{
				var result = await _authenticationManager.TryAuthenticateAsync(strategy, context);
				if (result.State == AuthenticationState.Authenticated)
				{
					// Only the authenticated user's data feeds the token; the request's user name
					// is not reused.
					var key = await GetJwtSecurityToken(result.CurrentUser);
					string str = new JwtSecurityTokenHandler().WriteToken(key);
					return Ok(new TokenResponse
					{
						Token = str,
						Username = result.CurrentUser.UserName
					});
				}
			}

			return Unauthorized();
		}

		/// <summary>
		/// Returns Master version
		/// </summary>
		[AllowAnonymous]
		[EnableRateLimiting("fixed")]
		[HttpGet]
		public string Version()
		{
			return _masterPreferencesService.MasterVersion;
		}

		/// <summary>
		/// Loads roles and stored claims by user id and puts all roles into one comma-joined Role
		/// claim; roles ["Admin","User"] give a single claim "Admin,User". The stored claims follow
		/// the four fixed ones.
		/// </summary>
		private async Task<JwtSecurityToken> GetJwtSecurityToken(MasterAppUser user)
		{
			var roles = await _userReadService.GetRolesAsync(user.Id);
			var userClaims = await _claimService.GetClaimsAsync(user.Id);
			var claims = new[]
			{
				new Claim(ClaimTypes.NameIdentifier, user.Id),
				new Claim(ClaimTypes.Name, user.UserName!),
				new Claim(ClaimTypes.Role, string.Join(",", roles)),
				new Claim("target", "api")           
			}.Concat(userClaims);

			var now = _dateTimeProvider.Now;
			// Issuer and audience are null, so neither is written. The token is valid from now for
			// ExpirationTimeMinutes; with 60 it expires one hour after issue.
			return new JwtSecurityToken(null, null, claims, now, now.AddMinutes(_securityConfiguration.ExpirationTimeMinutes), _signingCreds);
		}
	}
}
