/*
 * Maps the address, group, client, booking, station and room tables onto EF Core entities with
 * their keys and relations. The connection string is not fixed here; DataContext sets it per unit
 * of work. Link tables without a DbSet, such as tblSeniorBezugspersonen and tblZimmer, are reached
 * through navigations or Context.Set.
 */
using Microsoft.EntityFrameworkCore;
using Ixletor.Db.Models;

namespace Ixletor.Db;

/// <summary>
/// The tenant database (tables of the DbUp scripts); the connection string is set per unit of work.
/// </summary>
public class TdContext : DbContext
{
    public TdContext(DbContextOptions<TdContext> options) : base(options)
    {
    }

    public virtual DbSet<TblBezugspersonen> TblBezugspersonens { get; set; }
    public virtual DbSet<TblGruppeBezugsperson> TblGruppeBezugspeople { get; set; }
    public virtual DbSet<TblSenior> TblSeniors { get; set; }
    public virtual DbSet<TblSeniorBelegung> TblSeniorBelegungs { get; set; }
    public virtual DbSet<TblStation> TblStations { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // An address is the parent of its group links and client links, both keyed by BpersonId;
        // the navigations have no inverse on the child side.
        modelBuilder.Entity<TblBezugspersonen>(e =>
        {
            e.ToTable("tblBezugspersonen");
            e.HasKey(x => x.BpersonId);
            e.HasMany(x => x.TblBezugspersonGruppes).WithOne().HasForeignKey(x => x.BpersonId);
            e.HasMany(x => x.TblSeniorBezugspersonens).WithOne().HasForeignKey(x => x.BpersonId);
        });
        modelBuilder.Entity<TblBezugspersonGruppe>(e =>
        {
            e.ToTable("tblBezugspersonGruppe");
            // Composite key, so an address can be in a given group once, and in several groups.
            e.HasKey(x => new { x.BpersonId, x.GruppeBpersonId });
            e.HasOne(x => x.GruppeBperson).WithMany().HasForeignKey(x => x.GruppeBpersonId);
        });
        modelBuilder.Entity<TblGruppeBezugsperson>(e =>
        {
            e.ToTable("tblGruppeBezugsperson");
            e.HasKey(x => x.GruppeBpersonId);
        });
        modelBuilder.Entity<TblSenior>(e =>
        {
            e.ToTable("tblSenior");
            e.HasKey(x => x.SeniorId);
            // A client owns its bookings through SeniorId.
            e.HasMany(x => x.TblSeniorBelegungs).WithOne().HasForeignKey(x => x.SeniorId);
        });
        modelBuilder.Entity<TblSeniorBezugspersonen>(e =>
        {
            e.ToTable("tblSeniorBezugspersonen");
            e.HasKey(x => x.BezugId);
        });
        modelBuilder.Entity<TblStation>(e =>
        {
            e.ToTable("tblStation");
            e.HasKey(x => x.Station);
        });
        // A room is keyed by station and room name together, so rooms of the same name in
        // different stations are distinct; Station also references tblStation.
        modelBuilder.Entity<TblZimmer>(e =>
        {
            e.ToTable("tblZimmer");
            e.HasKey(x => new { x.Station, x.Zimmer });
            e.HasOne(x => x.StationNavigation).WithMany().HasForeignKey(x => x.Station);
        });
        modelBuilder.Entity<TblSeniorBelegung>(e =>
        {
            e.ToTable("tblSeniorBelegung");
            e.HasKey(x => x.BelegungId);
            // A booking references its room through the composite foreign key (Station, Zimmer).
            // Example: Station "A", Zimmer "12" points to the tblZimmer row with those two values,
            // and the room's TblSeniorBelegungs is the inverse.
            e.HasOne(x => x.ZimmerNavigation).WithMany(x => x.TblSeniorBelegungs).HasForeignKey(x => new { x.Station, x.Zimmer });
        });
    }
}
