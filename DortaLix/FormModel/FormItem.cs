/*
 * Abstract base of every form node: a title and a parent link.
 */
namespace DortaLix.FormModel
{
    public abstract class FormItem
    {
        public string Title { get; set; }

        public FormItem Parent { get; set; }
    }
}
