/*
 * Leaf form item carrying a field's type, required flag, identifiers and current value.
 */
namespace DortaLix.FormModel
{
    public class FormField : FormItem
    {
        public string Type { get; set; }
        public bool Required { get; set; }
        public string Id { get; set; }
        public string InternalName { get; set; }
        public string Value { get; set; }
    }
}
