/*
 * Runs SitemapJob end to end against the site data that TestSite copies into a temporary folder.
 * Each test calls TestSite.Use first, so the job reads and writes in that folder. Tests save host
 * records and config through the data classes, call Execute, then read back the XML files the job
 * wrote. The first test checks the per-host files, the index file, the status messages and the
 * stored host records. The second checks the output when a loaded assembly cannot list its types,
 * and the third runs the page filters directly on a collection.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.Filters;
using Velririx.EPiSiteMap.Data;
using Velririx.EPiSiteMap.Filters;
using Xunit;

namespace Velririx.EPiSiteMap.Tests
{
    public class SitemapJobTests
    {
        /// <summary>
        /// Sitemap protocol namespace: every element in the generated files is looked up with it,
        /// so a bare name such as "url" would match nothing.
        /// </summary>
        private static readonly XNamespace ns = "http://www.sitemaps.org/schemas/sitemap/0.9";

        [Fact]
        public void Execute_WritesHostSitemapsAndIndex_AndUpdatesHostRecords()
        {
            string dir = TestSite.Use();
            SiteMapHostConfig.Save(new SiteMapHostConfig { Enabled = true, SiteID = "DemoSite", Host = "www.example.com", FileName = "sitemap-com.xml", Langauges = new[] { "sv" } });
            SiteMapHostConfig.Save(new SiteMapHostConfig { Enabled = true, SiteID = "CampaignSite", Host = "campaign.example.com", FileName = "campaign.xml", Langauges = new[] { "en" } });
            // A disabled host: the two status messages, the count of 2 and the two index entries
            // show it yields no file.
            SiteMapHostConfig.Save(new SiteMapHostConfig { Enabled = false, SiteID = "DemoSite", Host = "www.example.se", FileName = "sitemap-se.xml", Langauges = new string[0] });
            var config = SiteMapConfig.GetConfig();
            config.CreateIndexFile = true;
            // The name has a leading slash, yet the index is still read from the folder root
            // below.
            config.SitemapIndexFileName = "/sitemap-index.xml";
            SiteMapConfig.SaveConfig(config);
            var job = new SitemapJob();
            var statuses = new List<string>();
            // Collecting each message in a list keeps the order in which hosts were processed.
            job.StatusChanged += statuses.Add;

            string result = job.Execute();

            // Only the two enabled hosts count toward this number.
            Assert.Equal("2 sitemap file(s) created.", result);
            Assert.Equal(new[] { "Creating sitemap for (DemoSite) www.example.com", "Creating sitemap for (CampaignSite) campaign.example.com" }, statuses);
            var urls = XDocument.Load(Path.Combine(dir, "sitemap-com.xml")).Root.Elements(ns + "url").ToList();
            // Seven entries across the unprefixed and /sv/ paths, with each group ending at its
            // start page; the same seven are stored as NumberOfEntries below.
            Assert.Equal(new[] { "http://www.example.com/about/", "http://www.example.com/about/team/", "http://www.example.com/",
                                 "http://www.example.com/sv/om-oss/", "http://www.example.com/sv/om-oss/vart-team/", "http://www.example.com/sv/nyheter/", "http://www.example.com/sv/" },
                         urls.Select(u => (string)u.Element(ns + "loc")));
            // Only the first three entries are checked, and the start page is the one with 1.0.
            Assert.Equal(new[] { "0.9", "0.8", "1.0" }, urls.Take(3).Select(u => (string)u.Element(ns + "priority")));
            // StartsWith checks only the date and time, so any offset or fraction that follows
            // does not matter.
            Assert.StartsWith("2026-12-02T10:00:00", (string)urls[0].Element(ns + "lastmod"));
            Assert.Equal("daily", (string)urls[0].Element(ns + "changefreq"));
            Assert.Equal(new[] { "http://campaign.example.com/en/offer/", "http://campaign.example.com/en/" },
                         XDocument.Load(Path.Combine(dir, "campaign.xml")).Root.Elements(ns + "url").Select(u => (string)u.Element(ns + "loc")));
            // The index lists each host's file as the host joined with its file name, in the order
            // the hosts were saved.
            Assert.Equal(new[] { "http://www.example.com/sitemap-com.xml", "http://campaign.example.com/campaign.xml" },
                         XDocument.Load(Path.Combine(dir, "sitemap-index.xml")).Root.Elements(ns + "sitemap").Select(s => (string)s.Element(ns + "loc")));
            var stored = SiteMapHostConfig.GetSitesAndHosts().Single(h => h.Host == "www.example.com");
            Assert.Equal(7, stored.NumberOfEntries);
            // Only checks that a creation time was recorded, not its value.
            Assert.NotEqual(default(System.DateTime), stored.LastCreated);
        }

        [Fact]
        public void Execute_StillFindsFilters_WhenALoadedAssemblyLacksADependency()
        {
            string dir = TestSite.Use();
            // Builds two assemblies on disk, with Broken deriving from a class in Missing.
            var compiler = new Microsoft.CSharp.CSharpCodeProvider();
            string missing = Path.Combine(dir, "Missing.dll");
            compiler.CompileAssemblyFromSource(new CompilerParameters { OutputAssembly = missing }, "public class Missing {}");
            var broken = new CompilerParameters(new[] { missing }, Path.Combine(dir, "Broken.dll"));
            Assert.Empty(compiler.CompileAssemblyFromSource(broken, "public class Broken : Missing {}").Errors);
            // Deleting Missing after Broken compiles leaves Broken with a base type that cannot be
            // resolved.
            File.Delete(missing);
            // Loading Broken into the process makes GetTypes throw, and the assembly stays loaded
            // while the job runs.
            Assert.Throws<ReflectionTypeLoadException>(() => Assembly.LoadFile(Path.Combine(dir, "Broken.dll")).GetTypes());
            SiteMapHostConfig.Save(new SiteMapHostConfig { Enabled = true, SiteID = "DemoSite", Host = "www.example.com", FileName = "sitemap-com.xml", Langauges = new string[0] });

            new SitemapJob().Execute();
            // With no languages configured, the three entries match the unprefixed group from the
            // first test.
            Assert.Equal(3, XDocument.Load(Path.Combine(dir, "sitemap-com.xml")).Root.Elements(ns + "url").Count());
        }

        [Fact]
        public void Filters_LeaveOutPagesWithoutTemplate_ShortcutsAndExternalLinks_AndPagesHiddenFromVisitors()
        {
            TestSite.Use();
            var pages = new PageDataCollection();
            // Five English pages go in, and only page 3 is expected to remain.
            foreach (int id in new[] { 3, 5, 6, 7, 8 })
                pages.Add(DataFactory.Instance.GetPage(new PageReference(id), new LanguageSelector("en")));

            // Each filter removes pages from the same collection in place, one filter after
            // another.
            foreach (var filter in new PageFilterBase[] { new FilterContainerPages(), new FilterPagesByLinkType(), new FilterPublicAccess() })
                filter.Filter(pages);

            Assert.Equal(new[] { 3 }, pages.Select(p => p.PageLink.ID));
            // Page 6 is also checked one page at a time through the IContent overload.
            Assert.True(new FilterPagesByLinkType().ShouldFilter((IContent)DataFactory.Instance.GetPage(new PageReference(6), new LanguageSelector("en"))));
        }
    }
}
