/*
 * Carries user data. UserInfoDto is the outward view of a user with balance, ban flag and roles,
 * and CreateUserDto lets an admin pick a role. AdminUpdateUserDto sets name, email and balance,
 * and ResetPasswordDto pairs an email and code with the new password.
 */
using Apimanager_backend.Models;

namespace Apimanager_backend.Dtos
{
    public class UserInfoDto
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public bool IsBanned { get; set; }
        public decimal UsageBalance { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime UpdatedTime { get; set; }
        public List<UserRole> Roles { get; set; }
    }

    public class CreateUserDto
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// A role id, where the seeded rows give 1 for Admin and 2 for User.
        /// </summary>
        public int Role { get; set; }
    }

    public class AdminUpdateUserDto
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public decimal UsageBalance { get; set; }
    }

    public class UpdateUserDto
    {
        public string? password { get; set; }
    }

    public class ResetPasswordDto
    {
        public string Email { get; set; }
        public string Code { get; set; }
        public string NewPassword { get; set; }
    }

    public record Role(string Name, string RoleName);
}
