using System.Collections.Specialized;
using System.Linq;
using EPiServer.Data.Dynamic;
using Velririx.EPiSiteMap.Data;
using Xunit;

namespace Velririx.EPiSiteMap.Tests
{
    public class SiteMapConfigTests
    {
        [Fact]
        public void GetEnabledLanguageSelections_KeepsEnabledBranchesInTheirOrder()
        {
            TestSite.Use();
            var host = new SiteMapHostConfig { Langauges = new[] { "fi", "sv", "en" } };

            // The config lists fi, sv, en, yet en then sv is expected: fi is dropped and the order
            // follows the enabled branches, not the config.
            Assert.Equal(new[] { "en", "sv" }, host.GetEnabledLanguageSelections());
        }

        [Fact]
        public void GetSitesAndHosts_ReturnsOnlyEnabledRecordsOfCurrentHosts()
        {
            TestSite.Use();
            SiteMapHostConfig.Save(new SiteMapHostConfig { Enabled = true, SiteID = "DemoSite", Host = "*", FileName = "all.xml", Langauges = new string[0] });
            SiteMapHostConfig.Save(new SiteMapHostConfig { Enabled = true, SiteID = "DemoSite", Host = "www.example.net", FileName = "net.xml", Langauges = new string[0] });
            SiteMapHostConfig.Save(new SiteMapHostConfig { Enabled = false, SiteID = "DemoSite", Host = "www.example.se", FileName = "sitemap-se.xml", Langauges = new string[0] });
            SiteMapHostConfig.Save(new SiteMapHostConfig { Enabled = true, SiteID = "CampaignSite", Host = "campaign.example.com", FileName = "campaign.xml", Langauges = new[] { "en" } });

            var hosts = SiteMapHostConfig.GetSitesAndHosts().Select(h => h.Host).ToList();

            Assert.Contains("campaign.example.com", hosts);
            Assert.DoesNotContain("*", hosts);
            Assert.DoesNotContain("www.example.net", hosts);
            Assert.DoesNotContain("www.example.se", hosts);
        }

        [Fact]
        public void SaveConfig_UpdatesTheStoredRecordInsteadOfAddingOne()
        {
            var config = SiteMapConfig.GetConfig();
            config.SitemapIndexFileName = "first.xml";
            SiteMapConfig.SaveConfig(config);
            var saved = SiteMapConfig.GetConfig();
            saved.SitemapIndexFileName = "second.xml";

            SiteMapConfig.SaveConfig(saved);

            // LoadAll returns copies of the stored records; one record holding second.xml means
            // the second save replaced the first rather than adding a record beside it.
            var records = DynamicDataStoreFactory.Instance.GetStore(typeof(SiteMapConfig)).LoadAll<SiteMapConfig>().ToList();
            Assert.Single(records);
            Assert.Equal("second.xml", records[0].SitemapIndexFileName);
        }

        [Fact]
        public void Helpers_CoalesceSkipsBlanks_AndAddOrReplaceKeepsOneValue()
        {
            // Coalesce returns the first argument that is neither null nor whitespace, untrimmed,
            // and an empty string when there is none.
            Assert.Equal("a ", Helpers.Coalesce(null, "  ", "a ", "b"));
            Assert.Equal(string.Empty, Helpers.Coalesce(null, ""));
            var query = new NameValueCollection { { "id", "3" }, { "epslanguage", "en" } };

            query.AddOrReplace("epslanguage", "sv");

            // NameValueCollection.Add would leave en,sv under the key; AddOrReplace leaves only
            // the new value.
            Assert.Equal("sv", query["epslanguage"]);
        }
    }
}
