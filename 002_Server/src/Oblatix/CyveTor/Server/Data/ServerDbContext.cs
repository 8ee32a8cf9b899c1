/*
 * The server's SQLite database: users, teams and their links, timelines with their activities,
 * and settings. The tables are made by EnsureCreated at start.
 */
using Microsoft.EntityFrameworkCore;
using Oblatix.CyveTor.Shared.Entities;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Data;

public class ServerDbContext(DbContextOptions<ServerDbContext> options) : DbContext(options)
{
    public DbSet<ServerUser> Users => Set<ServerUser>();
    public DbSet<Team> Teams => Set<Team>();
    public DbSet<UserTeam> UserTeam => Set<UserTeam>();
    public DbSet<Timeline> Timelines => Set<Timeline>();
    public DbSet<TimelineActivity> TimelineActivities => Set<TimelineActivity>();
    public DbSet<Setting> Settings => Set<Setting>();
    public DbSet<Document> Documents => Set<Document>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<UserTeam>().HasKey(x => new { x.UserId, x.TeamId });
        modelBuilder.Entity<Setting>().HasKey(x => new { x.Scope, x.Key });
        modelBuilder.Entity<Timeline>().HasIndex(x => x.Key).IsUnique();
        modelBuilder.Entity<Document>().HasKey(x => new { x.DocumentType, x.Id });
    }
}
