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
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
