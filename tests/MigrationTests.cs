/*
 * Checks that the InitialCreate migration builds the IdentityServer configuration store on SQLite.
 * The migration is applied on one in-memory connection, a client with a single scope is saved from
 * one scope, and the client is read back with its scopes from a second scope.
 */
using Garvilor.User.Infrastructure.Migrations.ConfigurationDb;
using IdentityServer4.EntityFramework.DbContexts;
using IdentityServer4.EntityFramework.Entities;
using IdentityServer4.EntityFramework.Storage;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Garvilor.User.Tests
{
    public class MigrationTests
    {
        [Fact]
        public void InitialCreate_BuildsTheConfigurationStore()
        {
            // The in-memory database lasts only while this connection stays open, so both contexts
            // share it through the one connection.
            using var connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            var services = new ServiceCollection();
            // MigrationsAssembly tells EF Core to look for migrations in the assembly that holds
            // InitialCreate rather than in the assembly of the context.
            services.AddConfigurationDbContext(o => o.ConfigureDbContext = b =>
                b.UseSqlite(connection, sql => sql.MigrationsAssembly(typeof(InitialCreate).Assembly.GetName().Name)));
            using var provider = services.BuildServiceProvider();

            using (var context = provider.CreateScope().ServiceProvider.GetRequiredService<ConfigurationDbContext>())
            {
                context.Database.Migrate();
                // Exactly one migration is applied, and it is identified by its id.
                Assert.Equal(new[] { "20200227150606_InitialCreate" }, context.Database.GetAppliedMigrations());
                context.Clients.Add(new Client
                {
                    ClientId = "garvilor.app",
                    ProtocolType = "oidc",
                    AllowedScopes = new List<ClientScope> { new ClientScope { Scope = "garvilor.app" } }
                });
                context.SaveChanges();
            }

            // A new scope gives a fresh context, so the read comes from the database rather than
            // from the first context's tracked entities. Include is needed to load AllowedScopes.
            using var reader = provider.CreateScope().ServiceProvider.GetRequiredService<ConfigurationDbContext>();
            var client = reader.Clients.Include(x => x.AllowedScopes).Single();
            Assert.Equal("garvilor.app", client.ClientId);
            Assert.Equal("garvilor.app", Assert.Single(client.AllowedScopes).Scope);
        }
    }
}
