/*
 * Entity for one API entry: its name, endpoint and method, an optional owning package, active and
 * delete flags, and links to its call logs and request examples. CreatedAt takes the UTC time at
 * which the object is built.
 */
using System.ComponentModel.DataAnnotations;

namespace Apimanager_backend.Models
{
    public class Api
    {
        public int Id { get; set; }
        [MaxLength(200), Required]
        public string Name { get; set; }
        [Required]
        public string Endpoint { get; set; }

        public ApiMethod Method { get; set; }

        /// <summary>
        /// Nullable, so an API can exist outside any package.
        /// </summary>
        public int? PackageId { get; set; }

        public string Description {  get; set; } = string.Empty;
     
        public bool IsThirdParty { get; set; }
        public bool IsActive { get; set; }

        public bool IsDelete { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

        // Navigation properties
        public Apipackage Package { get; set; }
        public ICollection<ApiCallLog> ApiCalls { get; set; }
        public ICollection<ApiRequestExample> ApiRequestExamples { get; set; }

    }
}
