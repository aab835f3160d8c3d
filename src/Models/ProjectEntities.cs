/*
 * Sets up the Entity Framework context over SQLite and maps how its entities relate. The context
 * takes the connection string named ProjectEntities from configuration. SQLiteConfiguration, which
 * EF finds in this assembly, supplies the SQLite provider factory and turns off database
 * initialization, so the tables must already exist.
 */
namespace SRPA.Models
{
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.SQLite;

    public class ProjectEntities : DbContext
    {
        public ProjectEntities() : base("name=ProjectEntities") { }

        public DbSet<Doctor> Doctors { get; set; }
        public DbSet<Admin> Admins { get; set; }
        public DbSet<Research> Researches { get; set; }
        public DbSet<Notification> Notifications { get; set; }
        public DbSet<UserRoleMapping> UserRoleMappings { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Research>().HasKey(r => r.res_id);
            // The Doctor link is optional, so a research may have a null doc_nid.
            modelBuilder.Entity<Research>().HasOptional(r => r.Doctor).WithMany().HasForeignKey(r => r.doc_nid);
            modelBuilder.Entity<Res_parts>().HasKey(p => p.res_id);
            // Res_parts uses res_id as both its key and its link, which gives each Research zero
            // or one parts row.
            modelBuilder.Entity<Research>().HasOptional(r => r.Res_parts).WithRequired(p => p.Research);
            modelBuilder.Entity<Research>().HasMany(r => r.Notifications).WithRequired(n => n.Research).HasForeignKey(n => n.res_id);
            modelBuilder.Entity<Research>().HasMany(r => r.Log_History).WithRequired().HasForeignKey(l => l.res_id);
            // UserID holds a doctor's doc_nid, and RoleID picks the role whose Rolename
            // UserRoleProvider returns.
            modelBuilder.Entity<UserRoleMapping>().HasRequired(m => m.Doctor).WithMany().HasForeignKey(m => m.UserID);
            modelBuilder.Entity<UserRoleMapping>().HasRequired(m => m.Role).WithMany(r => r.UserRoleMappings).HasForeignKey(m => m.RoleID);
        }
    }

    // Runs EF6 on the netstandard System.Data.SQLite, whose connection does not report its provider factory.
    public class SQLiteConfiguration : DbConfiguration, IDbProviderFactoryResolver
    {
        public SQLiteConfiguration()
        {
            SetProviderFactoryResolver(this);
            // A null initializer means EF neither creates nor checks the schema on first use.
            SetDatabaseInitializer<ProjectEntities>(null);
        }

        public DbProviderFactory ResolveProviderFactory(DbConnection connection)
        {
            return connection is SQLiteConnection ? SQLiteFactory.Instance : DbProviderFactories.GetFactory(connection);
        }
    }
}
