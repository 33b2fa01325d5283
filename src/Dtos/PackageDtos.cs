/*
 * Carries package data. PackageInfoDto is what readers get and AddPackageDto holds the fields of a
 * new package, while UpdatePackageDto makes every field nullable so an update sends only what it
 * changes.
 */
namespace Apimanager_backend.Dtos
{
    public class PackageInfoDto
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public int CallLimit { get; set; }
        public decimal Price { get; set; }
        public int OneMinuteLimit { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public class AddPackageDto
    {
        public string? Name { get; set; }
        public int CallLimit { get; set; }
        public decimal Price { get; set; }
        public int OneMinuteLimit { get; set; }
    }

    public class UpdatePackageDto
    {
        public string? Name { get; set; }
        /// <summary>
        /// Null means the field was not sent, which keeps it apart from a real zero.
        /// </summary>
        public int? CallLimit { get; set; }
        public int? OneMinuteLimit { get; set; }
        public decimal? Price { get; set; }
    }
}
