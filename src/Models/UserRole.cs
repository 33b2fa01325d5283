/*
 * Stores one role name, and the seeded rows are Admin and User.
 */
namespace Apimanager_backend.Models
{
    public class UserRole
    {
        public int Id { get; set; }

        public string Role { get; set; }
    }
}
