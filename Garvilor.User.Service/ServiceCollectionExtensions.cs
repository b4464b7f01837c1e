/*
 * The five services and the context are registered as scoped, so each DI scope gets one instance
 * of each.
 */
using Garvilor.User.Base.RequestProvider;
using Garvilor.User.Infrastructure.Data;
using Garvilor.User.Infrastructure.Entity;
using Garvilor.User.Service.Service;
using Garvilor.User.Service.Service.Interface;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using System;

namespace Garvilor.User.Service
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the user service: the context on the caller's database provider, Identity and
        /// IdentityServer (signing with the caller's credentials), the mapper and the five services.
        /// </summary>
        public static IServiceCollection AddGarvilorUserService(this IServiceCollection services,
            Action<DbContextOptionsBuilder> configureDatabase, SigningCredentials signingCredentials)
        {
            services.AddDbContext<GarvilorContext>(configureDatabase);
            // AddIdentityCore registers UserManager and its stores without cookie sign-in; the
            // role type matches GarvilorContext's generic arguments, and the default token
            // providers back password-reset and similar tokens.
            services.AddIdentityCore<ApplicationUser>()
                .AddRoles<IdentityRole<int>>()
                .AddEntityFrameworkStores<GarvilorContext>()
                .AddDefaultTokenProviders();
            // Only the signing key is set here; the example registers IdentityServer's
            // configuration store separately.
            services.AddIdentityServer().AddSigningCredential(signingCredentials);
            services.AddAutoMapper(typeof(GarvilorProfile));
            services.AddMemoryCache();
            // Lets code read the current HttpContext; outside a web host something must set it, as
            // the example does.
            services.AddHttpContextAccessor();
            services.AddHttpClient<IRequestProvider, RequestProvider>();
            services.AddScoped<IAgencyService, AgencyService>();
            services.AddScoped<IAppSettingsService, AppSettingsService>();
            services.AddScoped<ICommonService, CommonService>();
            services.AddScoped<ICompanyService, CompanyService>();
            services.AddScoped<IUsersService, UsersService>();
            return services;
        }
    }
}
