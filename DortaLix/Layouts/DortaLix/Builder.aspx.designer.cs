namespace DortaLix.Layouts.DortaLix
{

    public partial class Builder
    {
        protected global::System.Web.UI.WebControls.HiddenField render;

        protected global::System.Web.UI.WebControls.HiddenField jsonForm;

        protected global::System.Web.UI.WebControls.HiddenField selectedForm;

        protected global::System.Web.UI.WebControls.HiddenField settings;

        protected global::System.Web.UI.WebControls.HiddenField importData;

        protected global::System.Web.UI.WebControls.PlaceHolder License;

        protected global::System.Web.UI.WebControls.PlaceHolder MainBuilder;
    }
}
