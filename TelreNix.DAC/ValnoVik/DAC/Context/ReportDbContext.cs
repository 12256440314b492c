using MeldaRo.Entities;
using MeldaRo.Entities.DbModels;
using Microsoft.EntityFrameworkCore;

namespace ValnoVik.DAC.Context
{
    /// <summary>
    /// The report service's tables in the ppserver schema of PostgreSQL.
    /// </summary>
    public class ReportDbContext : DbContext
    {
        static ReportDbContext()
        {
            // The code stores DateTime.Now (local or unspecified kind) in timestamp columns.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        public ReportDbContext(DbContextOptions<ReportDbContext> options) : base(options)
        {
        }

        public DbSet<DxReports> Reports { get; set; }
        public DbSet<Templates> Templates { get; set; }
        public DbSet<Sites> Sites { get; set; }
        public DbSet<SiteTemplateMapping> SiteTemplateMapping { get; set; }
        public DbSet<GeneratedReport> GeneratedReport { get; set; }
        public DbSet<Folder> Folder { get; set; }
        public DbSet<Configure> Configure { get; set; }
        public DbSet<Job> Jobs { get; set; }
        public DbSet<tableau_config> tableau_config { get; set; }
        public DbSet<report_burst_configure_table> report_burst_configure_table { get; set; }
        public DbSet<StorageConfig> StorageConfig { get; set; }
        public DbSet<ServiceUrlConfig> ServiceUrlConfig { get; set; }
        public DbSet<MailTable> MailTable { get; set; }
        public DbSet<ConnectedApp> ConnectedApp { get; set; }
        public DbSet<PATUser> PATUser { get; set; }
        public DbSet<ReportGenerateHistory> ReportGenerateHistory { get; set; }
        public DbSet<SftpConfig> SftpConfig { get; set; }
        public DbSet<SmtpConfig> SmtpConfig { get; set; }
        public DbSet<GroupMapping> GroupMapping { get; set; }
        public DbSet<UserMapping> UserMapping { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.HasDefaultSchema("ppserver");
            // GetActiveReportBurstById selects the job dates as TO_CHAR text, which Npgsql cannot
            // read into DateTime; nothing reads them, so they stay out of the model.
            modelBuilder.Entity<Job>().ToTable("job_table").Ignore(x => x.created_date).Ignore(x => x.updated_date)
                .HasOne(x => x.Configure).WithMany(x => x.Jobs).HasForeignKey(x => x.config_id);
            modelBuilder.Entity<Sites>().HasOne(x => x.tabConfig).WithMany().HasForeignKey(x => x.tab_config_id);
        }
    }
}
