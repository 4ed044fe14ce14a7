/*
 * Holds a form and its Id, which is copied at construction, so setting Form later leaves Id
 * unchanged.
 */
namespace DortaLix.Model
{
    class FormReference
    {
        internal FormReference(FormInfo form)
        {
            Form = form;
            Id = form.Id;
        }
        internal FormInfo Form { get; set; }
        internal string Id { get; set; }

    }
}
