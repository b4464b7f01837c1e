/*
 * Gives each test instance its own service graph and in-memory SQLite database. The constructor
 * registers the library with AddGarvilorUserService, opens one scope, creates the schema, points
 * the upload setting at a new temp folder and signs in user id 0. Get resolves from that one
 * scope, so a scoped registration returns the same instance for the whole test. Dispose releases
 * the scope, the provider and the connection, then removes the upload folder.
 */
using Garvilor.User.Base;
using Garvilor.User.Base.Utils;
using Garvilor.User.Infrastructure.Data;
using Garvilor.User.Infrastructure.Entity;
using Garvilor.User.Service;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Claims;
using System.Security.Cryptography;
using Xunit;

// AppSettingsUtil and the current HttpContext are process-wide, as in the service itself.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garvilor.User.Tests
{
    /// <summary>
    /// Wires the library as the example does, on an in-memory SQLite database of its own.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        /// <summary>
        /// All data lives in this connection, so it must stay open until the end of the test.
        /// </summary>
        protected readonly SqliteConnection Connection = new SqliteConnection("Data Source=:memory:");
        protected readonly ServiceProvider Provider;
        protected readonly IServiceScope Scope;
        // Where FileUtils writes the uploads of this test.
        protected readonly string UploadFolder = Path.Combine(Path.GetTempPath(), "garvilor-tests-" + Guid.NewGuid().ToString("N"));

        protected TestBase()
        {
            Connection.Open();
            var services = new ServiceCollection();
            services.AddGarvilorUserService(o => o.UseSqlite(Connection),
                new SigningCredentials(new RsaSecurityKey(RSA.Create(2048)), SecurityAlgorithms.RsaSha256));
            Provider = services.BuildServiceProvider();
            Scope = Provider.CreateScope();
            // EnsureCreated builds the schema straight from the model, without migrations.
            Context.Database.EnsureCreated();
            AppSettingsUtil.SetAppSettings(new Dictionary<string, string> { [Constants.APPSETTINGS_FILEUPLOAD_IMAGE_URL] = UploadFolder });
            // Signing in user 0 gives every test a current request, even before it signs in a real
            // user.
            SignIn(0);
        }

        protected T Get<T>() => Scope.ServiceProvider.GetRequiredService<T>();

        protected GarvilorContext Context => Get<GarvilorContext>();

        /// <summary>
        /// Sets the current request, with a user carrying the "id" claim, as ASP.NET Core does.
        /// </summary>
        protected void SignIn(int userId)
        {
            // RequestServices is the test's scope, so code that resolves services from the request
            // shares the same instances.
            var context = new DefaultHttpContext { RequestServices = Scope.ServiceProvider };
            context.Request.Scheme = "https";
            context.Request.Host = new HostString("localhost");
            context.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("id", userId.ToString()) }, "test"));
            // HttpContextAccessor keeps the context in storage shared by all its instances, so
            // setting it through a new accessor is seen by the accessor the services were given.
            new HttpContextAccessor().HttpContext = context;
        }

        protected ApplicationUser CreateUser(string userName, string phoneNumber, string password = "Pass@word1")
        {
            var user = new ApplicationUser { UserName = userName, PhoneNumber = phoneNumber, FullName = userName };
            // CreateAsync is awaited synchronously. The password must pass Identity's rules, and
            // the assert fails the test if it does not.
            var result = Get<UserManager<ApplicationUser>>().CreateAsync(user, password).GetAwaiter().GetResult();
            Assert.True(result.Succeeded);
            return user;
        }

        public void Dispose()
        {
            // The connection is closed after the scope and the provider that use it, and the
            // in-memory database goes away with it.
            Scope.Dispose();
            Provider.Dispose();
            Connection.Dispose();
            if (Directory.Exists(UploadFolder))
            {
                Directory.Delete(UploadFolder, true);
            }
        }
    }
}
