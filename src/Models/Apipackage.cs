/*
 * Package that groups APIs with a price, a total call limit and a per-minute limit. Users hold
 * packages through the UserPackage rows in Packages.
 */
using System.ComponentModel.DataAnnotations;

namespace Apimanager_backend.Models
{
    public class Apipackage
    {
        [Key]
        public int Id { get; set; }

       
      
        [MaxLength(20)]
        public string? Name { get; set; }

        public int CallLimit { get; set; }

 

        /// <summary>
        /// AddUserPackageTimeAsync in PackageService charges this once per whole day of time added.
        /// </summary>
        public decimal Price { get; set; }

        public int OneMinuteLimit { get; set; }
        /// <summary>
        /// DeletePackageAsync sets this flag and keeps the row.
        /// </summary>
        public bool IsDeleted { get; set; }

        // Navigation properties
        public ICollection<Api> Apis { get; set; }

        public ICollection<UserPackage> Packages { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    }
}
