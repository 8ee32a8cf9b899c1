/*
 * Serves the admin setup API: reading the stored deployment settings, downloading them as a client
 * settings file, and checking whether a client user can sign in. Every action first asserts that
 * the caller's token allows the Account operation, and each one reads the same settings through
 * GetSnapshot(null, false).GetDeploymentContent(). CheckUser branches on the effective
 * authentication type. CyveTor users are looked up in the user database, while other types are
 * treated as Windows accounts, whose credentials CheckWindowsUser validates against this machine
 * or a domain.
 */
using System;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Oblatix.CyveTor.Server.Authentication;
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Http;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Users;

#pragma warning disable CA1416

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup
{
    [Route("ui-api/setup")]
    public class SetupController : Controller
    {
        private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly IEffectiveAuthenticationTypeReader _effectiveAuthenticationTypeReader;
        private readonly IUserDatabase _userDatabase;
        private readonly ILogger<SetupController> _logger;

        public SetupController(
            IAuthorizationTokenAccessor authorizationTokenAccessor,
            GlobalAppSettings globalAppSettings,
            IEffectiveAuthenticationTypeReader effectiveAuthenticationTypeReader,
            IUserDatabase userDatabase,
            ILogger<SetupController> logger)
        {
            _authorizationTokenAccessor = authorizationTokenAccessor;
            _globalAppSettings = globalAppSettings;
            _effectiveAuthenticationTypeReader = effectiveAuthenticationTypeReader;
            _userDatabase = userDatabase;
            _logger = logger;
        }

        // GET /ui-api/setup
        [Authorize]
        [HttpGet("")]
        public DeploymentFileDto Get()
        {
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.Account);
            
            // The guard runs on the deployment content before it is returned, so if the guard
            // throws, the caller gets no settings.
            var result = _globalAppSettings.GetSnapshot(null, false).GetDeploymentContent();
            LicenseSettingsGuard.ThrowIfServiceNotManaged(result, true);
            return result;
        }

        // POST /ui-api/setup
        [Authorize]
        [HttpPost("")]
        public object Post(CancellationToken cancellationToken)
        {
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.Account);
            Response.ContentType = MediaTypes.ApplicationJson;
            // The attachment header makes the browser save the JSON as
            // CyveTorTrackerSettings.json instead of displaying it.
            Response.Headers.Append("Content-Disposition", "attachment; filename=CyveTorTrackerSettings.json");
            // Missing deployment content or a missing server section is replaced with an empty
            // object, so the following lines always have a server to fill in.
            var deployment = _globalAppSettings.GetSnapshot(null, false).GetDeploymentContent() ?? new();
            var serverSettings = deployment.Server ??= new();
            // An unset URL falls back to the scheme and host, including any port, of this request,
            // so the file points the client at the server it came from.
            serverSettings.Url ??= $"{Request.Scheme}://{Request.Host}";
            deployment._override = "forbid";
            // The output is indented with camelCase names, and null properties are omitted, so
            // unset settings do not appear in the file.
            return Json(deployment, new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });
        }

        // POST /ui-api/setup/checkUser
        /// <summary>
        ///     Checks whether a user was created.
        /// </summary>
        [Authorize]
        [HttpPost("checkUser")]
        public async Task<object> CheckUser([FromBody] CheckUserPostModel model, CancellationToken cancellationToken)
        {
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.Account);

            var authenticationType = _effectiveAuthenticationTypeReader.Value;
            // Multi-method authentication has no check here, and the action answers 404.
            if (authenticationType == "MultiMethod")
            {
                return new StatusCodeResult(404);
            }

            // A null model or an empty username gives Invalid. Past that check the username is
            // non-empty, so model is non-null.
            var username = model?.ClientUsername;
            try
            {
                if (string.IsNullOrEmpty(username))
                {
                    return ClientValidStatus.Invalid;
                }

                if (authenticationType == "CyveTor")
                {
                    var items = await _userDatabase
                        .GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("CyveTor", username.ToLower()), cancellationToken);

                    if (items.Length == 0)
                    {
                        return ClientValidStatus.Invalid;
                    }

                    // No match gives Invalid. Matches that all carry a LockSecret give
                    // NeedNewPassword, and exactly one unlocked match gives Ok. Two unlocked
                    // matches make SingleOrDefault throw, and the catch below turns that into
                    // Invalid.
                    var item = items
                        .Where(a => a.LockSecret == null) //do not returns locked users
                        .SingleOrDefault();

                    return item == null ? ClientValidStatus.NeedNewPassword : ClientValidStatus.Ok;
                }

                var parts = username.Split('\\');
                if (parts.Length != 2)
                {
                    return ClientValidStatus.Invalid;
                }

                var password = model.ClientPassword;
                // Unless the request asks to update the password, the stored deployment password
                // is tested instead, after the same guard as Get but with false. With no stored
                // server section the password is null.
                if (!model.UpdateClientPassword)
                {
                    var deploymentFile = _globalAppSettings.GetSnapshot(null, false).GetDeploymentContent();
                    LicenseSettingsGuard.ThrowIfServiceNotManaged(deploymentFile, false);
                    password = deploymentFile?.Server?.Password;
                }

                return CheckWindowsUser(parts[0], parts[1], password) ? ClientValidStatus.Ok : ClientValidStatus.Invalid;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error checking user {user}", username);
                return ClientValidStatus.Invalid;
            }
        }

        /// <summary>
        /// Picks a machine context when the prefix equals this computer's name, ignoring case, and
        /// otherwise a domain context named by the prefix. The context is disposed after
        /// ValidateCredentials, and any exception is logged and returned as false.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private bool CheckWindowsUser(string domainOrHost, string user, string? password)
        {
            var contextType = domainOrHost.EqualsIgnoringCase(Environment.MachineName)
                ? System.DirectoryServices.AccountManagement.ContextType.Machine
                : System.DirectoryServices.AccountManagement.ContextType.Domain;

            try
            {
                using var context = new System.DirectoryServices.AccountManagement.PrincipalContext(contextType, domainOrHost);
                return context.ValidateCredentials(user, password);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error checking Windows user {user}", user);
                return false;
            }
        }
    }

    /// <summary>
    /// Plain settable properties for form binding: absent string fields stay null and the flags
    /// default to false.
    /// </summary>
    public class SetupPostViewModel
    {
        public string? ServerUrl { get; set; }
        public string? DataFolderOption { get; set; }
        public string? DataFolder { get; set; }
        public string? LogOnAs { get; set; }
        public string? ClientUsername { get; set; }
        public string? ClientPassword { get; set; }
        public bool UpdateClientPassword { get; set; }
        public bool UpdatePassword { get; set; }
        public bool LogOnAsFollowingMtAuth { get; set; }
        public string? ClientUsernameMtAuth { get; set; }
        public bool SendAsFollowingUser { get; set; }
    }
}
