/*
 * Exercises the admin endpoints over HTTP against the app from the shared fixture. It covers user
 * listing, lookup, creation, deletion, bans, edits and counts, the role list, and the system
 * configuration that drives registration. All tests in the app collection share one database, so
 * each creates its own uniquely named users and asserts on relative values, not fixed totals. Read
 * turns each reply into its HTTP status, business code and data.
 */
using System.Net.Http.Json;
using System.Text.Json;
using static Apimanager_backend.Tests.AppFixture;

namespace Apimanager_backend.Tests
{
    [Collection("app")]
    public class AdminTests(AppFixture app)
    {
        /// <summary>
        /// Allows the new address first, because AddUser refuses emails missing from the Register
        /// config. AllowEmails replaces the whole list, so only the latest address stays allowed.
        /// </summary>
        async Task<Reply> AddUser(string username, int role)
        {
            await app.AllowEmails($"{username}@test.local");
            return await Read(app.Admin.PostAsJsonAsync("api/Admin/AddUser", new { username, email = $"{username}@test.local", password = "pass1", role }));
        }

        async Task<JsonElement> UserInfo(int id) => (await Read(app.Admin.GetAsync($"api/Admin/UserInfo?userId={id}"))).Data;

        [Fact]
        public async Task UserListGivesAPage()
        {
            await app.NewUser("page1");
            var newest = await app.NewUser("page2");
            // With desc=true the first page of two must start with the user registered last, and
            // its ids must fall in descending order.
            var page = (await Read(app.Admin.GetAsync("api/Admin/UserList?pageIndex=1&pageSize=2&desc=true"))).Data;
            Assert.Equal(2, page.GetArrayLength());
            Assert.Equal(newest, page[0].GetProperty("id").GetInt32());
            Assert.True(page[0].GetProperty("id").GetInt32() > page[1].GetProperty("id").GetInt32());
        }

        [Fact]
        public async Task UserInfoGivesUserWithRoles()
        {
            // User 1 is the seeded admin, linked to both seeded roles, so its roles array has two
            // entries.
            var user = await UserInfo(1);
            Assert.Equal("admin", user.GetProperty("username").GetString());
            Assert.Equal(2, user.GetProperty("roles").GetArrayLength());
        }

        [Fact]
        public async Task AddUserGivesRoleAndInitialBalance()
        {
            // Role 1 is Admin. The balance of 100 is the InitialBalance that AllowEmails writes,
            // and the new admin can open the admin-only UserCount.
            var added = await AddUser("newadmin", 1);
            Assert.Equal(100m, added.Data.GetProperty("usageBalance").GetDecimal());
            var (admin, _) = await app.Login("newadmin", "pass1");
            Assert.Equal(1000, (await Read(admin.GetAsync("api/Admin/UserCount"))).Code);

            // Role 2 is User, which may read its own UserInfo.
            await AddUser("newuser", 2);
            var (user, _) = await app.Login("newuser", "pass1");
            Assert.Equal(1000, (await Read(user.GetAsync("api/User/UserInfo"))).Code);

            // The last AllowEmails call allowed only newuser's address, so this request is
            // refused, and the test checks only the HTTP status.
            var refused = await app.Admin.PostAsJsonAsync("api/Admin/AddUser", new { username = "nomail", email = "nomail@test.local", password = "p", role = 2 });
            Assert.Equal(500, (int)refused.StatusCode);
        }

        [Fact]
        public async Task DeleteUserRemovesItFromListAndCount()
        {
            var id = await app.NewUser("gone");
            // The count is taken after the user is created, so deleting it must lower the count by
            // exactly one. Tests in one xUnit collection do not run in parallel, so the count
            // holds still.
            var count = (await Read(app.Admin.GetAsync("api/Admin/UserCount"))).Data.GetInt32();
            Assert.Equal(1000, (await Read(app.Admin.DeleteAsync($"api/Admin/DeleteUser?userId={id}"))).Code);
            Assert.Equal(count - 1, (await Read(app.Admin.GetAsync("api/Admin/UserCount"))).Data.GetInt32());
            // A page size of 1000 is taken to cover every user in the test database.
            var list = (await Read(app.Admin.GetAsync("api/Admin/UserList?pageIndex=1&pageSize=1000"))).Data;
            Assert.DoesNotContain(list.EnumerateArray(), u => u.GetProperty("id").GetInt32() == id);
        }

