/*
 * Maps the service's entities to database tables through Entity Framework Core and seeds the
 * starting data. OnModelCreating links packages to their entries by PackageId and gives users a
 * many-to-many role list through a join table. It also seeds two roles, one admin account holding
 * both roles, and a Register configuration whose JSON body holds the registration code, the
 * starting balance and the emails allowed to register.
 */
using Apimanager_backend.Models;
using Microsoft.EntityFrameworkCore;

namespace Apimanager_backend.Data
{
    public class ApiContext : DbContext
    {
        public ApiContext(DbContextOptions<ApiContext> options) : base(options)
        {
        }

        public DbSet<User> Users { get; set; }
        public DbSet<UserRole> UserRoles { get; set; }
        public DbSet<Api> Apis { get; set; }
        public DbSet<Apipackage> Apipackages { get; set; }
        public DbSet<UserPackage> UserPackages { get; set; }
        public DbSet<SystemConfig> SystemConfigs { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Items in Packages point back to their package through PackageId, and no navigation
            // leads from them to the package.
            modelBuilder.Entity<Apipackage>().HasMany(x => x.Packages).WithOne().HasForeignKey(x => x.PackageId);
            // The anonymous join rows must use the key names EF derives by convention from the
            // User key and the Roles navigation, UserId and RolesId, and they give user 1 both
            // seeded roles.
            modelBuilder.Entity<User>().HasMany(x => x.Roles).WithMany()
                .UsingEntity(x => x.HasData(new { UserId = 1, RolesId = 1 }, new { UserId = 1, RolesId = 2 }));

            // Seed: the two roles, the admin account and the registration settings.
            modelBuilder.Entity<UserRole>().HasData(new UserRole { Id = 1, Role = "Admin" }, new UserRole { Id = 2, Role = "User" });
            modelBuilder.Entity<User>().HasData(new User
            {
                Id = 1,
                Username = "admin",
                Email = "admin@apimanager.local",
                PassHash = "admin123",
                CreatedTime = new DateTime(2026, 1, 1),
                UpdatedTime = new DateTime(2026, 1, 1)
            });
            modelBuilder.Entity<SystemConfig>().HasData(new SystemConfig
            {
                Id = 1,
                ConfigName = "Register",
                ConfigBody = "{\"Code\": \"123456\", \"InitialBalance\": 100, \"AllowEmails\": [\"user@example.com\"]}"
            });
        }
    }
}
