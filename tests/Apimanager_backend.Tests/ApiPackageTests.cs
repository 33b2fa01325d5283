/*
 * Exercises the API and package endpoints. It covers creating, reading, paging, editing, deleting
 * and switching APIs on and off, managing packages, and buying, granting and deducting package
 * time for users. Helpers make fresh APIs, packages and logged-in plain users through the shared
 * fixture. Expiry dates from replies are compared with the clock or with each other to check the
 * day arithmetic. Each plain user starts with a balance of 100, because NewUser writes that
 * InitialBalance before registering.
 */
using System.Net.Http.Json;
using System.Text.Json;
using static Apimanager_backend.Tests.AppFixture;

namespace Apimanager_backend.Tests
{
    [Collection("app")]
    public class ApiPackageTests(AppFixture app)
    {
        /// <summary>
        /// The method goes out as the number 1, so ApiMethod travels as its integer value. A null
        /// packageId leaves the API outside any package.
        /// </summary>
        async Task<int> AddApi(string name) => (await Read(app.Admin.PostAsJsonAsync("api/Apis/AddApi",
            new { name, endpoint = "/" + name, method = 1, packageId = (int?)null, description = "d" }))).Data.GetProperty("id").GetInt32();

        /// <summary>
        /// Each package from this helper is named p, with call limit 100 and one-minute limit 5,
        /// and only the price varies.
        /// </summary>
        async Task<int> AddPackage(decimal price) => (await Read(app.Admin.PostAsJsonAsync("api/Package/AddPackage",
            new { name = "p", callLimit = 100, price, oneMinuteLimit = 5 }))).Data.GetProperty("id").GetInt32();

        async Task<JsonElement> ApiInfo(int id) => (await Read(app.Admin.GetAsync($"api/Apis/ApiInfo?apiId={id}"))).Data;

        async Task<JsonElement> PackageInfo(int id) => (await Read(app.Admin.GetAsync($"api/Package/GetPackageInfo?packageId={id}"))).Data;

        /// <summary>
        /// Registers with role User and logs in with the fixture's fixed password, returning the
        /// client that sends the token.
        /// </summary>
        async Task<HttpClient> PlainUser(string name)
        {
            await app.NewUser(name);
            return (await app.Login(name, "pass1")).Client;
        }

        /// <summary>
        /// Reads the expiryDate field of a user-package reply.
        /// </summary>
        static DateTime Expiry(Reply reply) => reply.Data.GetProperty("expiryDate").GetDateTime();

        [Fact]
        public async Task AddApiGivesTheNewApi()
        {
            var api = await ApiInfo(await AddApi("added"));
            Assert.Equal(("added", "/added", 1), (api.GetProperty("name").GetString(), api.GetProperty("endpoint").GetString(), api.GetProperty("method").GetInt32()));
        }

        [Fact]
        public async Task ApiInfoForRoleUserAndNotFound()
        {
            var id = await AddApi("info");
            var user = await PlainUser("apireader");
            // A User-role token may read an API. Id 99999 is taken to be absent and gives HTTP 404
            // with ApiNotFoundException's code 3004.
            Assert.Equal("info", (await Read(user.GetAsync($"api/Apis/ApiInfo?apiId={id}"))).Data.GetProperty("name").GetString());
            var unknown = await Read(user.GetAsync("api/Apis/ApiInfo?apiId=99999"));
            Assert.Equal((404, 3004), (unknown.Status, unknown.Code));
        }

        [Fact]
        public async Task ApiListGivesAPage()
        {
            await AddApi("list1");
            var newest = await AddApi("list2");
            // The ascending page only has its size checked, since APIs from other tests may come
            // first, while the descending page must start with the newest API.
            var page = (await Read(app.Admin.GetAsync("api/Apis/ApiList?pageIndex=1&pageSize=1"))).Data;
            Assert.Equal(1, page.GetArrayLength());
            var descending = (await Read(app.Admin.GetAsync("api/Apis/ApiList?pageIndex=1&pageSize=1&desc=true"))).Data;
            Assert.Equal(newest, descending[0].GetProperty("id").GetInt32());
        }

