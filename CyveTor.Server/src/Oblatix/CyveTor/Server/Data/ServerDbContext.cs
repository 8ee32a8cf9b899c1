/*
 * The server's SQLite database: users, teams and their links, timelines with their activities,
 * settings, and the other tables that the users' data is kept in. The tables are made by
 * EnsureCreated at start.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Newtonsoft.Json;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.Entities;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Data;

/// <summary>
/// Each DbSet property calls Set&lt;T&gt;() on every read, so it returns the context's own set for
/// that entity type rather than a cached field.
/// </summary>
public class ServerDbContext(DbContextOptions<ServerDbContext> options) : DbContext(options)
{
    public DbSet<ServerUser> Users => Set<ServerUser>();
    public DbSet<Team> Teams => Set<Team>();
    public DbSet<UserTeam> UserTeam => Set<UserTeam>();
    public DbSet<Timeline> Timelines => Set<Timeline>();
    public DbSet<TimelineActivity> TimelineActivities => Set<TimelineActivity>();
    public DbSet<Setting> Settings => Set<Setting>();
    public DbSet<UserGroup> UserGroup => Set<UserGroup>();
    public DbSet<UserServerEvent> UserServerEvent => Set<UserServerEvent>();
    public DbSet<UserServerSetting> UserServerSetting => Set<UserServerSetting>();
    public DbSet<VisibleTagUserTag> VisibleTagUserTag => Set<VisibleTagUserTag>();
    public DbSet<UserPersonalPreferenceSetting> UserPersonalPreferenceSetting => Set<UserPersonalPreferenceSetting>();
    public DbSet<UserTag> UserTag => Set<UserTag>();
    public DbSet<CustomWorkTimeSetting> CustomWorkTimeSettings => Set<CustomWorkTimeSetting>();
    public DbSet<FixedLargeContext> FixedLargeContexts => Set<FixedLargeContext>();
    public DbSet<ServerSettingPatch> ServerSettingPatches => Set<ServerSettingPatch>();
    public DbSet<Document> Documents => Set<Document>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // A user and a team are linked at most once, because the pair of ids is the key; a second
        // row with the same pair can't be tracked or saved.
        modelBuilder.Entity<UserTeam>().HasKey(x => new { x.UserId, x.TeamId });
        // A setting is keyed by scope plus key, so the same key can hold separate values in
        // different scopes.
        modelBuilder.Entity<Setting>().HasKey(x => new { x.Scope, x.Key });
        // The unique index makes the database reject a second timeline with a key that is already
        // taken.
        modelBuilder.Entity<Timeline>().HasIndex(x => x.Key).IsUnique();
        // AuthMethods is kept as one JSON text column and read back as a List<UserAuthMethod>. The
        // comparer treats two lists as equal when their JSON is equal. Its snapshot keeps the same
        // reference, so an edit made inside the existing list compares equal to that snapshot.
        // Assigning a new list is the change that gets detected and saved.
        modelBuilder.Entity<ServerUser>().Property(x => x.AuthMethods).HasConversion(
            v => JsonConvert.SerializeObject(v), v => JsonConvert.DeserializeObject<List<UserAuthMethod>>(v),
            new ValueComparer<IReadOnlyList<UserAuthMethod>?>(
                (a, b) => JsonConvert.SerializeObject(a) == JsonConvert.SerializeObject(b), v => JsonConvert.SerializeObject(v).GetHashCode(), v => v));
        // Every query for CustomWorkTimeSetting loads its FixedLargeContext without an explicit
        // Include, unless the query calls IgnoreAutoIncludes.
        modelBuilder.Entity<CustomWorkTimeSetting>().Navigation(x => x.FixedLargeContext).AutoInclude();
        // Document ids only need to be unique within one document type, since the key is the type
        // plus the id.
        modelBuilder.Entity<Document>().HasKey(x => new { x.DocumentType, x.Id });
    }
}
