/*
 * Carries GenerateFormXsl's results: XSL text, permission JSON array and field-name mappings.
 */
namespace DortaLix.Model
{
    public class GenerateXSLData
    {
        public string XSL { get; set; }

        public string PermissionJSON { get; set; }

        public string FormFields { get; set; }
    }
}
