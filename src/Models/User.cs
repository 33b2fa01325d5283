/*
 * Stores an account with its credentials, ban flag, usage balance, timestamps and roles, which
 * Entity Framework links through the join table configured in ApiContext.
 */
namespace Apimanager_backend.Models
{
    public class User
    {
        public int Id { get; set; }

        public string Username { get; set; }

        public string Email { get; set; }

        public string PassHash { get; set; }

        public bool IsBanned { get; set; }

        public decimal UsageBalance { get; set; }

        public DateTime CreatedTime { get; set; }

        public DateTime UpdatedTime { get; set; }

        // Navigation properties
        public List<UserRole> Roles { get; set; }
    }
}
