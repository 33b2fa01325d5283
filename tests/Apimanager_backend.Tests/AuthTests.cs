using System.Net.Http.Json;
using static Apimanager_backend.Tests.AppFixture;

namespace Apimanager_backend.Tests
{
    [Collection("app")]
    public class AuthTests(AppFixture app)
    {
        [Fact]
        public async Task SeededAdminLogsInAndOpensAdminAction()
        {
            var (client, login) = await app.Login("admin", "admin123");
            Assert.Equal(2000, login.Code);
            Assert.Equal(1000, (await Read(client.GetAsync("api/Admin/UserCount"))).Code);
        }

        [Fact]
        public async Task RequestWithoutTokenGetsWrappedNotLogin()
        {
            var reply = await Read(app.Factory.CreateClient().GetAsync("api/Admin/UserCount"));
            Assert.Equal((401, 2001), (reply.Status, reply.Code));
        }
    }
}
