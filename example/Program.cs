/*
 * Console walk-through: builds the container with SQLite for the user tables and for
 * IdentityServer's configuration store, creates both schemas, fakes an HTTPS request for token
 * issuing, then adds a company and an agency, creates a user and tries two password logins.
 */
using Garvilor.User.Infrastructure.Data;
using Garvilor.User.Infrastructure.Entity;
using Garvilor.User.Infrastructure.Migrations.ConfigurationDb;
using Garvilor.User.Service;
using Garvilor.User.Service.Model;
using Garvilor.User.Service.Service.Interface;
using IdentityServer4.EntityFramework.DbContexts;
using IdentityServer4.EntityFramework.Storage;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

// Wires the user service on two SQLite files and calls a few of its jobs.
foreach (var file in new[] { "garvilor-config.db", "garvilor-user.db" })
{
    // File.Delete ignores missing files, so every run starts from empty databases.
    File.Delete(file);
}
var services = new ServiceCollection();
// A fresh 2048-bit RSA key on each run, so tokens from an earlier run cannot be verified.
services.AddGarvilorUserService(o => o.UseSqlite("Data Source=garvilor-user.db"),
    new SigningCredentials(new RsaSecurityKey(RSA.Create(2048)), SecurityAlgorithms.RsaSha256));
// The configuration store's migrations are in InitialCreate's assembly, which must be named
// because it is not the context's own assembly.
services.AddConfigurationDbContext(o => o.ConfigureDbContext = b => b.UseSqlite("Data Source=garvilor-config.db",
    sql => sql.MigrationsAssembly(typeof(InitialCreate).Assembly.GetName().Name)));
using var provider = services.BuildServiceProvider();
using var scope = provider.CreateScope();
var sp = scope.ServiceProvider;

// The configuration store is built by migrations and the user database from the model by
// EnsureCreated; each has its own file, so the two approaches do not clash.
sp.GetRequiredService<ConfigurationDbContext>().Database.Migrate();
sp.GetRequiredService<GarvilorContext>().Database.EnsureCreated();
// Single throws unless exactly one migration was applied.
Console.WriteLine("Configuration store tables: " + sp.GetRequiredService<ConfigurationDbContext>().Database.GetAppliedMigrations().Single());

// IdentityServerTools reads the current request, as it does inside ASP.NET Core.
var request = new DefaultHttpContext { RequestServices = sp };
request.Request.Scheme = "https";
request.Request.Host = new HostString("localhost");
sp.GetRequiredService<IHttpContextAccessor>().HttpContext = request;

var companies = sp.GetRequiredService<ICompanyService>();
var agencies = sp.GetRequiredService<IAgencyService>();
companies.Add(new CompanyRegisterModel { CompanyName = "Garvilor Pharma", Address = "1 Lê Lợi, Q1", Email = "info@garvilor.vn" });
// Single succeeds because the database was emptied at the start and only one company was added.
var company = companies.GetAll().Single();
agencies.Add(new AgencyRegisterModel { CompanyId = company.CompanyId, AgencyName = "Chi nhánh Hà Nội", Phone = "024 1234 5678" });
Console.WriteLine($"Company {company.CompanyId}: {company.CompanyName}");
foreach (var agency in agencies.GetAll(company.CompanyId))
{
    Console.WriteLine($"  Agency {agency.AgencyId}: {agency.AgencyName}");
}

// The phone is stored in +84 form; UserUtils.GetPhoneNumber turns the 0912345678 used below into
// +84912345678 by replacing the leading 0.
var user = new ApplicationUser { UserName = "an.nguyen", PhoneNumber = "+84912345678", FullName = "Nguyễn An" };
// Pass@word1 meets Identity's default password rules: length, a digit, upper and lower case, and a
// symbol.
await sp.GetRequiredService<UserManager<ApplicationUser>>().CreateAsync(user, "Pass@word1");
var users = sp.GetRequiredService<IUsersService>();
var login = await users.Login(new UserLoginModel { UserName = "0912345678", Password = "Pass@word1", CompanyId = company.CompanyId, ApplicationId = 1, DeviceToken = "device-1" });
var token = (UserTokenResponse)login.Data;
Console.WriteLine($"Login by phone: {login.StatusCode}, {token.token_type} token of {token.access_token.Length} chars, expires in {token.expires_in} s");
// Wrong password and no company or application id; the status and message of the result are
// printed.
var wrong = await users.Login(new UserLoginModel { UserName = "an.nguyen", Password = "wrong" });
Console.WriteLine($"Login with a wrong password: {wrong.StatusCode}, {wrong.Message}");
