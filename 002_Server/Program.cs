/*
 * The start: builds the program's Autofac container (the parts of the server and their data),
 * then the ASP.NET Core host as a child scope of it (MVC with Newtonsoft JSON, bearer sign-in,
 * data protection, the startup services), makes the database and serves.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Oblatix.CyveTor.Server.Authentication;
using Oblatix.CyveTor.Server.Authentication.MultiMethod;
using Oblatix.CyveTor.Server.Cryptography;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Server.ExceptionHandling;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.StartupServices;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.StartupServices;
using Oblatix.CyveTor.Shared.Users;

var builder = WebApplication.CreateBuilder(args);

var dataFolder = Path.GetFullPath(builder.Configuration["DataFolder"] ?? "data");
Directory.CreateDirectory(dataFolder);
TripleDesKeyFile.Load(dataFolder);

var programServices = new ServiceCollection();
programServices.AddSingleton<IConfiguration>(builder.Configuration);
programServices.AddLogging(logging => logging.AddConfiguration(builder.Configuration.GetSection("Logging")).AddConsole());
programServices.AddDbContextFactory<ServerDbContext>(options => options.UseSqlite($"Data Source={Path.Combine(dataFolder, "cyvetor.db")}"));
programServices.AddSingleton(TimeProvider.System);

var containerBuilder = new ContainerBuilder();
containerBuilder.Populate(programServices);
containerBuilder.RegisterModule<LicensingModule>();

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
containerBuilder.RegisterType<MultiMethodCredentialsStartupService>().As<IStartupService>();

// Users and sign-in
containerBuilder.RegisterType<UserService>().As<IUserService>().InstancePerLifetimeScope();
containerBuilder.RegisterType<OwnerAccountStartupService>().As<IStartupService>();
containerBuilder.RegisterType<PasswordHasher>().SingleInstance();
containerBuilder.RegisterType<PasswordRehasher>().SingleInstance();
containerBuilder.RegisterType<TokenGenerator>().SingleInstance();
containerBuilder.RegisterType<WindowsUserFinder>().As<IWindowsUserFinder>().SingleInstance();
containerBuilder.RegisterType<Oblatix.CyveTor.Server.Links.Uris>().As<Oblatix.CyveTor.Server.Links.IUris>();
containerBuilder.RegisterType<Oblatix.CyveTor.Shared.Plugins.PluginServiceProvider>().As<Oblatix.CyveTor.Shared.Plugins.IPluginServiceProvider>().SingleInstance();
containerBuilder.RegisterType<Oblatix.CyveTor.Shared.Timesheets.TimesheetDatabase>().As<Oblatix.CyveTor.Shared.Timesheets.ITimesheetDatabase>().SingleInstance();
containerBuilder.RegisterTypes(
    typeof(Oblatix.CyveTor.Server.Security.ServerRoles.ServerRoleDatabase), typeof(Oblatix.CyveTor.Shared.Teams.TeamDatabase),
    typeof(Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveService), typeof(Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveTypeDatabase),
    typeof(Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves.AnnualLeaveDatabase), typeof(Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves.AssignmentUpdaterFactory),
    typeof(Oblatix.CyveTor.Server.Screenshots.ScreenshotsDiagnosticsService), typeof(Oblatix.CyveTor.Server.Notifications.NotificationService),
    typeof(Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.TagCombinationListDatabase), typeof(Oblatix.CyveTor.Shared.Invoicing.Invoices.InvoiceDatabase),
    typeof(Oblatix.CyveTor.Shared.Invoicing.InvoicingClientDatabase), typeof(Oblatix.CyveTor.Server.SharedReports.SharedReportsDatabase),
    typeof(Oblatix.CyveTor.Shared.Runtime.RuntimeContext), typeof(Oblatix.CyveTor.Shared.Ai.Chat.ChatRunRegistry),
    typeof(Oblatix.CyveTor.Server.Ai.Tagging.Logging.AiTagRunLogDatabase), typeof(AuthTokenDatabase), typeof(AuthAuthorizationDatabase),
    typeof(Oblatix.CyveTor.Server.Authentication.MultiMethod.ApiTokens.ApiTokenDatabase),
    typeof(Oblatix.CyveTor.Server.Authentication.MultiMethod.ApiUsages.ApiUsageDatabase), typeof(DirectoryAccountStateDatabase)).SingleInstance();
containerBuilder.RegisterBuildCallback(scope => Oblatix.CyveTor.Shared.Logging.ApplicationLog.Logger = scope.Resolve<ILoggerFactory>().CreateLogger("CyveTor"));

// Licence and setup

// My timelines
containerBuilder.RegisterModule<Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines.MyTimelinesModule>();
containerBuilder.RegisterType<TagTimelineReader>().As<Oblatix.CyveTor.Shared.Tagging.ITagTimelineReader>().SingleInstance();
containerBuilder.RegisterType<Oblatix.CyveTor.Shared.Tagging.TagImportService>().SingleInstance();
containerBuilder.RegisterType<Oblatix.CyveTor.Shared.Timelines.Locking.TimelineLockService>().SingleInstance();

// MCP tools
containerBuilder.RegisterType<Oblatix.CyveTor.Server.Mcp.Mediators.McpMediator>().As<Oblatix.CyveTor.Shared.Mcp.Mediators.IMcpMediator>().SingleInstance();
containerBuilder.RegisterType<Oblatix.CyveTor.Server.Mcp.Tools.UserFilters.McpUserIdResolver>().SingleInstance();
containerBuilder.RegisterAssemblyTypes(typeof(Program).Assembly).AsClosedTypesOf(typeof(Oblatix.CyveTor.Shared.Mcp.Mediators.IMcpRequestHandler<,>)).SingleInstance();
containerBuilder.RegisterAssemblyTypes(typeof(Program).Assembly).AsClosedTypesOf(typeof(Oblatix.CyveTor.Shared.Mcp.Mediators.IMcpRequestHandler<>)).SingleInstance();

// Team workplace report
containerBuilder.RegisterType<Oblatix.CyveTor.Server.Timelines.Filtering.TimelineFilterFactory>().SingleInstance();
containerBuilder.RegisterType<Oblatix.CyveTor.Server.Workplaces.DayWorkplaceSummaryReader>().SingleInstance();
containerBuilder.RegisterType<Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.TeamReports.TeamWorkplaceReportReader>().SingleInstance();

// ConnectWise plug-in
containerBuilder.RegisterType<Oblatix.CyveTor.Shared.DocumentDb.DocumentDatabaseWithCachingFactory>().SingleInstance();
containerBuilder.RegisterType<Oblatix.CyveTor.Shared.DocumentDb.DocumentDatabasesStartupService>().As<IStartupService>();
containerBuilder.RegisterType<CyveTor.Server.Plugins.ConnectWisePSA.DataAccess.DataAccessApi>().SingleInstance();
containerBuilder.RegisterType<CyveTor.Server.Plugins.ConnectWisePSA.DataAccess.DataProvider>().As<CyveTor.Server.Plugins.ConnectWisePSA.DataAccess.IDataProvider>().SingleInstance();
containerBuilder.RegisterType<CyveTor.Server.Plugins.ConnectWisePSA.Settings.TripleDesE>().As<CyveTor.Server.Plugins.ConnectWisePSA.Settings.IE>().SingleInstance();
containerBuilder.RegisterType<CyveTor.Server.Plugins.ConnectWisePSA.DataAccess.ConnectWiseTagCombinationStore>().As<Oblatix.CyveTor.Plugins.TagCombinationsStore.ITagCombinationStore>().SingleInstance();
containerBuilder.RegisterType<CyveTor.Server.Plugins.ConnectWisePSA.DataAccess.TagCombinationsCache>().SingleInstance();
containerBuilder.RegisterType<CyveTor.Server.Plugins.ConnectWisePSA.Sync.TagDaySummaries.TagDaySummaryReader>().SingleInstance();
containerBuilder.RegisterType<CyveTor.Server.Plugins.ConnectWisePSA.Sync.SyncedTimeEntries.ConnectWiseSyncedTimeEntriesDatabase>().AsSelf()
    .As<Oblatix.CyveTor.Shared.DocumentDb.IDocumentDatabase>().As<Oblatix.CyveTor.Server.Plugins.ITenantDataDeleter>().SingleInstance();
containerBuilder.RegisterType<CyveTor.Server.Plugins.ConnectWisePSA.Sync.SyncedTimeEntries.ConnectWiseSyncedTimeEntriesProvider>().SingleInstance();
containerBuilder.RegisterType<CyveTor.Server.Plugins.ConnectWisePSA.Sync.SyncedTimeEntries.ConnectWiseOwnTimeEntriesReader>().SingleInstance();
containerBuilder.RegisterType<CyveTor.Server.Plugins.ConnectWisePSA.Sync.Update.ConnectWiseUpdater>().SingleInstance();
containerBuilder.RegisterType<CyveTor.Server.Plugins.ConnectWisePSA.SyncReports.SyncReportService>().SingleInstance();
containerBuilder.RegisterType<CyveTor.Server.Plugins.ConnectWisePSA.Sync.SyncService>().SingleInstance();

var container = containerBuilder.Build();

using (var db = container.Resolve<IDbContextFactory<ServerDbContext>>().CreateDbContext())
{
    db.Database.EnsureCreated();
}

// The host logs through the program's logger providers, so each message is written once.
builder.Logging.ClearProviders();
builder.Host.UseServiceProviderFactory(new AutofacChildLifetimeScopeServiceProviderFactory(container.BeginLifetimeScope()));
builder.Services.AddControllers(options => options.Filters.Add<ExceptionStatusCodeFilter>()).AddNewtonsoftJson();
builder.Services.AddAuthentication(BearerTokenAuthenticationHandler.SchemeName)
    .AddScheme<AuthenticationSchemeOptions, BearerTokenAuthenticationHandler>(BearerTokenAuthenticationHandler.SchemeName, null);
builder.Services.AddAuthorization();
builder.Services.AddSingleton<IAuthorizationHandler, MultiMethodScopeAuthorizationHandler>();
builder.Services.AddCyveTorDataProtection(container);
builder.Services.AddHostedService<StartupServicesRunner>();

// Host services of the parts
builder.Services.Configure<Oblatix.CyveTor.Server.Authentication.CyveTor.Ropcg.RopcgOptions>(o => o.TokenPath = builder.Configuration["TokenPath"] ?? "/token");
builder.Services.AddMcpServer().WithHttpTransport()
    .WithTools<Oblatix.CyveTor.Server.Mcp.Tools.GetAutoTags.GetAutoTagsServerMcpTool>()
    .WithTools<Oblatix.CyveTor.Server.Mcp.Tools.GetAutoTagsDocs.GetAutoTagsDocsServerMcpTool>()
    .WithTools<Oblatix.CyveTor.Server.Mcp.Tools.ExportAutoTagSettings.ExportAutoTagSettingsServerMcpTool>()
    .WithTools<Oblatix.CyveTor.Server.Mcp.Tools.DeleteAutoTag.DeleteAutoTagServerMcpTool>()
    .WithTools<Oblatix.CyveTor.Server.Mcp.Tools.CombinedActivities.GetCombinedActivities.GetCombinedActivitiesServerMcpTool>();
builder.Services.AddHostedService<CyveTor.Server.Plugins.ConnectWisePSA.Sync.ConnectWiseSyncHostedService>();


var app = builder.Build();
app.UseMiddleware<Oblatix.CyveTor.Server.Authentication.CyveTor.Ropcg.RopcgResponseMiddleware>();
app.UseMiddleware<Oblatix.CyveTor.Server.Authentication.CyveTor.Ropcg.RopcgMiddleware>();

app.UseAuthentication();
app.UseMiddleware<UserContextMiddleware>();
app.UseAuthorization();
app.MapControllers();

// Endpoints of the parts
app.MapMcp("/mcp").RequireAuthorization();


app.Run();

public partial class Program;
