using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using IdentityServer4.EntityFramework.DbContexts;


namespace Garvilor.User.Infrastructure.Migrations.ConfigurationDb
{
    [DbContext(typeof(ConfigurationDbContext))]
    [Migration("20200227150606_InitialCreate")]
    public partial class InitialCreate : Migration
    {
    }
}
