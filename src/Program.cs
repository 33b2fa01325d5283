/*
 * Starts the web service. It registers controllers, a MariaDB-backed ApiContext and the remaining
 * services, and creates the database schema if it is absent. It then enables the CORS policy,
 * authentication and authorization before mapping the controllers.
 */
using Apimanager_backend.Config;
using Apimanager_backend.Data;
using Microsoft.EntityFrameworkCore;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();
builder.Services.AddDbContext<ApiContext>(options => options.UseMySql(
    builder.Configuration.GetConnectionString("Default"), new MariaDbServerVersion(new Version(10, 11))));
builder.Services.AddAllService(builder.Configuration);

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<ApiContext>().Database.EnsureCreated();
}

app.UseCors("AllowAll");
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();

app.Run();
