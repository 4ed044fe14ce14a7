/*
 * Three flags for display, edit and new forms, all false by default.
 */
namespace DortaLix.Model
{
    public class SaveArg
    {
        public bool DisplayForm { get; set; }
        public bool EditForm { get; set; }
        public bool NewForm { get; set; }
    }
}
