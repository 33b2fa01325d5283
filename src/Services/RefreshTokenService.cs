/*
 * Stores one refresh token per user in Redis database 0, with the user id as the key and a random
 * GUID string as the value. Redis expiry handles token lifetime, which is RefreshTokenExpiryDays
 * from the JwtSettings configuration. Creating a token overwrites any earlier one, so only the
 * latest token validates. Update renews the expiry only when little time is left, and delete
 * removes the key.
 */
using Apimanager_backend.Exceptions;
using StackExchange.Redis;

namespace Apimanager_backend.Services
{
    public interface IRefreshTokenService
    {
        Task<string> CreateRefereshTokenAsync(string userId);
        Task<bool> ValidateRefreshTokenAsync(string userId, string refreshToken);
        Task DeleterRefreshTokenAsync(string userId);
        Task UpdateRefreshTokenAsync(string userId);
    }

    public class RefreshTokenService : IRefreshTokenService
    {
        readonly IConnectionMultiplexer redis;
        readonly IConfiguration configuration;
        readonly int DbIndex = 0;
        public RefreshTokenService(IConnectionMultiplexer redis, IConfiguration configuration) { this.redis = redis;this.configuration=configuration; }
        /// <summary>
        /// A failed StringSetAsync becomes error 1006, so a caller never receives a token that was
        /// not stored.
        /// </summary>
        public async Task<string> CreateRefereshTokenAsync(string userId)
        {
            string refreshToken = Guid.NewGuid().ToString();
            var expirtTimeSpan = Convert.ToDouble(configuration["JwtSettings:RefreshTokenExpiryDays"]);

            var bOk = await redis.GetDatabase(DbIndex).StringSetAsync(userId, refreshToken, TimeSpan.FromDays(expirtTimeSpan));
            if (!bOk)
                throw new BaseException(1006, "Service unavailable");
            return refreshToken;
        }

        public async Task DeleterRefreshTokenAsync(string userId)
        {
            var bOk = await redis.GetDatabase(DbIndex).KeyDeleteAsync(userId);
            // KeyDeleteAsync also returns false when the key was already absent. The extra
            // existence check raises 1006 only when the key is still present, so deleting a
            // missing token is a no-op.
            if (!bOk && await redis.GetDatabase(DbIndex).KeyExistsAsync(userId))
                throw new BaseException(1006, "Service unavailable");
        }

        public async Task UpdateRefreshTokenAsync(string userId)
        {
            var db = redis.GetDatabase(DbIndex);
            var expiryDays = Convert.ToDouble(configuration["JwtSettings:RefreshTokenExpiryDays"]);

            var timeFromLast=await db.KeyTimeToLiveAsync(userId);
            // Renews only when the remaining time is above zero and under 72 hours, e.g. with 7
            // expiry days, 48 hours left resets to 7 days while 100 hours left stays as it is. A
            // null TTL (no key, or no expiry) fails both comparisons and falls through to
            // KeyExpireAsync.
            if(timeFromLast<=TimeSpan.Zero||timeFromLast>=TimeSpan.FromHours(72))
            {
                return;
            }
            await db.KeyExpireAsync(userId, TimeSpan.FromDays(expiryDays));
        }

        public async Task<bool> ValidateRefreshTokenAsync(string userId, string refreshToken)
        {
            var storedToken = await redis.GetDatabase(DbIndex).StringGetAsync(userId);

            // A missing or expired key reads as null, so validation fails without an exception.
            if (storedToken.IsNull)
            {
                return false;
            }
            // string.Equals is ordinal and case-sensitive, so the token must match exactly.
            if (!refreshToken.Equals(storedToken.ToString()))
            {
                return false;
            }
            return true;
        }
    }
}
