/*
 * One row per call of an API by a user, holding both foreign keys and navigations. CallTime
 * defaults to the UTC time at which the object is built.
 */
namespace Apimanager_backend.Models
{
    public class ApiCallLog
    {
        public int Id { get; set; }
        public int UserId { get; set; }

        public int ApiId { get; set; }

        public DateTime CallTime { get; set; } =DateTime.UtcNow;

        public int CallResult { get; set; }

        // Navigation properties
        public User User { get; set; }

        public Api Api { get; set; }
    }

    
}
