/*
 * Carries API records across the HTTP boundary. ApiInfoDto is the full record returned to readers,
 * with creation time and the active and delete flags. CreateApiInfo holds the fields a client may
 * set on creation, and UpdateApiDto reuses that shape for edits.
 */
using Apimanager_backend.Models;

namespace Apimanager_backend.Dtos
{
    public class ApiInfoDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Endpoint { get; set; }
        public ApiMethod Method { get; set; }
        public int? PackageId { get; set; }
        public string Description { get; set; }
        public bool IsThirdParty { get; set; }
        public bool IsActive { get; set; }
        public bool IsDelete { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public class CreateApiInfo
    {
        public string Name { get; set; }
        public string Endpoint { get; set; }
        public ApiMethod Method { get; set; }
        public int? PackageId { get; set; }
        public string Description { get; set; }
        public bool IsThirdParty { get; set; }
        public bool IsActive { get; set; }
    }

    public class UpdateApiDto : CreateApiInfo
    {
    }
}
