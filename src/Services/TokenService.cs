/*
 * Builds signed JWT access tokens from the JwtSettings configuration section. Each token carries a
 * userId claim, a fresh GUID jti so that no two tokens are identical, and one role claim per role.
 * It is signed with HMAC-SHA256 using the UTF-8 bytes of the configured secret. Issuer, audience
 * and lifetime in minutes are also read from that section on every call.
 */
using Apimanager_backend.Models;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;

namespace Apimanager_backend.Services
{
    public interface ITokenService
    {
        string GenerateAccessToken(string userId, List<UserRole> roles);
    }

    public class TokenService : ITokenService
    {
        public readonly IConfiguration configuration;
        public TokenService(IConfiguration configuration)
        {
            this.configuration = configuration;
        }
        public string GenerateAccessToken(string userId, List<UserRole> roles)
        {
            var jwtsection = configuration.GetSection("JwtSettings");
            var claims = new List<Claim>()
            {
                new Claim("userId",userId),

                    new Claim("jti", Guid.NewGuid().ToString()),

            };

            // Uses ClaimTypes.Role so the standard role checks of ASP.NET authorization can read
            // them. A user with two roles gets two separate role claims, and an empty list gives
            // none.
            foreach (var role in roles)
            {
                var roleC = new Claim(ClaimTypes.Role, role.Role.ToString());
                claims.Add(roleC);
            }

            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwtsection["Secret"]));
            var creds = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

            // 生成 Token
            var token = new JwtSecurityToken(
                issuer: jwtsection["Issuer"],
                audience: jwtsection["Audience"],
                claims: claims,
                expires: DateTime.Now.AddMinutes(Convert.ToDouble(jwtsection["AccessTokenExpiryMinutes"])),
                signingCredentials: creds);
           
            // Serializes to the compact header.payload.signature string form.
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

       
    }
}
