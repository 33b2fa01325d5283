/*
 * Example request and response text for one API, linked through ApiId. ResponseType is required,
 * while Request and Response default to empty strings.
 */
using System.ComponentModel.DataAnnotations;

namespace Apimanager_backend.Models
{
    public class ApiRequestExample
    {
        public int Id { get; set; }

        public int ApiId { get; set; }

        [Required]
        public string ResponseType { get; set; }

        public string Request { get; set; } = string.Empty;


        public string Response { get; set; }=string.Empty;
        // Navigation properties
        public Api Api { get; set; }
    }

    
}
