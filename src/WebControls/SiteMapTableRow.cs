/*
 * Builds one table row for a single host: a Create checkbox, the host name, one checkbox per
 * enabled language and a file name box. OnInit creates the controls and OnLoad fills and places
 * them, so the row must be initialised before it loads. A language box is locked when the language
 * is this host's default or another host's default, and every input is locked for the wildcard
 * host. On a first, non-postback load, stored settings given to the constructor are copied into
 * the inputs, and SiteMapTable.Save reads the public controls back.
 */
using Velririx.EPiSiteMap.Data;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Initialization;
using EPiServer.UI.Admin.SiteMgmt;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;

namespace Velririx.EPiSiteMap.WebControls
{
    public class SiteMapTableRow : TableRow
    {
        public string SiteId { get; set; }
        public HostSetting HostSettings { get; set; }
        /// <summary>
        /// Null when the host has no stored entry, in which case OnLoad restores nothing.
        /// </summary>
        public SiteMapHostConfig SitemapHostData { get; set; }
        //Start declarations for table cells
        protected TableCell SitemapEnabledCell;
        protected TableCell HostCell;
        protected List<TableCell> LanguageCells;
        protected TableCell FileNameCell;
        protected TableCell LastCreatedCell;

        /// <summary>
        /// Public so SiteMapTable.Save can read the user's choices from these controls.
        /// </summary>
        public CheckBox SitemapEnabledCheckbox;
        /// <summary>
        /// Each box's Value holds a LanguageID, which Save stores and the restore loop matches on.
        /// </summary>
        public List<CheckBoxValue> LanguageCheckBoxes;
        public TextBox FileNameTextBox;
        //end declarations


        public SiteMapTableRow(string siteId, HostSetting data)
        {
            this.SiteId = siteId;
            this.HostSettings = data;
        }

        public SiteMapTableRow(string siteId, HostSetting data, SiteMapHostConfig sitemapHostConfigData)
        {
            this.SiteId = siteId;
            this.HostSettings = data;
            this.SitemapHostData = sitemapHostConfigData;
        }


        protected override void OnInit(System.EventArgs e)
        {
            /* 
             * initialize the protected members
             * This lets the EditSiteControl access them for writing out the control output.
             */
            this.SitemapEnabledCell = new TableCell();
            this.HostCell = new TableCell();
            this.LanguageCells = new List<TableCell>();
            this.FileNameCell = new TableCell();
            this.SitemapEnabledCheckbox = new CheckBox();
            this.LanguageCheckBoxes = new List<CheckBoxValue>();
            this.FileNameTextBox = new TextBox();

            base.OnInit(e);
        }

        protected override void OnLoad(System.EventArgs e)
        {
            //fill out the table cells with the correct controls and values
            SitemapEnabledCell.Controls.Add(SitemapEnabledCheckbox);
            this.HostCell.Text = HostSettings.SiteHost;

            // Each row builds its own boxes from the enabled language list, in the same order as
            // the header columns.
            foreach (LanguageBranch language in LanguageBranch.ListEnabled())
            {
                var cbox = new CheckBoxValue()
                {
                    Value = language.LanguageID
                };
                LanguageCheckBoxes.Add(cbox);

                //adjust the checkbox to account for the default language value for this host
                if (HostSettings.Language == language.LanguageID)
                {
                    // The host's default language is shown ticked but locked, and because the box
                    // is disabled, Save leaves it out.
                    cbox.Checked = true;
                    cbox.Enabled = false;
                    cbox.ToolTip = string.Format("Language '{0}' is the default culture for this host and will be automatically included.", language.LanguageID);
                }

                #region do we host this language under another host ?
                //check the HTLS for this sites hosts to see if the current Langauge is supported for another.
                //find the host
                KeyValuePair<string, string> Host = (from kvp in SiteMappingConfiguration.Instance.HostToLanguageMapForSite(SiteId)
                                                     where kvp.Value != HostSettings.Language //ensure the hosttolanguage data is not for our current language - we don't want to find ourselves
                                                     where kvp.Value == language.LanguageID //we at least know the language is the same, now we need the host
                                                     select kvp).FirstOrDefault();

                // When no other host uses this language, FirstOrDefault yields a default pair with
                // a null Key. Pairs whose value is this host's own default are filtered out, so
                // this branch never overrides the one above. For example, if host b.se has default
                // sv, the sv box on every other host's row is unticked, locked and names b.se.
                if (Host.Key != null)
                {
                    //lastly, there is another host that we want to render output to
                    //disable this option, since we'll generate both that host's sitemap and this host's mapping.

                    cbox.Checked = false;
                    cbox.Enabled = false;
                    cbox.ToolTip = string.Format("Language '{0}' is used as the default culture for host {1}. Links for pages in this language will be included in the sitemap for that host.", language.LanguageID, Host.Key);
                }
                #endregion

                // Each language box gets its own cell, collected so the cells can be added in
                // order below.
                var langCell = new TableCell();
                LanguageCells.Add(langCell);
                langCell.Controls.Add(cbox);
            }
            this.FileNameCell.Controls.Add(this.FileNameTextBox);

            // The cell order must match the header built by SiteMapTable: Create, Host, languages,
            // then File name.
            Cells.Add(SitemapEnabledCell);
            Cells.Add(this.HostCell);
            Cells.AddRange(this.LanguageCells.ToArray());
            Cells.Add(FileNameCell);

            //special handling if this row is the wildcard host and not the host that we want to output.
            if (HostSettings.SiteHost == "*")
            {
                // For the wildcard host every input is locked, though its cells are still
                // rendered.
                SitemapEnabledCheckbox.Enabled = false;
                SitemapEnabledCheckbox.ToolTip = "Cannot create sitemaps for wildcard hosts.";

                foreach (CheckBoxValue cbx in LanguageCheckBoxes)
                {
                    cbx.Enabled = false;
                }

                FileNameTextBox.Enabled = false;
            }


            //if this is not a postback and we have sitemap data handled to this table row, populate it all.
            if (this.Page.IsPostBack == false && SitemapHostData != null)
            {
                // Restoring only on the first load leaves posted values in place after a postback,
                // so the user's edits are not overwritten before Save reads them.
                this.SitemapEnabledCheckbox.Checked = SitemapHostData.Enabled;

                this.FileNameTextBox.Text = SitemapHostData.FileName;

                foreach (string langauge in SitemapHostData.Langauges)
                {
                    // Only enabled boxes get ticked, so a stored language that is now a default or
                    // belongs to another host stays as set above. A language that is no longer
                    // enabled has no box and is ignored.
                    var item = (from lcboxes in LanguageCheckBoxes
                                where lcboxes.Value == langauge && lcboxes.Enabled
                                select lcboxes).FirstOrDefault();
                    if (item != null)
                    {
                        item.Checked = true;
                    }
                }
            }

            base.OnLoad(e);
        }
    }
}
