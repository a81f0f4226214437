/*
 * Builds the admin table of sitemap settings: a header row, then one SiteMapTableRow per host of
 * the site in SiteID, and writes the rows back to the dynamic data store on Save. The constructor
 * opens the SiteMapHostConfig store, or creates it if GetStore gives null, and loads the stored
 * entries once. OnLoad and Save both look entries up in that collection by SiteID and host. SiteID
 * must be set before OnLoad, and Save finds rows only after OnLoad has added them.
 */
using Velririx.EPiSiteMap.Data;
using EPiServer.Data.Dynamic;
using EPiServer.DataAbstraction;
using EPiServer.UI.Admin.SiteMgmt;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;

namespace Velririx.EPiSiteMap.WebControls
{
    /// <summary>
    /// Renders a Table of all hosts for the current site and any sitemap configuration we have for them.
    /// </summary>
    public class SiteMapTable : Table
    {
        /// <summary>
        /// The current EPiServer site ID.
        /// </summary>
        public string SiteID { get; set; }

        //All SiteMapHostConfig rows in the Database for all sites, loaded in the constructor and used to load pre-existing configs per host in the OnLoad method.
        private IEnumerable<SiteMapHostConfig> StoreItems { get; set; }
        /// <summary>
        /// Kept from the constructor so Save writes into the same store the entries were loaded
        /// from.
        /// </summary>
        private DynamicDataStore Store { get; set; }

        /// <summary>
        /// Load any data needed to construct the table.
        /// </summary>
        public SiteMapTable()
        {
            //load up any pre-existing configuration data and store it locally.
            //This will be used in the onload to populate the checkboxes with the correct information
            Store = DynamicDataStoreFactory.Instance.GetStore(typeof(SiteMapHostConfig)) ?? DynamicDataStoreFactory.Instance.CreateStore(typeof(SiteMapHostConfig));

            StoreItems = Store.LoadAll<SiteMapHostConfig>();
        }

        /// <summary>
        /// Renders out the table - creates all rows and cells.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(System.EventArgs e)
        {
            // The host list comes from the site information for SiteID, so the property has to be
            // set before the control loads.
            var site = SiteInformationHandler.GetSiteInformation(SiteID, true);

            //Create the tables header row.
            CreateHeaderRow();

            /*
             * for every host, create a table row. 
             * Determine if we have stored config for this host & populate the row if so.
             */
            foreach (var host in site.SiteHosts.OrderBy(item => item.SiteHost))
            {
                //does the store contain data for this host already?
                SiteMapHostConfig config = (from item in StoreItems
                                            where item.SiteID == SiteID
                                            && item.Host == host.SiteHost
                                            select item).FirstOrDefault();

                SiteMapTableRow row;

                // A row built with config also restores the stored values on a first, non-postback
                // load; without it the row shows only the defaults it derives itself.
                if (config != null) //if we have sitemapconfig data yet, pass it to the table row
                {
                    row = new SiteMapTableRow(SiteID, host, config);
                }
                else
                {
                    row = new SiteMapTableRow(SiteID, host);
                }
                //create a row and add it
                Rows.Add(row);
            }

            base.OnLoad(e);
        }

        /// <summary>
        /// Generates the table header row with correct cell
        /// </summary>
        private void CreateHeaderRow()
        {
            var header = new TableRow();
            header.TableSection = TableRowSection.TableHeader;

            header.Cells.Add(new TableHeaderCell() { Text = "Create" });
            header.Cells.Add(new TableHeaderCell() { Text = "Host", Width = new Unit(100, UnitType.Percentage) });

            // Columns come from the same ListEnabled call each SiteMapTableRow makes: Create,
            // Host, one per enabled language, then File name, the order in which rows add their
            // cells. For example, with en and sv enabled there are four columns.
            var languageBranches = LanguageBranch.ListEnabled();

            foreach (var langBranch in languageBranches)
            {
                header.Cells.Add(new TableHeaderCell() { Text = langBranch.LanguageID });
            }

            header.Cells.Add(new TableHeaderCell() { Text = "File name" });

            foreach (TableHeaderCell headerCell in header.Cells)
            {
                // Every cell added above is a TableHeaderCell, so the typed loop reaches all of
                // them and marks each as a column header.
                headerCell.Attributes.Add("scope", "col");
            }

            this.Rows.Add(header);
        }

        /// <summary>
        /// Save the output of the table rows
        /// </summary>
        public void Save()
        {
            //save each row. if it's checked, save it to the dynamic data store
            foreach (TableRow row in Rows)
            {
                // The header row is a plain TableRow, so the cast gives null and it is skipped.
                var typedRow = row as SiteMapTableRow;
                if (typedRow != null)
                {
                    //does the store contain data for this host already?
                    SiteMapHostConfig config = (from item in StoreItems
                                                where item.SiteID == SiteID
                                                && item.Host == typedRow.HostSettings.SiteHost
                                                select item).FirstOrDefault();
                    //if not, create it
                    if (config == null) config = new SiteMapHostConfig();

                    //populate the config and save it
                    config.Enabled = typedRow.SitemapEnabledCheckbox.Checked; //overall sitemap enabled state for this host

                    // SiteID and Host are the fields the lookups match on, so the saved entry is
                    // found again for this host on the next load.
                    config.SiteID = SiteID;
                    config.Host = typedRow.HostSettings.SiteHost;
                    config.FileName = typedRow.FileNameTextBox.Text;
                    // Only boxes that are both checked and enabled are stored. That leaves out the
                    // host's default language and languages taken by another host, since those
                    // boxes are disabled. For example, with en as default and sv ticked, the array
                    // is just sv.
                    config.Langauges = (from item in typedRow.LanguageCheckBoxes
                                        where item.Checked && item.Enabled
                                        select item.Value).ToArray();

                    // Each host row is saved whether or not its Create box is ticked, so unticking
                    // stores Enabled as false rather than removing the entry.
                    Store.Save(config);
                }
            }
        }

    }
}
