/*
 * Wires the backend's dependency-injection container and authentication. One entry method
 * registers CORS, AutoMapper, JWT bearer validation, a Redis connection and the application
 * services, then returns the same collection for chaining. The JWT setup reads issuer, audience
 * and a symmetric secret from the JwtSettings section, and it writes JSON ResponseBase bodies for
 * the challenge and forbidden events. Services that use the database context are scoped per
 * request, while the token, refresh-token and email services are singletons shared by all
 * requests.
 */
using System.Text;
using Apimanager_backend.Dtos;
using Apimanager_backend.Services;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using StackExchange.Redis;

namespace Apimanager_backend.Config;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddAllService(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddCorsService(configuration);
        // AutoMapper profiles are found only in assemblies already loaded when this runs.
        services.AddAutoMapper(AppDomain.CurrentDomain.GetAssemblies());
        services.AddJWTService(configuration);

        services.AddScoped<IUserService, UserService>();
        services.AddScoped<IAuthService, AuthService>();
        services.AddScoped<IAdminService, AdminService>();
        services.AddScoped<IApiService, ApiService>();
        services.AddScoped<IPackageService, PackageService>();
        services.AddScoped<ISystemConfigService, SystemConfigService>();
        
        // A singleton is built once and reused by every request, so anything it captures in its
        // constructor lives as long as the app.
        services.AddSingleton<ITokenService, TokenService>();
        services.AddSingleton<IRefreshTokenService, RefreshTokenService>();
        services.AddSingleton<IEmailService, EmailService>();
        
        return services;
    }

    public static IServiceCollection AddJWTService(this IServiceCollection services, IConfiguration configuration)
    {
        var jwtSettings = configuration.GetSection("JwtSettings");
        // A missing Secret makes GetBytes throw at startup. Characters outside ASCII are encoded
        // as '?' bytes, so the key is built from the ASCII form of the secret only.
        var key = Encoding.ASCII.GetBytes(jwtSettings["Secret"]);

        services.AddAuthentication("Bearer").AddJwtBearer(options =>
        {
            options.TokenValidationParameters = new TokenValidationParameters
            {
                ValidateIssuer = true,
                ValidateAudience = true,
                ValidateLifetime = true,
                ValidateIssuerSigningKey = true,
                ValidIssuer = jwtSettings["Issuer"],
                ValidAudience = jwtSettings["Audience"],
                IssuerSigningKey = new SymmetricSecurityKey(key),
            };
            
            options.Events = new JwtBearerEvents{
                OnChallenge = JwtTokenErrorEventFunc,
                OnForbidden = JwtPermissionEventFunc
            };
        });
        
        // The Redis connection is opened right here, when this method runs, not on first use. That
        // one multiplexer is shared by every consumer.
        services.AddSingleton<IConnectionMultiplexer>(ConnectionMultiplexer.Connect(configuration["Redis:ConnectionString"]!));
        
        return services;
    }

    public static async Task JwtTokenErrorEventFunc(JwtBearerChallengeContext context)
    {
        context.Response.ContentType = "application/json";
        var response = new ResponseBase<object>((int)BusinessCode.NotLogin, "用户未登录或认证失败", null);
        context.Response.StatusCode = 401;
        await context.Response.WriteAsync(JsonConvert.SerializeObject(response));
        // Marks the challenge as handled so the JWT handler skips its own default 401 response
        // after this JSON body has been written.
        context.HandleResponse();
    }

    public static async Task JwtPermissionEventFunc(ForbiddenContext context)
    {
        context.Response.ContentType = "application/json";
        var response = new ResponseBase<object>((int)BusinessCode.NotAllow, "用户无权限进行该操作", null);
        context.Response.StatusCode = 401;
        await context.Response.WriteAsync(JsonConvert.SerializeObject(response));
    }
    
    public static IServiceCollection AddCorsService(this IServiceCollection services, IConfiguration configuration1)
    {
        services.AddCors(option =>
        {
            // A named policy takes effect only where it is requested by the name "AllowAll". It
            // admits any origin, method and header.
            option.AddPolicy("AllowAll", builder =>
            {
                builder.AllowAnyHeader();
                builder.AllowAnyMethod();
                builder.AllowAnyOrigin();
            });
        });
        
        return services;
    }
}