        [Fact]
        public async Task UpdateApiChangesItsFields()
        {
            var id = await AddApi("old");
            // The body leaves out packageId and isThirdParty, and the check covers only the fields
            // sent.
            await Read(app.Admin.PostAsJsonAsync($"api/Apis/UpdateApi?apiId={id}", new { name = "new", endpoint = "/new", method = 3, description = "nd" }));
            var api = await ApiInfo(id);
            Assert.Equal(("new", "/new", 3, "nd"), (api.GetProperty("name").GetString(), api.GetProperty("endpoint").GetString(),
                api.GetProperty("method").GetInt32(), api.GetProperty("description").GetString()));
        }

        [Fact]
        public async Task DeleteApiRemovesIt()
        {
            var id = await AddApi("deleted");
            Assert.Equal(1000, (await Read(app.Admin.DeleteAsync($"api/Apis/DeleteApi?apiId={id}"))).Code);
            // After deletion ApiInfo answers 404, while a deleted package still reads back with
            // its flag set.
            Assert.Equal(404, (await Read(app.Admin.GetAsync($"api/Apis/ApiInfo?apiId={id}"))).Status);
        }

        [Fact]
        public async Task BanApiAndUnBanApiSwitchIsActive()
        {
            var id = await AddApi("switch");
            // BanApi turns isActive off and UnBanApi turns it back on, and both take the API id in
            // the userId parameter.
            await Read(app.Admin.PostAsync($"api/Apis/BanApi?userId={id}", null));
            Assert.False((await ApiInfo(id)).GetProperty("isActive").GetBoolean());
            await Read(app.Admin.PostAsync($"api/Apis/UnBanApi?userId={id}", null));
            Assert.True((await ApiInfo(id)).GetProperty("isActive").GetBoolean());
        }

        [Fact]
        public async Task AddPackageGivesTheNewPackage()
        {
            // A price of 2.5 checks that the fraction survives as a decimal.
            var package = await PackageInfo(await AddPackage(2.5m));
            Assert.Equal((100, 2.5m, 5), (package.GetProperty("callLimit").GetInt32(), package.GetProperty("price").GetDecimal(), package.GetProperty("oneMinuteLimit").GetInt32()));
        }

        [Fact]
        public async Task PackageInfoListForRoleUserAndNotFound()
        {
            var id = await AddPackage(1);
            var user = await PlainUser("pkgreader");
            // A User-role token can read one package and the package list. Without paging
            // parameters the list still returns entries, and id 99999 gives 404 with code 4004.
            Assert.Equal(id, (await Read(user.GetAsync($"api/Package/GetPackageInfo?packageId={id}"))).Data.GetProperty("id").GetInt32());
            var page = (await Read(user.GetAsync("api/Package/GetPackageList?pageIndex=1&pageSize=1&desc=true"))).Data;
            Assert.Equal(1, page.GetArrayLength());
            Assert.NotEqual(0, (await Read(user.GetAsync("api/Package/GetPackageList"))).Data.GetArrayLength());
            var unknown = await Read(user.GetAsync("api/Package/GetPackageInfo?packageId=99999"));
            Assert.Equal((404, 4004), (unknown.Status, unknown.Code));
        }

        [Fact]
        public async Task UpdatePackageChangesOnlyTheFieldsSent()
        {
            var id = await AddPackage(1);
            // Only price is sent, so the null fields must leave callLimit at 100 and the name at
            // p.
            await Read(app.Admin.PostAsJsonAsync($"api/Package/UpdatePackage?packageId={id}", new { price = 9 }));
            var package = await PackageInfo(id);
            Assert.Equal((9m, 100, "p"), (package.GetProperty("price").GetDecimal(), package.GetProperty("callLimit").GetInt32(), package.GetProperty("name").GetString()));
        }

        [Fact]
        public async Task DeletePackageMarksItDeleted()
        {
            var id = await AddPackage(1);
            Assert.Equal(1000, (await Read(app.Admin.DeleteAsync($"api/Package/DeletePackage?packageId={id}"))).Code);
            // Deletion only sets a flag, so the package still reads back with isDeleted true.
            Assert.True((await PackageInfo(id)).GetProperty("isDeleted").GetBoolean());
        }

