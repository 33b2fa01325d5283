using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using StackExchange.Redis;
using System.IdentityModel.Tokens.Jwt;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using Apimanager_backend.Config;
using Apimanager_backend.Dtos;

namespace Apimanager_backend.Services
{
    public interface IRefreshTokenService
    {
        Task<string> CreateRefereshTokenAsync(string userId);
        Task<bool> ValidateRefreshTokenAsync(string userId, string refreshToken);
        Task DeleterRefreshTokenAsync(string userId);
        Task UpdateRefreshTokenAsync(string userId);
    }

    public partial class RefreshTokenService : IRefreshTokenService
    {
        private readonly IConnectionMultiplexer _redis;
        private readonly string fixKey  = "userRefreshToken:";
        private readonly TimeSpan expirationIntreval = TimeSpan.FromDays(15);

        public RefreshTokenService(IConnectionMultiplexer redis)
        {
            _redis = redis;
        }

        public async Task<string> CreateRefereshTokenAsync(string userId)
        {
            var refreshToken = GenerateRandomNnumber();
            var database = _redis.GetDatabase();
            await database.StringSetAsync(fixKey + userId, refreshToken, expirationIntreval);
            return refreshToken;
        }
        public async Task<bool> ValidateRefreshTokenAsync(string userId, string refreshToken)
        {
            var database = _redis.GetDatabase();
            var refreshTokenInRedis = await database.StringGetAsync(fixKey + userId);
            if (refreshTokenInRedis.IsNullOrEmpty)
                return false;
            return refreshTokenInRedis == refreshToken;
        }

        public async Task DeleterRefreshTokenAsync(string userId)
        {
            var database = _redis.GetDatabase();
            await database.KeyDeleteAsync(fixKey + userId);
        }

        public async Task UpdateRefreshTokenAsync(string userId)
        {
            var database = _redis.GetDatabase();
            await database.KeyExpireAsync(fixKey + userId, expirationIntreval);
        }
    }
}
