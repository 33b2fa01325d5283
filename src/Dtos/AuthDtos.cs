/*
 * Shapes the login, refresh and registration exchanges. A login returns user info with an access
 * token and a refresh token, RefreshResponseDto pairs a user id with tokens, and registration adds
 * a code beside the credentials.
 */
namespace Apimanager_backend.Dtos
{
    public class UserLoginDto
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class LoginResponseDto
    {
        public UserInfoDto UserInfo { get; set; }
        public string Token { get; set; }
        public string RefreshToken { get; set; }
    }

    public class RefreshResponseDto
    {
        public int UserId { get; set; }
        public string? Token { get; set; }
        public string RefreshToken { get; set; }
    }

    public class RegisterRequestDto
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Code { get; set; }
    }
}
