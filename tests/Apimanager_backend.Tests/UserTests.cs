/*
 * Integration tests drive the user endpoints over HTTP through the shared app fixture, creating a
 * fresh user per test and logging in for an authenticated client. The reset test reads the mailed
 * code straight from Redis database 2, keyed by email. Both password tests confirm the change by
 * logging in again.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using StackExchange.Redis;
using static Apimanager_backend.Tests.AppFixture;

namespace Apimanager_backend.Tests
{
    /// <summary>
    /// Joins the xUnit collection "app", so these tests share one fixture and run one at a time.
    /// </summary>
    [Collection("app")]
    public class UserTests(AppFixture app)
    {
        [Fact]
        public async Task UserInfoGivesOwnInfoWithRoles()
        {
            var id = await app.NewUser("ida");
            // Logs in with "pass1", the password the tests expect NewUser to set.
            var (client, _) = await app.Login("ida", "pass1");
            var user = (await Read(client.GetAsync("api/User/UserInfo"))).Data;
            Assert.Equal((id, "ida"), (user.GetProperty("id").GetInt32(), user.GetProperty("username").GetString()));
            Assert.Equal("User", user.GetProperty("roles")[0].GetProperty("role").GetString());
        }

        [Fact]
        public async Task ResetPasswordWithTheMailedCode()
        {
            await app.NewUser("rita");
            var client = app.Factory.CreateClient();
            Assert.Equal(1000, (await Read(client.PostAsync("api/User/SendResetEmail?email=rita@test.local", null))).Code);
            var redis = app.Factory.Services.GetRequiredService<IConnectionMultiplexer>().GetDatabase(2);
            var code = (string?)await redis.StringGetAsync("rita@test.local");
            // The range allows for time elapsed since the code was stored with its one-hour
            // expiry.
            Assert.InRange((await redis.KeyTimeToLiveAsync("rita@test.local"))!.Value, TimeSpan.FromMinutes(59), TimeSpan.FromHours(1));

            var wrong = await Read(client.PostAsJsonAsync("api/User/Resetpassword", new { email = "rita@test.local", code = "wrong", newPassword = "new1" }));
            Assert.Equal((400, 5005), (wrong.Status, wrong.Code));
            // The earlier wrong attempt must not use up the real code.
            Assert.Equal(1000, (await Read(client.PostAsJsonAsync("api/User/Resetpassword", new { email = "rita@test.local", code, newPassword = "new1" }))).Code);
            Assert.Equal(2000, (await app.Login("rita", "new1")).Reply.Code);
        }

        [Fact]
        public async Task UpdateChangesOwnPassword()
        {
            await app.NewUser("uma");
            var (client, _) = await app.Login("uma", "pass1");
            // The body names no user, so the update targets the logged-in one.
            Assert.Equal(1000, (await Read(client.PostAsJsonAsync("api/User/Update", new { password = "new2" }))).Code);
            Assert.Equal(2000, (await app.Login("uma", "new2")).Reply.Code);
        }
    }
}
