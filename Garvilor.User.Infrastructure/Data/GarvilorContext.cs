/*
 * Entity Framework Core context that extends the ASP.NET Core Identity schema, with int keys for
 * users and roles, by tables for companies, agencies, user-agency links, contacts, device tokens,
 * OTP records, locations and key-value settings, and seeds one role.
 */
using Garvilor.User.Infrastructure.Entity;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace Garvilor.User.Infrastructure.Data
{
    public class GarvilorContext : IdentityDbContext<ApplicationUser, IdentityRole<int>, int>
    {
        public GarvilorContext(DbContextOptions<GarvilorContext> options) : base(options)
        {
        }

        public DbSet<ApplicationUser> ApplicationUsers { get; set; }
        public DbSet<Company> Companys { get; set; }
        public DbSet<Agency> Agencies { get; set; }
        public DbSet<UserAgency> UserAgencies { get; set; }
        public DbSet<Contact> Contacts { get; set; }
        public DbSet<DeviceToken> DeviceTokens { get; set; }
        public DbSet<SMSOTP> SMSOTP { get; set; }
        public DbSet<Province> Provinces { get; set; }
        public DbSet<District> District { get; set; }
        public DbSet<Ward> Wards { get; set; }
        public DbSet<AppSetting> AppSettings { get; set; }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            // Runs first because the Identity base maps the role entity that the seed below
            // configures; HasData needs the fixed Id, so the seeded role has key 1 in every
            // database.
            base.OnModelCreating(builder);
            // External logins add new users to this role.
            builder.Entity<IdentityRole<int>>().HasData(new IdentityRole<int> { Id = 1, Name = "Basic", NormalizedName = "BASIC" });
        }
    }
}