        [Fact]
        public async Task BanAndUnBanSwitchIsBanned()
        {
            var id = await app.NewUser("banned");
            // Ban and UnBan take the user id in the query string and send no body.
            await Read(app.Admin.PostAsync($"api/Admin/Ban?userId={id}", null));
            Assert.True((await UserInfo(id)).GetProperty("isBanned").GetBoolean());
            await Read(app.Admin.PostAsync($"api/Admin/UnBan?userId={id}", null));
            Assert.False((await UserInfo(id)).GetProperty("isBanned").GetBoolean());
        }

        [Fact]
        public async Task UpdateUserChangesNameEmailAndBalance()
        {
            var id = await app.NewUser("before");
            // The balance goes out as the integer 7 and reads back as the decimal 7.
            var dto = new { username = "after", email = "after@test.local", usageBalance = 7 };
            await Read(app.Admin.PostAsJsonAsync($"api/Admin/UpdateUser?userId={id}", dto));
            var user = await UserInfo(id);
            Assert.Equal(("after", "after@test.local", 7m), (user.GetProperty("username").GetString(), user.GetProperty("email").GetString(), user.GetProperty("usageBalance").GetDecimal()));

            // Id 99999 is taken to be absent, and the failure comes back wrapped with HTTP 404 and
            // UserNotFoundException's code 2004.
            var unknown = await Read(app.Admin.PostAsJsonAsync("api/Admin/UpdateUser?userId=99999", dto));
            Assert.Equal((404, 2004), (unknown.Status, unknown.Code));
        }

        [Fact]
        public async Task UserCountIsTheNumberOfUsers()
        {
            // Comparing against the full list keeps the test true however many users other tests
            // have added.
            var list = (await Read(app.Admin.GetAsync("api/Admin/UserList?pageIndex=1&pageSize=1000"))).Data;
            Assert.Equal(list.GetArrayLength(), (await Read(app.Admin.GetAsync("api/Admin/UserCount"))).Data.GetInt32());
        }

        [Fact]
        public async Task GetRolesGivesAdminAndUser()
        {
            // Each role record exposes roleName, and the sequence must be Admin then User, in the
            // seeded order.
            var roles = (await Read(app.Admin.GetAsync("api/Admin/GetRoles"))).Data;
            Assert.Equal(["Admin", "User"], roles.EnumerateArray().Select(r => r.GetProperty("roleName").GetString()));
        }

        [Fact]
        public async Task UpdateSystemConfigChangesWhatRegistrationFollows()
        {
            // The JSON uses the PascalCase names of the Register body. The echoed configBody must
            // equal the sent text exactly.
            var body = JsonSerializer.Serialize(new { Code = "777777", InitialBalance = 5, AllowEmails = new[] { "cfg@test.local" } });
            var updated = await Read(app.Admin.PostAsJsonAsync("api/SystemConfig/UpdateSystemConfig", new { configName = "Register", configBody = body }));
            Assert.Equal(body, updated.Data.GetProperty("configBody").GetString());
            // An anonymous client registers with the new code and receives the new starting
            // balance of 5, which shows registration reads the stored config. Later AllowEmails
            // calls write the usual code back.
            var user = await Read(app.Factory.CreateClient().PostAsJsonAsync("api/Auth/Register", new { username = "cfg", email = "cfg@test.local", password = "p", code = "777777" }));
            Assert.Equal(5m, user.Data.GetProperty("usageBalance").GetDecimal());

            // An unknown config name gives HTTP 404 with code 5006.
            var unknown = await Read(app.Admin.PostAsJsonAsync("api/SystemConfig/UpdateSystemConfig", new { configName = "Nope", configBody = "{}" }));
            Assert.Equal((404, 5006), (unknown.Status, unknown.Code));
        }

        [Fact]
        public async Task GetSystemConfigByNameAndAll()
        {
            // This client carries no token, so both config reads must work without a login.
            var client = app.Factory.CreateClient();
            var config = (await Read(client.GetAsync("api/SystemConfig/GetSystemConfig?configName=Register"))).Data;
            Assert.Contains("AllowEmails", config.GetProperty("configBody").GetString());
            var all = (await Read(client.GetAsync("api/SystemConfig/GetAllSystemConfig"))).Data;
            Assert.Contains(all.EnumerateArray(), c => c.GetProperty("configName").GetString() == "Register");
        }
    }
}
