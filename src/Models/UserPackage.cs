/*
 * Records that a user holds a package until the expiry date.
 */
namespace Apimanager_backend.Models
{
    public class UserPackage
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        public int PackageId { get; set; }

        public DateTime ExpiryDate { get; set; }
    }
}
