/*
 * Stores a named configuration whose body is JSON text.
 */
namespace Apimanager_backend.Models
{
    public class SystemConfig
    {
        public int Id { get; set; }

        public string ConfigName { get; set; }

        public string ConfigBody { get; set; }
    }
}
