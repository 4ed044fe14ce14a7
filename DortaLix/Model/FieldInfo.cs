/*
 * Flat field description holding the same data as FormField, without Value or Parent.
 */
namespace DortaLix.Model
{
    public class FieldInfo
    {
        public string Title { get; set; }
        public string Type { get; set; }
        public bool Required { get; set; }
        public string Id { get; set; }
        public string InternalName { get; set; }
    }
}
