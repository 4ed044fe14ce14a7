/*
 * Save payload: the form as a JSON string plus its settings.
 */
namespace DortaLix.Model
{
    public class SaveData
    {
        public string JSONForm { get; set; }
        public FormSettingsV0 Settings { get; set; }
    }
}