        [Fact]
        public async Task UserPackageUpdateBuysDaysAndChargesPriceTimesDays()
        {
            // At price 3 per day, 3 days cost 9 and 2 more days cost 6, so the balance falls from
            // 100 to 85.
            var id = await AddPackage(3);
            var user = await PlainUser("buyer");
            var first = Expiry(await Read(user.PostAsync($"api/Package/UserPackageUpdate?packageId={id}&day=3", null)));
            // The first purchase sets expiry to about now plus 3 days. Expiry is computed before
            // the check runs, so the gap is at most 3 days and the window allows a minute for the
            // request.
            Assert.InRange(first - DateTime.UtcNow, TimeSpan.FromDays(3) - TimeSpan.FromMinutes(1), TimeSpan.FromDays(3));
            var second = Expiry(await Read(user.PostAsync($"api/Package/UserPackageUpdate?packageId={id}&day=2", null)));
            // A second purchase extends the current expiry by 2 days and does not restart from
            // now. The precision of 3 compares days to three decimals.
            Assert.Equal(2, (second - first).TotalDays, 3);
            Assert.Equal(100m - 15m, (await Read(user.GetAsync("api/User/UserInfo"))).Data.GetProperty("usageBalance").GetDecimal());
        }

        [Fact]
        public async Task UserPackageUpdateAdminGrantsWithoutCharge()
        {
            // The admin grant sets expiry near now plus 4 days and leaves the balance at the
            // starting 100, even though the price is 3.
            var id = await AddPackage(3);
            var userId = await app.NewUser("granted");
            var grant = await Read(app.Admin.PostAsync($"api/Package/UserPackageUpdateAdmin?packageId={id}&userId={userId}&day=4", null));
            Assert.InRange(Expiry(grant) - DateTime.UtcNow, TimeSpan.FromDays(4) - TimeSpan.FromMinutes(1), TimeSpan.FromDays(4));
            var user = (await Read(app.Admin.GetAsync($"api/Admin/UserInfo?userId={userId}"))).Data;
            Assert.Equal(100m, user.GetProperty("usageBalance").GetDecimal());
        }

        [Fact]
        public async Task DecuteUserPackageTakesDaysOff()
        {
            var id = await AddPackage(1);
            var userId = await app.NewUser("deducted");
            // Granting 10 days and then deducting 4 moves the expiry back by exactly 4 days.
            var granted = Expiry(await Read(app.Admin.PostAsync($"api/Package/UserPackageUpdateAdmin?packageId={id}&userId={userId}&day=10", null)));
            var deducted = Expiry(await Read(app.Admin.PostAsync($"api/Package/DecuteUserPackage?packageId={id}&userId={userId}&day=4", null)));
            Assert.Equal(4, (granted - deducted).TotalDays, 3);

            // User 1 holds no grant of the package made in this test, so the deduction fails with
            // 404 and code 4004.
            var none = await Read(app.Admin.PostAsync($"api/Package/DecuteUserPackage?packageId={id}&userId=1&day=1", null));
            Assert.Equal((404, 4004), (none.Status, none.Code));
        }

        [Fact]
        public async Task UserPackageListsForCallerAndNamedUser()
        {
            var id = await AddPackage(1);
            var user = await PlainUser("lister");
            // Buying one day creates this user's only package row, so own[0] is that row.
            await Read(user.PostAsync($"api/Package/UserPackageUpdate?packageId={id}&day=1", null));
            var own = (await Read(user.GetAsync("api/Package/GetUserPackageList"))).Data;
            Assert.Equal(id, own[0].GetProperty("packageId").GetInt32());
            var userId = own[0].GetProperty("userId").GetInt32();
            // The admin view of that user must match the user's own list byte for byte.
            var named = (await Read(app.Admin.GetAsync($"api/Package/GetUserPackageListAdmin?userId={userId}"))).Data;
            Assert.Equal(own.GetRawText(), named.GetRawText());
        }
    }
}
