/*
 * The start: builds the program's Autofac container (the parts of the server and their data),
 * makes the database, then builds the ASP.NET Core host as a child scope of the container (MVC
 * with Newtonsoft JSON, sign-in, data protection, the MCP endpoint, the startup services and the
 * scheduled ConnectWise sync) and serves.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using CyveTor.Server.Plugins.ConnectWisePSA.DataAccess;
using CyveTor.Server.Plugins.ConnectWisePSA.Settings;
using CyveTor.Server.Plugins.ConnectWisePSA.Sync;
using CyveTor.Server.Plugins.ConnectWisePSA.Sync.SyncedTimeEntries;
using CyveTor.Server.Plugins.ConnectWisePSA.Sync.TagDaySummaries;
using CyveTor.Server.Plugins.ConnectWisePSA.Sync.Update;
using CyveTor.Server.Plugins.ConnectWisePSA.SyncReports;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Oblatix.CyveTor.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server.Ai.Tagging.Logging;
using Oblatix.CyveTor.Server.Authentication;
using Oblatix.CyveTor.Server.Authentication.CyveTor.Ropcg;
using Oblatix.CyveTor.Server.Authentication.MultiMethod;
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;
using Oblatix.CyveTor.Server.Cryptography;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Server.ExceptionHandling;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.CyveTor.Server.Links;
using Oblatix.CyveTor.Server.Mcp.Mediators;
using Oblatix.CyveTor.Server.Mcp.Tools.CombinedActivities.GetCombinedActivities;
using Oblatix.CyveTor.Server.Mcp.Tools.DeleteAutoTag;
using Oblatix.CyveTor.Server.Mcp.Tools.ExportAutoTagSettings;
using Oblatix.CyveTor.Server.Mcp.Tools.GetAutoTags;
using Oblatix.CyveTor.Server.Mcp.Tools.GetAutoTagsDocs;
using Oblatix.CyveTor.Server.Mcp.Tools.UserFilters;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.TeamReports;
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.SharedReports;
using Oblatix.CyveTor.Server.StartupServices;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Server.Workplaces;
using Oblatix.CyveTor.Shared.Ai.Chat;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Invoicing;
using Oblatix.CyveTor.Shared.Invoicing.Invoices;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Mcp.Mediators;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Shared.Runtime;
using Oblatix.CyveTor.Shared.StartupServices;
using Oblatix.CyveTor.Shared.Tagging;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Timelines.Locking;
using Oblatix.CyveTor.Shared.Timesheets;
using Oblatix.CyveTor.Shared.Users;

// The configuration comes first because it fixes the data folder, and the 3DES key and the SQLite
// file both live there. The program's services then go into an Autofac container that is built
// before the host. The database schema is made from that container. The ASP.NET Core host resolves
// through a child scope of the same container, so the container's singletons are shared between
// the web requests, the hosted services and the startup code.
var builder = WebApplication.CreateBuilder(args);

// With no DataFolder setting, "data" is resolved against the working directory (run from /srv/app
// it becomes /srv/app/data). The full path is written back so that every later reader of
// DataFolder, through the IConfiguration registered below, sees the same folder.
var dataFolder = Path.GetFullPath(builder.Configuration["DataFolder"] ?? "data");
builder.Configuration["DataFolder"] = dataFolder;
Directory.CreateDirectory(dataFolder);
// The key is loaded before the container exists, so it is in place before any registered service
// decrypts, such as TripleDesEncryptionService for the ConnectWise private key.
TripleDesKeyFile.Load(dataFolder);

// This is a separate ServiceCollection, not builder.Services, so its registrations end up in the
// program container rather than only in the host's scope.
var programServices = new ServiceCollection();
programServices.AddSingleton<IConfiguration>(builder.Configuration);
programServices.AddLogging(logging => logging.AddConfiguration(builder.Configuration.GetSection("Logging")).AddConsole());
// The SQLite file cyvetor.db sits in the data folder. The factory serves the schema step below and
// readers such as TagDaySummaryReader, each of which makes its own short-lived context.
programServices.AddDbContextFactory<ServerDbContext>(options => options.UseSqlite($"Data Source={Path.Combine(dataFolder, "cyvetor.db")}"));
// The sync's interval delay, the local-day boundaries in TagDaySummaryReader and the
// UpdatedUtcTime of the synced-entry records all come from this one provider.
programServices.AddSingleton(TimeProvider.System);

var containerBuilder = new ContainerBuilder();
// Populate copies the collection's registrations into Autofac; Autofac's default is that a later
// registration of the same service wins.
containerBuilder.Populate(programServices);
containerBuilder.RegisterModule<LicensingModule>();
containerBuilder.RegisterModule<MyTimelinesModule>();

// Server core
containerBuilder.RegisterType<GlobalAppSettings>().SingleInstance();
containerBuilder.RegisterType<GlobalSettingsXmlRepository>().SingleInstance();
containerBuilder.RegisterType<MultitenancySettings>().As<IMultitenancySettings>().SingleInstance();
containerBuilder.RegisterType<EffectiveAuthenticationTypeReader>().As<IEffectiveAuthenticationTypeReader>().SingleInstance();
containerBuilder.RegisterType<UserContextScopeFactory>().As<IUserContextScopeFactory>().SingleInstance();
containerBuilder.RegisterType<UserContextFactory>().SingleInstance();
containerBuilder.RegisterType<UserAccessor>().AsImplementedInterfaces().SingleInstance();
containerBuilder.RegisterType<TenantAccessor>().AsImplementedInterfaces().SingleInstance();
containerBuilder.RegisterType<AuthorizationTokenAccessor>().AsImplementedInterfaces().SingleInstance();
containerBuilder.RegisterType<UserDatabase>().As<IUserDatabase>().SingleInstance();
containerBuilder.RegisterType<TimelineService>().AsImplementedInterfaces().SingleInstance();
containerBuilder.RegisterType<MultiMethodCredentialProvider>().SingleInstance();
// Several types are registered as IStartupService, so resolving the collection gives one of each.
// With no lifetime given, Autofac makes a new instance per resolve.
containerBuilder.RegisterType<MultiMethodCredentialsStartupService>().As<IStartupService>();

// Users and sign-in
containerBuilder.RegisterType<UserService>().As<IUserService>().InstancePerLifetimeScope();
containerBuilder.RegisterType<OwnerAccountStartupService>().As<IStartupService>();
containerBuilder.RegisterType<PasswordHasher>().SingleInstance();
containerBuilder.RegisterType<PasswordRehasher>().SingleInstance();
containerBuilder.RegisterType<TokenGenerator>().SingleInstance();
containerBuilder.RegisterType<WindowsUserFinder>().As<IWindowsUserFinder>().SingleInstance();
containerBuilder.RegisterType<Uris>().As<IUris>();
containerBuilder.RegisterType<PluginServiceProvider>().As<IPluginServiceProvider>().SingleInstance();
containerBuilder.RegisterType<TimesheetDatabase>().As<ITimesheetDatabase>().SingleInstance();
// Each listed type is registered as itself, with one instance shared by the container and the host
// scope.
containerBuilder.RegisterTypes(
    typeof(ServerRoleDatabase), typeof(TeamDatabase),
    typeof(LeaveService), typeof(LeaveTypeDatabase),
    typeof(AnnualLeaveDatabase), typeof(AssignmentUpdaterFactory),
    typeof(ScreenshotsDiagnosticsService), typeof(NotificationService),
    typeof(TagCombinationListDatabase), typeof(InvoiceDatabase),
    typeof(InvoicingClientDatabase), typeof(SharedReportsDatabase),
    typeof(RuntimeContext), typeof(ChatRunRegistry),
    typeof(AiTagRunLogDatabase)).SingleInstance();
// The callback runs once, when Build is called below. The static logger therefore writes through
// the console provider configured above.
containerBuilder.RegisterBuildCallback(scope => ApplicationLog.Logger = scope.Resolve<ILoggerFactory>().CreateLogger("CyveTor"));

// My timelines
containerBuilder.RegisterType<TagTimelineReader>().As<ITagTimelineReader>().SingleInstance();
containerBuilder.RegisterType<TagImportService>().SingleInstance();
containerBuilder.RegisterType<TimelineLockService>().SingleInstance();

// MCP tools
containerBuilder.RegisterType<McpMediator>().As<IMcpMediator>().SingleInstance();
containerBuilder.RegisterType<McpUserIdResolver>().SingleInstance();
// Every closed implementation in the server assembly is registered, both with a result (the
// two-argument form) and without one. A new MCP handler class is therefore found with no line
// added here.
containerBuilder.RegisterAssemblyTypes(typeof(Program).Assembly).AsClosedTypesOf(typeof(IMcpRequestHandler<,>)).SingleInstance();
containerBuilder.RegisterAssemblyTypes(typeof(Program).Assembly).AsClosedTypesOf(typeof(IMcpRequestHandler<>)).SingleInstance();

// Team workplace report
containerBuilder.RegisterType<TimelineFilterFactory>().SingleInstance();
containerBuilder.RegisterType<DayWorkplaceSummaryReader>().SingleInstance();
containerBuilder.RegisterType<TeamWorkplaceReportReader>().SingleInstance();

// ConnectWise plug-in
containerBuilder.RegisterType<DocumentDatabaseWithCachingFactory>().SingleInstance();
containerBuilder.RegisterType<DocumentDatabasesStartupService>().As<IStartupService>();
containerBuilder.RegisterType<DataAccessApi>().SingleInstance();
containerBuilder.RegisterType<DataProvider>().As<IDataProvider>().SingleInstance();
containerBuilder.RegisterType<TripleDesEncryptionService>().As<IEncryptionService>().SingleInstance();
containerBuilder.RegisterType<ConnectWiseTagCombinationStore>().As<ITagCombinationStore>().SingleInstance();
containerBuilder.RegisterType<TagCombinationsCache>().SingleInstance();
containerBuilder.RegisterType<TagDaySummaryReader>().SingleInstance();
// The same single instance is reachable as its own type, which
// ConnectWiseSyncedTimeEntriesProvider takes, and among the IDocumentDatabase registrations.
containerBuilder.RegisterType<ConnectWiseSyncedTimeEntriesDatabase>().AsSelf().As<IDocumentDatabase>().SingleInstance();
containerBuilder.RegisterType<ConnectWiseSyncedTimeEntriesProvider>().SingleInstance();
containerBuilder.RegisterType<ConnectWiseOwnTimeEntriesReader>().SingleInstance();
containerBuilder.RegisterType<ConnectWiseUpdater>().SingleInstance();
containerBuilder.RegisterType<SyncReportService>().SingleInstance();
// One SyncService is shared by ConnectWiseSyncController and ConnectWiseSyncHostedService. The
// controller runs it in the request's user context; the hosted service runs it in a scheduled
// system context.
containerBuilder.RegisterType<SyncService>().SingleInstance();

var container = containerBuilder.Build();

// EnsureCreated makes the schema only when the database does not exist yet; an existing file is
// left as it is. It runs before the host is built, so no request or hosted service sees a missing
// schema.
using (var db = container.Resolve<IDbContextFactory<ServerDbContext>>().CreateDbContext())
{
    db.Database.EnsureCreated();
}

// The host logs through the program's logger providers, so each message is written once.
builder.Logging.ClearProviders();
// Registrations added to builder.Services, such as the controllers and hosted services, live only
// in this child scope. Anything registered in the container resolves to the container's shared
// instance.
builder.Host.UseServiceProviderFactory(new AutofacChildLifetimeScopeServiceProviderFactory(container.BeginLifetimeScope()));
builder.Services.AddControllers(options => options.Filters.Add<ExceptionStatusCodeFilter>()).AddNewtonsoftJson();
// The bearer handler is the default scheme, so [Authorize] on controllers, such as the ConnectWise
// sync endpoint, authenticates with it.
builder.Services.AddAuthentication(BearerTokenAuthenticationHandler.SchemeName)
    .AddScheme<AuthenticationSchemeOptions, BearerTokenAuthenticationHandler>(BearerTokenAuthenticationHandler.SchemeName, null);
builder.Services.AddAuthorization();
builder.Services.AddSingleton<IAuthorizationHandler, MultiMethodScopeAuthorizationHandler>();
// The container itself is passed in, so data protection can take what it needs from the program's
// registrations.
builder.Services.AddCyveTorDataProtection(container);
builder.Services.AddHostedService<StartupServicesRunner>();

// Sign-in at the token path, the MCP tools and the scheduled ConnectWise sync
builder.Services.Configure<RopcgOptions>(o => o.TokenPath = builder.Configuration["TokenPath"] ?? "/token");
builder.Services.AddMcpServer().WithHttpTransport()
    .WithTools<GetAutoTagsServerMcpTool>()
    .WithTools<GetAutoTagsDocsServerMcpTool>()
    .WithTools<ExportAutoTagSettingsServerMcpTool>()
    .WithTools<DeleteAutoTagServerMcpTool>()
    .WithTools<GetCombinedActivitiesServerMcpTool>();
// The hosted service starts with the host. Its first sync comes only after one full interval,
// because it waits before each run.
builder.Services.AddHostedService<ConnectWiseSyncHostedService>();

var app = builder.Build();

// The token path and the 401 answer that points to it come before bearer sign-in.
app.UseMiddleware<RopcgResponseMiddleware>();
app.UseMiddleware<RopcgMiddleware>();
app.UseAuthentication();
// The user context is set after bearer sign-in has run and before authorization checks the
// request.
app.UseMiddleware<UserContextMiddleware>();
app.UseAuthorization();
app.MapControllers();
// /mcp takes the default policy, so an unauthenticated call is challenged by the bearer scheme
// like any [Authorize] controller.
app.MapMcp("/mcp").RequireAuthorization();

app.Run();

public partial class Program;
