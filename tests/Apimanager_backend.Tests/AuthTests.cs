/*
 * Checks authentication and registration end to end. It covers admin login, the wrapped 401
 * replies for a missing token or a missing role, and the tokens a login returns, with the refresh
 * token kept in Redis database 0. It also covers refresh and logout, sending validation codes, and
 * registration against the Register config. Redis is read through the app's own connection to
 * compare the stored refresh token.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using StackExchange.Redis;
using static Apimanager_backend.Tests.AppFixture;

namespace Apimanager_backend.Tests
{
    [Collection("app")]
    public class AuthTests(AppFixture app)
    {
        /// <summary>
        /// Resolves the app's own Redis connection, so the test sees the store the service writes
        /// to, and db picks the logical database.
        /// </summary>
        IDatabase Redis(int db) => app.Factory.Services.GetRequiredService<IConnectionMultiplexer>().GetDatabase(db);

        [Fact]
        public async Task SeededAdminLogsInAndOpensAdminAction()
        {
            var (client, login) = await app.Login("admin", "admin123");
            // Login reports success with code 2000, not the 1000 of other successes, and the
            // fixture attaches the token only on 2000.
            Assert.Equal(2000, login.Code);
            Assert.Equal(1000, (await Read(client.GetAsync("api/Admin/UserCount"))).Code);
        }

        [Fact]
        public async Task RequestWithoutTokenGetsWrappedNotLogin()
        {
            // Without a token the reply keeps its usual shape, with HTTP 401 and the NotLogin code
            // 2001.
            var reply = await Read(app.Factory.CreateClient().GetAsync("api/Admin/UserCount"));
            Assert.Equal((401, 2001), (reply.Status, reply.Code));
        }

        [Fact]
        public async Task TokenWithoutAdminRoleGetsWrappedNotAllow()
        {
            await app.NewUser("plain");
            var (client, _) = await app.Login("plain", "pass1");
            var reply = await Read(client.GetAsync("api/Admin/UserCount"));
            // A valid User token on an Admin action gives HTTP 401 with the NotAllow code 2002.
            Assert.Equal((401, 2002), (reply.Status, reply.Code));
        }

        [Fact]
        public async Task LoginGivesTokenWithUserIdAndRolesAndKeepsRefreshToken()
        {
            var id = await app.NewUser("logan");
            var (client, login) = await app.Login("logan", "pass1");
            Assert.Equal("User", login.Data.GetProperty("userInfo").GetProperty("roles")[0].GetProperty("role").GetString());
            // The login reply lists the User role, and the refresh token is kept in Redis database
            // 0 under the user id as key.
            Assert.Equal(login.Data.GetProperty("refreshToken").GetString(), (string?)Redis(0).StringGet(id.ToString()));
            // UserInfo reads the userId claim and needs the User role.
            Assert.Equal(id, (await Read(client.GetAsync("api/User/UserInfo"))).Data.GetProperty("id").GetInt32());
            // A wrong password gives HTTP 500, and only the status is checked.
            Assert.Equal(500, (int)(await app.Factory.CreateClient().PostAsJsonAsync("api/Auth/Login", new { username = "logan", password = "wrong" })).StatusCode);
        }

        [Fact]
        public async Task RefreshGivesNewTokenOnlyForTheKeptRefreshToken()
        {
            var id = await app.NewUser("ray");
            var (client, login) = await app.Login("ray", "pass1");
            var refreshToken = login.Data.GetProperty("refreshToken").GetString();
            // Refresh takes the user id and the kept refresh token and returns a new access token
            // that the User endpoints accept.
            var reply = await Read(client.PostAsJsonAsync("api/Auth/Refresh", new { userId = id, refreshToken }));
            Assert.Equal(1000, reply.Code);
            client.DefaultRequestHeaders.Authorization = new("Bearer", reply.Data.GetProperty("token").GetString());
            Assert.Equal(1000, (await Read(client.GetAsync("api/User/UserInfo"))).Code);

            // Any other refresh token is refused with HTTP 401 and code 2008.
            var wrong = await Read(client.PostAsJsonAsync("api/Auth/Refresh", new { userId = id, refreshToken = "wrong" }));
            Assert.Equal((401, 2008), (wrong.Status, wrong.Code));
        }

        [Fact]
        public async Task LogoutDeletesTheRefreshToken()
        {
            var id = await app.NewUser("leo");
            var (client, login) = await app.Login("leo", "pass1");
            // Logout, sent with the access token, removes the kept refresh token, so refreshing
            // with it afterwards fails with 2008.
            Assert.Equal(1000, (await Read(client.DeleteAsync("api/Auth/Logout"))).Code);
            var refresh = await Read(client.PostAsJsonAsync("api/Auth/Refresh", new { userId = id, refreshToken = login.Data.GetProperty("refreshToken").GetString() }));
            Assert.Equal(2008, refresh.Code);
        }

        [Fact]
        public async Task SendValidateCodeMailsAllowedEmailAndRefusesRegisteredOne()
        {
            // A code is sent only to an allowed address, while the seeded admin's registered email
            // is refused with 409 and EmailExistException's 2005.
            await app.AllowEmails("new@test.local");
            var client = app.Factory.CreateClient();
            Assert.Equal(1000, (await Read(client.PostAsync("api/Auth/SendValidateCode?email=new@test.local", null))).Code);
            var taken = await Read(client.PostAsync("api/Auth/SendValidateCode?email=admin@apimanager.local", null));
            Assert.Equal((409, 2005), (taken.Status, taken.Code));
        }

        [Fact]
        public async Task RegisterWithConfigCodeGivesUserRoleAndInitialBalance()
        {
            await app.AllowEmails("reg@test.local");
            // The code is read from the stored config, so the test follows whatever AllowEmails
            // last wrote.
            var config = await Read(app.Admin.GetAsync("api/SystemConfig/GetSystemConfig?configName=Register"));
            var code = System.Text.Json.JsonDocument.Parse(config.Data.GetProperty("configBody").GetString()!).RootElement.GetProperty("Code").GetString();
            var client = app.Factory.CreateClient();

            // A wrong code gives CodeIncorrectException's 5005 and stores nothing, because the
            // same username registers successfully next.
            var wrong = await Read(client.PostAsJsonAsync("api/Auth/Register", new { username = "reg", email = "reg@test.local", password = "p", code = "000000" }));
            Assert.Equal(5005, wrong.Code);
            var user = (await Read(client.PostAsJsonAsync("api/Auth/Register", new { username = "reg", email = "reg@test.local", password = "p", code }))).Data;
            // A new account gets the User role and the InitialBalance of 100.
            Assert.Equal("User", user.GetProperty("roles")[0].GetProperty("role").GetString());
            Assert.Equal(100m, user.GetProperty("usageBalance").GetDecimal());
            // Both the username and the email repeat here, yet UsernameExistException's 2003 comes
            // back with 409, so the username check runs first.
            var taken = await Read(client.PostAsJsonAsync("api/Auth/Register", new { username = "reg", email = "reg@test.local", password = "p", code }));
            Assert.Equal((409, 2003), (taken.Status, taken.Code));
        }
    }
}
