namespace Velririx.EPiSiteMap
{
    public partial class Admin
    {
        protected global::System.Web.UI.WebControls.Repeater SitesRepeater;
        protected global::System.Web.UI.WebControls.CheckBox SiteMapIndexRequired;
        protected global::System.Web.UI.WebControls.Label SiteMapIndexFileNameLabel;
        protected global::System.Web.UI.WebControls.TextBox SiteMapIndexFileName;
        protected global::EPiServer.UI.WebControls.ToolButton ApplyButton;
    }
}
