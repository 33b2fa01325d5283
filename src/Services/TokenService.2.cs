using Apimanager_backend.Models;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace Apimanager_backend.Services;

public interface ITokenService
{
    string GenerateAccessToken(string userId, List<UserRole> roles);
}

public class TokenService : ITokenService
{
    private readonly IConfiguration _config;

    public TokenService(IConfiguration config)
    {
        _config = config;
    }

    public string GenerateAccessToken(string userId, List<UserRole> roles)
    {
        var jwtSettings = _config.GetSection("JwtSettings");
        var claims = new[] { new Claim(JwtRegisteredClaimNames.Sub, userId)}.Concat(ConvertRolesToClaims(roles));
        var key = Encoding.UTF8.GetBytes(jwtSettings["Secret"]);
        var creds = new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256);
        
        var tokenDescriptor = new JwtSecurityToken(
            issuer: jwtSettings["Issuer"],
            audience: jwtSettings["Audience"],
            claims: claims,
            expires: DateTime.Now.AddMinutes(30),
            signingCredentials: creds
            );
        return new JwtSecurityTokenHandler().WriteToken(tokenDescriptor);
    }

    private IEnumerable<Claim> ConvertRolesToClaims(List<UserRole> roles)
    {
        List<Claim> claims = new List<Claim>();
        foreach (var role in roles)
        {
            claims.Add(new Claim(ClaimTypes.Role, role.Role));
        }
        return claims;
    }
}
