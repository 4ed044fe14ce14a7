/*
 * Lowercase label/value pair used for PermissionModel's groups and users.
 */
namespace DortaLix.Model
{
    public class TokenData
    {
        public string label { get; set; }
        public string value { get; set; }
    }
}
