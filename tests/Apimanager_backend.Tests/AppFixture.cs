using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Apimanager_backend.Data;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace Apimanager_backend.Tests
{
    // A reply of the service; Status is the HTTP status. Data is undefined when the reply has none.
    public record Reply(int Status, int Code, JsonElement Data);

    /// <summary>
    /// The real program on a fresh MariaDB database (apimanager_test), the local Redis and the mail sink,
    /// with a client logged in as the seeded admin.
    /// </summary>
    public class AppFixture : IAsyncLifetime
    {
        public WebApplicationFactory<Program> Factory = null!;
        public HttpClient Admin = null!;

        public async Task InitializeAsync()
        {
            Environment.SetEnvironmentVariable("ConnectionStrings__Default",
                "Server=127.0.0.1;Port=3306;Database=apimanager_test;User=apimanager;Password=apimanager");
            Factory = new WebApplicationFactory<Program>();
            using (var scope = Factory.Services.CreateScope())
            {
                var database = scope.ServiceProvider.GetRequiredService<ApiContext>().Database;
                await database.EnsureDeletedAsync();
                await database.EnsureCreatedAsync();
            }
            Admin = (await Login("admin", "admin123")).Client;
        }

        public Task DisposeAsync() => Factory.DisposeAsync().AsTask();

        public static async Task<Reply> Read(Task<HttpResponseMessage> request)
        {
            var response = await request;
            var reply = await response.Content.ReadFromJsonAsync<Reply>();
            return reply! with { Status = (int)response.StatusCode };
        }

        // Logs in; the client sends the access token from then on.
        public async Task<(HttpClient Client, Reply Reply)> Login(string username, string password)
        {
            var client = Factory.CreateClient();
            var reply = await Read(client.PostAsJsonAsync("api/Auth/Login", new { username, password }));
            if (reply.Code == 2000)
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", reply.Data.GetProperty("token").GetString());
            return (client, reply);
        }

        public Task<Reply> AllowEmails(params string[] emails)
        {
            var body = JsonSerializer.Serialize(new { Code = "123456", InitialBalance = 100, AllowEmails = emails });
            return Read(Admin.PostAsJsonAsync("api/SystemConfig/UpdateSystemConfig", new { configName = "Register", configBody = body }));
        }

        // Registers a user with role User, password "pass1" and email username@test.local; returns its id.
        public async Task<int> NewUser(string username)
        {
            await AllowEmails($"{username}@test.local");
            var reply = await Read(Factory.CreateClient().PostAsJsonAsync("api/Auth/Register",
                new { username, email = $"{username}@test.local", password = "pass1", code = "123456" }));
            return reply.Data.GetProperty("id").GetInt32();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
