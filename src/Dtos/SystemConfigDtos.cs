namespace Apimanager_backend.Dtos
{
    public class UpdateSystemConfigDto
    {
        public string ConfigName { get; set; }
        public string ConfigBody { get; set; }
    }

    /// <summary>
    /// The body of the "Register" system config.
    /// </summary>
    public class RegistConfigDto
    {
        public string Code { get; set; }
        public decimal InitialBalance { get; set; }
        public List<string> AllowEmails { get; set; }
    }
}
