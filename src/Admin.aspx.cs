/*
 * Admin page where each site's host sitemap settings and the shared index-file options are edited
 * and saved. Page_Load binds one repeater item per site on every request, and fills the index
 * controls from the stored config on first load only. The save handler lets each item's table
 * persist its own hosts, then writes the index options.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using EPiServer.PlugIn;
using EPiServer.UI;
using EPiServer.Security;
using EPiServer.UI.Admin.SiteMgmt;
using Velririx.EPiSiteMap.Data;

namespace Velririx.EPiSiteMap
{
    [GuiPlugIn(DisplayName = "Sitemap Management", 
        Description = "Configure the xml sitemaps which should be generated for a site", 
        Area = PlugInArea.AdminConfigMenu, 
        RequiredAccess=AccessLevel.Administer,
        Url = "~/Modules/Sitemap/Admin.aspx")]
    public partial class Admin : SystemPageBase
    {
        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
            // The master page can only be set during PreInit, so it is assigned here rather than
            // in Page_Load.
            this.MasterPageFile = base.ResolveUrlFromUI("MasterPages/EPiServerUI.master");
            this.SystemMessageContainer.Heading = "Sitemap Management";
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            // The repeater is bound on every request, including postbacks, so its items exist when
            // the save handler looks up their tables.
            SitesRepeater.DataSource = SiteInformationHandler.GetSitesInformation(true);
            SitesRepeater.DataBind();
            // Only on first load, so the values posted by the user are still in the controls when
            // the save handler reads them.
            if (!Page.IsPostBack)
            {
                SiteMapConfig config = SiteMapConfig.GetConfig();
                SiteMapIndexRequired.Checked = config.CreateIndexFile;
                SiteMapIndexFileName.Text = config.SitemapIndexFileName;
            }
        }

        protected void SaveButtonClick(object sender, EventArgs e)
        {
            for (int i = 0; i < SitesRepeater.Items.Count; i++)
            {
                // Items without a SiteHostsTable control are skipped.
                var table = SitesRepeater.Items[i].FindControl("SiteHostsTable") as WebControls.SiteMapTable;
                if(table != null)
                    table.Save();
            }
            // Loading the stored config first keeps its ID, so SaveConfig updates that record
            // instead of adding another.
            var config = SiteMapConfig.GetConfig();
            config.CreateIndexFile = SiteMapIndexRequired.Checked;
            config.SitemapIndexFileName = SiteMapIndexFileName.Text;
            SiteMapConfig.SaveConfig(config);
            SystemMessageContainer.Message = "Configuration Saved.";
        }
    }
}
