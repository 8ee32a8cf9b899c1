/*
 * Manages server users: the collaborators of the whole class and its constructor, and the batch
 * jobs that sync directory details and rename clashing usernames. Batch operations open a
 * connection and an immediate transaction first, make every write inside it and commit once at
 * the end.
 */
using Oblatix.CyveTor.Server.Authentication;
using Oblatix.CyveTor.Server.Authentication.MultiMethod;
using Oblatix.CyveTor.Server.Authentication.MultiMethod.ApiTokens;
using Oblatix.CyveTor.Server.Authentication.MultiMethod.ApiUsages;
using Oblatix.CyveTor.Server.Ai.Tagging.Logging;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Runtime.Versioning;
using Oblatix.CyveTor.Server.SharedReports;
using Oblatix.CyveTor.Shared.Invoicing;
using Oblatix.CyveTor.Shared.Invoicing.Invoices;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Shared.Runtime;
using Oblatix.CyveTor.Shared.Timesheets;
using Oblatix.CyveTor.Shared.Ai.Chat;
using Oblatix.CyveTor.Shared.Multitenancy;

using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;

using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
    /// <summary>
    /// Collaborators assigned once in the constructor and never reassigned, since all are readonly.
    /// </summary>
    private readonly IUserDatabase _userDatabase;
    private readonly ServerRoleDatabase _serverRoleDatabase;
    private readonly TeamDatabase _teamDatabase;
    private readonly LeaveService _leaveService;
    private readonly LeaveTypeDatabase _leaveTypeDatabase;
    private readonly IWindowsUserFinder _windowsUserFinder;
    private readonly ITimelineService _timelineService;
    private readonly PasswordHasher _passwordHasher;
    private readonly ScreenshotsDiagnosticsService _screenshotsDiagnosticsService;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly IEffectiveAuthenticationTypeReader _effectiveAuthenticationTypeReader;
    private readonly ILogger<UserService> _logger;
    private readonly TokenGenerator _tokenGenerator;
    private readonly IUserContextScopeFactory _userContextScopeFactory;
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly NotificationService _notificationService;
    private readonly TagCombinationListDatabase _tagCombinationListDatabase;
    private readonly InvoiceDatabase _invoiceDatabase;
    private readonly InvoicingClientDatabase _invoicingClientDatabase;
    private readonly SharedReportsDatabase _sharedReportsDatabase;
    private readonly IPluginServiceProvider _pluginServiceProvider;
    private readonly AnnualLeaveDatabase _annualLeaveDatabase;
    private readonly AssignmentUpdaterFactory _assignmentUpdaterFactory;
    private readonly TimeProvider _timeProvider;
    private readonly RuntimeContext _runtimeContext;
    private readonly ChatRunRegistry _chatRunRegistry;
    private readonly ITimesheetDatabase _timesheetDatabase;
    /// <summary>
    /// Filled from the service provider in the constructor rather than taken as its own parameter.
    /// </summary>
    private readonly LicenseProvider2 _licenseReader;
    private readonly AiTagRunLogDatabase _aiTagRunLogDatabase;
    /// <summary>
    /// Optional stores: the constructor defaults them to null, so any code using them must handle
    /// their absence.
    /// </summary>
    private readonly AuthTokenDatabase? _authTokenDatabase;
    private readonly AuthAuthorizationDatabase? _authAuthorizationDatabase;
    private readonly ApiTokenDatabase? _apiTokenDatabase;
    private readonly ApiUsageDatabase? _apiUsageDatabase;
    private readonly DirectoryAccountStateDatabase? _directoryAccountStateDatabase;
    // The data context and the settings; _dataFactory, _licenceManager and _log hold the same instances as _dbContext, _licenseReader and _logger.
    private readonly ServerDbContext _dbContext;
    private readonly ServerDbContext _dataFactory;
    private readonly IConfiguration _configuration;
    private readonly LicenseProvider2 _licenceManager;
    private readonly ILogger _log;

    /// <summary>
    /// Fixed to true, so callers always see user records as editable.
    /// </summary>
    public bool CanEditUsers => true;

    // If there are N concurrent calls to GetOrCreateUserAsync, it means N users are trying to log in at the same time.
    // This lock makes the part of login process that loads and modifies the User entity single threaded for each user.
    // This makes sure that even if the same user tries to login N+ times at the same time, it still will only create User a maximum of 1 time
    // Static, since the service is made per lifetime scope (it holds the scope's data context).
    private static readonly AsyncLockWithKey _getOrCreateUserLock = new(true);

    /// <summary>
    /// Every required dependency is stored as given. Only LicenseProvider2 is resolved through
    /// serviceProvider, and GetRequiredService throws if it is not registered, so construction
    /// fails instead of leaving _licenseReader unset.
    /// </summary>
    public UserService(IUserDatabase userDatabase, ServerRoleDatabase serverRoleDatabase,
        TeamDatabase teamDatabase, LeaveService leaveService, LeaveTypeDatabase leaveTypeDatabase,
        IWindowsUserFinder windowsUserFinder, ITimelineService timelineService,
        PasswordHasher passwordHasher, ScreenshotsDiagnosticsService screenshotsDiagnosticsService,
        GlobalAppSettings globalAppSettings, IEffectiveAuthenticationTypeReader effectiveAuthenticationTypeReader,
        ILogger<UserService> logger, TokenGenerator tokenGenerator, IUserContextScopeFactory userContextScopeFactory,
        IMultitenancySettings multitenancySettings, NotificationService notificationService, IServiceProvider serviceProvider,
        TagCombinationListDatabase tagCombinationListDatabase, InvoiceDatabase invoiceDatabase,
        InvoicingClientDatabase invoicingClientDatabase, SharedReportsDatabase sharedReportsDatabase,
        IPluginServiceProvider pluginServiceProvider, AnnualLeaveDatabase annualLeaveDatabase,
        AssignmentUpdaterFactory assignmentUpdaterFactory,
        TimeProvider timeProvider, RuntimeContext runtimeContext, AiTagRunLogDatabase aiTagRunLogDatabase,
        ChatRunRegistry chatRunRegistry, ITimesheetDatabase timesheetDatabase,
        ServerDbContext dbContext, IConfiguration configuration,
        AuthTokenDatabase? authTokenDatabase = null,
        AuthAuthorizationDatabase? authAuthorizationDatabase = null,
        ApiTokenDatabase? apiTokenDatabase = null,
        ApiUsageDatabase? apiUsageDatabase = null,
        DirectoryAccountStateDatabase? directoryAccountStateDatabase = null)
    {
        _userDatabase = userDatabase;
        _serverRoleDatabase = serverRoleDatabase;
        _teamDatabase = teamDatabase;
        _leaveService = leaveService;
        _leaveTypeDatabase = leaveTypeDatabase;
        _windowsUserFinder = windowsUserFinder;
        _timelineService = timelineService;
        _passwordHasher = passwordHasher;
        _screenshotsDiagnosticsService = screenshotsDiagnosticsService;
        _globalAppSettings = globalAppSettings;
        _effectiveAuthenticationTypeReader = effectiveAuthenticationTypeReader;
        _logger = logger;
        _tokenGenerator = tokenGenerator;
        _userContextScopeFactory = userContextScopeFactory;
        _multitenancySettings = multitenancySettings;
        _notificationService = notificationService;
        _tagCombinationListDatabase = tagCombinationListDatabase;
        _invoiceDatabase = invoiceDatabase;
        _invoicingClientDatabase = invoicingClientDatabase;
        _sharedReportsDatabase = sharedReportsDatabase;
        _pluginServiceProvider = pluginServiceProvider;
        _annualLeaveDatabase = annualLeaveDatabase;
        _assignmentUpdaterFactory = assignmentUpdaterFactory;
        _timeProvider = timeProvider;
        _runtimeContext = runtimeContext;
        _chatRunRegistry = chatRunRegistry;
        _timesheetDatabase = timesheetDatabase;
        _licenseReader = serviceProvider.GetRequiredService<LicenseProvider2>();
        _licenceManager = _licenseReader;
        _dbContext = dbContext;
        _dataFactory = dbContext;
        _configuration = configuration;
        _log = logger;
        _aiTagRunLogDatabase = aiTagRunLogDatabase;
        _authTokenDatabase = authTokenDatabase;
        _authAuthorizationDatabase = authAuthorizationDatabase;
        _apiTokenDatabase = apiTokenDatabase;
        _apiUsageDatabase = apiUsageDatabase;
        _directoryAccountStateDatabase = directoryAccountStateDatabase;
    }

    /// <summary>
    /// Windows-only because user details come from the Windows user finder.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public async Task UpdateUserDetailsFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken)
    {
        // All updates share one immediate transaction, and Commit is reached only after every user
        // has been processed.
        using var connection = _userDatabase.OpenConnection();
        await using var transaction = await connection.BeginImmediateTransactionAsync(cancellationToken);

        foreach (var user in users)
        {
            var details = await _windowsUserFinder.GetUserDetailsAsync(user.Username, cancellationToken);
            // No directory entry: the user is kept but flagged missing with a new fingerprint, and
            // the detail comparison below is skipped.
            if (details is null)
            {
                var missingUser = user.WithUpdatedFingerprint().WithMissingInDirectory();
                await _userDatabase.UpdateAsync(Guid.NewGuid(), missingUser);
                continue;
            }

            // Writes only when something changed. The MissingInDirectory check means a user
            // flagged missing on an earlier run and found now with unchanged details is still
            // written, just to flip it back to present.
            if (!user.EqualDetails(details) || user.MissingInDirectory)
            {
                var updatedUser = user.WithUpdatedDetails(details).WithUpdatedFingerprint().WithPresentInDirectory();
                await _userDatabase.UpdateAsync(Guid.NewGuid(), updatedUser);
            }
        }

        transaction.Commit();
    }

    [SupportedOSPlatform("windows")]
    public async Task RenameDuplicateUsernamesAsync(CancellationToken cancellationToken)
    {
        // Same single-transaction pattern: nothing is committed until every duplicate has been
        // renamed.
        using var connection = _userDatabase.OpenConnection();
        await using var transaction = await connection.BeginImmediateTransactionAsync(cancellationToken);

        //Get all users
        var users = await _userDatabase.GetAllAsync();
        // Tracks users already renamed so that, when the outer loop reaches them later, they are
        // not treated as the keeper of their group.
        var renamedUsers = new List<ServerUser>();

        //Check for duplicate username and rename current username to PriorDomain-PriorUsername
        foreach (var user in users)
        {
            if (renamedUsers.Contains(user))
            {
                continue;
            }

            // Duplicates are matched against the list loaded before any rename, so comparisons use
            // the original usernames.
            var duplicateUsernames = users.Where(u => u.EqualUsername(user)).ToList();
            if (duplicateUsernames.Count >= 2)
            {
                foreach (var duplicateUsername in duplicateUsernames)
                {
                    // The first user met in each group keeps its name and all others are renamed.
                    // With users 1, 2 and 3 all named bob, user 1 keeps bob, users 2 and 3 are
                    // renamed and recorded, and when the loop reaches them the Contains check
                    // skips them.
                    if (duplicateUsername.InternalId == user.InternalId)
                    {
                        continue;
                    }

                    // The new name is PriorDomain-PriorUsername when both prior values exist,
                    // otherwise the current name with its place in the group appended: a user with
                    // PriorDomain OLD and PriorUsername bob becomes OLD-bob, and the second and
                    // third bob without them become bob-1 and bob-2.
                    var username = duplicateUsername.PriorDomain is not null && duplicateUsername.PriorUsername is not null ?
                        $"{duplicateUsername.PriorDomain}-{duplicateUsername.PriorUsername}" :
                        $"{duplicateUsername.Username}-{duplicateUsernames.IndexOf(duplicateUsername)}";

                    await _userDatabase.UpdateAsync(Guid.NewGuid(), duplicateUsername.WithUsername(username));
                    renamedUsers.Add(duplicateUsername);
                }
            }
        }

        transaction.Commit();
    }
}