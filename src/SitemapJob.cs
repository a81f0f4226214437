/*
 * Scheduled job that writes one XML sitemap per enabled host and, when configured, an index file
 * that lists them. For each host it collects pages under the site's start page, first for the
 * host's own language and then for the host's enabled languages. Every discovered sitemap filter
 * runs over those pages. Each remaining page becomes a url entry with its location, last-modified
 * time, a fixed daily change frequency and a depth-based priority. Each host's result updates its
 * stored record, and the collected results feed the index file, which is why the index is written
 * last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EPiServer.PlugIn;
using EPiServer.BaseLibrary.Scheduling;
using EPiServer.Core;
using System.Web;
using EPiServer;
using EPiServer.Security;
using Velririx.EPiSiteMap.Filters;
using Velririx.EPiSiteMap.Data;
using EPiServer.UI.Admin.SiteMgmt;
using System.Xml;
using EPiServer.DataAbstraction;
using EPiServer.Filters;
using System.Security.Principal;
using System.Globalization;
using EPiServer.Web;


namespace Velririx.EPiSiteMap
{
    [ScheduledPlugIn(DisplayName = "Sitemap")]
    public class SitemapJob : JobBase
    {
        /// <summary>
        /// Concatenates the per-language results in the order given, so pages for earlier languages
        /// come first.
        /// </summary>
        private PageDataCollection GetAllPages(PageReference startPage, string[] languages)
        {
            PageDataCollection ret = new PageDataCollection();
            foreach (var lang in languages)
            {
                ret.Add(GetAllPagesforLanguage(startPage, lang));
            }
            return ret;
        }

        private PageDataCollection GetAllPagesforLanguage(PageReference startPage, string language)
        {
            PageDataCollection ret = new PageDataCollection();
            
            // The search is restricted to pages whose language branch equals the requested
            // language, and the same language is passed so the returned versions are in it.
            PropertyCriteriaCollection criterias = new PropertyCriteriaCollection();
            PropertyCriteria langBranchCriteria = new PropertyCriteria();
            langBranchCriteria.Name = "PageLanguageBranch";
            langBranchCriteria.Required = true;
            langBranchCriteria.Type = EPiServer.Core.PropertyDataType.String;
            langBranchCriteria.Value = language;
            criterias.Add(langBranchCriteria);
            ret.Add(DataFactory.Instance.FindPagesWithCriteria(startPage, criterias, language));

            //Include the start page
            PageData p = DataFactory.Instance.GetPage(startPage, new LanguageSelector(language));
            // The start page is appended after the search results; only a non-null page is added.
            if (p != null)
                ret.Add(p);
            return ret;
        }
        private PageDataCollection FilterPages(PageDataCollection pages)
        {
            // Each filter works on the same collection in place, so later filters see only what
            // earlier ones kept.
            var filters = FilterLocator.GetSitemapFilters();
            foreach (var filter in filters)
                filter.Filter(pages);
            return pages;
        }
        private bool CreateSitemap(SiteMapHostConfig hostConfig, out SiteMapResult result)
        {
            //Get the primary language for the host
            var hostSetting = SiteInformationHandler.GetSiteInformation(hostConfig.SiteID,false).SiteHosts.FirstOrDefault(h => h.SiteHost == hostConfig.Host);
            // hostSetting is the site's host entry whose name equals the configured host; its
            // language and name drive URL building below, and the start page is shared by every
            // host of the site.
            int startPageId = SiteInformationHandler.GetSiteInformation(hostConfig.SiteID, false).StartPageId;
            PageReference startPage = new PageReference(startPageId);
         
            ////All pages for language added first
            PageDataCollection pages = new PageDataCollection();
            // Pages in the host's own language are gathered first when it has one; pages for the
            // enabled language list are appended after them.
            if (!string.IsNullOrEmpty(hostSetting.Language))
            {
                pages.Add(GetAllPages(startPage, new string[] { hostSetting.Language }));
            }
            pages.Add(GetAllPages(startPage, hostConfig.GetEnabledLanguageSelections()));
            pages = FilterPages(pages);
            XmlDocument doc = new XmlDocument();
            XmlNode docNode = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.AppendChild(docNode);
            XmlNode parent = doc.CreateElement("urlset");
            XmlAttribute attr = doc.CreateAttribute("xmlns");
            attr.Value = "http://www.sitemaps.org/schemas/sitemap/0.9";
            parent.Attributes.Append(attr);
            doc.AppendChild(parent);
            int pageCount = 0;
            foreach(var page in pages)
            {
                string url = GetFriendlyUrl(page, hostSetting);
                // A comment with page name, ID and language branch is placed inside each url
                // element ahead of loc, to identify the page when reading the file.
                XmlComment comment = doc.CreateComment(string.Format("{0} ({1}) - {2}",page.PageName,page.PageLink.ID,page.LanguageBranch));
                XmlNode node = doc.CreateElement("url");
               
                XmlNode loc = doc.CreateElement("loc");
                XmlNode locText = doc.CreateTextNode(url);
                node.AppendChild(comment);
                loc.AppendChild(locText);
                node.AppendChild(loc);
                //Last Modified
                XmlNode lastMod = doc.CreateElement("lastmod");
                // Saved is the page's last save time, written in the sitemap date format held in
                // sTimeFormat.
                lastMod.AppendChild(doc.CreateTextNode(page.Saved.ToString(sTimeFormat)));
                node.AppendChild(lastMod);
                //Change Frequency
                XmlNode changeFreqNode = doc.CreateElement("changefreq");
                changeFreqNode.AppendChild(doc.CreateTextNode("daily"));
                node.AppendChild(changeFreqNode);
                //Priority
                XmlNode priorityNode = doc.CreateElement("priority");
                // Formatted with en-US so the decimal separator is always a dot, for example 0.8,
                // whatever the server culture.
                priorityNode.AppendChild(doc.CreateTextNode(GetPriority(url).ToString("0.0",CultureInfo.CreateSpecificCulture("en-US"))));
                node.AppendChild(priorityNode);

                parent.AppendChild(node);
                pageCount++;

            }

            // The file goes to the configured path under the application's base directory, while
            // the result keeps the configured name so the index can build its URL from it.
            string file = ResolveUrl(hostConfig.FileName);
            doc.Save(file);
            // Created is taken after saving and becomes this file's lastmod in the index.
            result = new SiteMapResult() { Host = hostConfig.Host, NumberOfPages = pageCount, Created = DateTime.Now, Files = new string[] { hostConfig.FileName } };
            return true;
        }
        private void CreateSitemapIndexFile(string indexFileName, List<SiteMapResult> sitemaps)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode docNode = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.AppendChild(docNode);
            XmlNode parent = doc.CreateElement("sitemapindex");
            XmlAttribute attr = doc.CreateAttribute("xmlns"); 
            attr.Value = "http://www.sitemaps.org/schemas/sitemap/0.9";
            parent.Attributes.Append(attr);
            doc.AppendChild(parent);

            foreach (var site in sitemaps)
            {
                foreach (var file in site.Files)
                {
                    XmlNode node = doc.CreateElement("sitemap");
                    // Each entry joins the scheme http, the stored host name and the configured
                    // file name, without its leading slash, with slashes.
                    string locText = string.Format("{0}://{1}/{2}", "http", site.Host, file.TrimStart('/'));
                    XmlNode loc = doc.CreateElement("loc");
                    loc.AppendChild(doc.CreateTextNode(locText));
                    XmlNode lastMod = doc.CreateElement("lastmod");
                    lastMod.AppendChild(doc.CreateTextNode(site.Created.ToString(sTimeFormat)));
                    node.AppendChild(loc);
                    node.AppendChild(lastMod);
                    parent.AppendChild(node);
                }
            }
            string indexFile = ResolveUrl(indexFileName);
            doc.Save(indexFile);
        }

        private string GetFriendlyUrl(PageData page, HostSetting host)
        {
            string ret = string.Empty;
            // For a page of this site the link URL is cut down to path and query, and the page's
            // language branch is then forced into the epslanguage query value so the rewrite
            // builds the URL for that language.
            UrlBuilder pageLinkUrl = new UrlBuilder(page.LinkURL);
            string pageLink = pageLinkUrl.Path + pageLinkUrl.Query;
            if (page.LinkType != PageShortcutType.External)
            {
                UrlBuilder builder = new UrlBuilder(pageLink);
                Helpers.AddOrReplace(builder.QueryCollection, "epslanguage", page.LanguageBranch);
                //This is a really ugly hack to force the Vpp FURL/friendly url provider to output the correct host name based on the host header value
                if (HttpContext.Current != null
                    && HttpContext.Current.Request.Headers["host"] != host.SiteHost)
                {
                    HttpContext.Current.Request.Headers["host"] = host.SiteHost;
                }

                //Rewrite the URL according to friendly url
                if (UrlRewriteProvider.IsFurlEnabled)
                    Global.UrlRewriteProvider.ConvertToExternal(builder, page.PageLink, System.Text.Encoding.UTF8);

                //Remove the locale language from the URL if this is using the default language (ie. en, instead of en-gb)
                if(page.LanguageID == host.Language)
                {
                    // Example: with host language en whose URL segment is en, a path starting
                    // /en/about/ becomes /about/; pages in other languages keep their segment.
                    string removeLang = "/" + LanguageBranch.Load(host.Language).CurrentUrlSegment + "/";
                    if (builder.Path.StartsWith(removeLang))
                        builder.Path = "/" + builder.Path.Remove(0, removeLang.Length);
                }
                
                // The absolute URL always uses http and the host's name, followed by the rewritten
                // path and query.
                ret = "http://" + host.SiteHost + builder.ToString();
            }
            else
            {
                //Its an external URL, kept whole with its scheme and host
                ret = pageLinkUrl.ToString();
                
            }
            return ret;
        }
        /// <summary>
        /// Local time with its UTC offset as +hh:mm, a literal T between date and time, matching
        /// the sitemap lastmod format.
        /// </summary>
        string sTimeFormat = "yyyy-MM-ddTHH:mm:sszzz";
  

        private string ResolveUrl(string path)
        {
            string PhysicalPath = path;
            // Example: /maps/site.xml becomes maps\site.xml under Global.BaseDirectory; the
            // leading slash is dropped so Path.Combine does not treat the path as rooted.
            if (path.StartsWith("/"))
            {
                PhysicalPath = path.Substring(1);
            }
            //Replace the slashes with backslashes
            PhysicalPath = PhysicalPath.Replace('/', '\\');
            //Add the root physical path
            PhysicalPath = System.IO.Path.Combine(Global.BaseDirectory,PhysicalPath);
            return PhysicalPath;
        }
        private double GetPriority(string url)
        {
            
            // Depth is the number of path segments after the root. A root URL gives 1.0, a path
            // such as /a/b/ gives 0.8, and anything five or more levels deep is held at 0.5.
            Uri uri = new Uri(url);
            int levels = uri.Segments.Count()-1;
            double priority = Math.Max(1-levels/10d,0.5d);
            return priority;
        }
        public override string Execute()
        {
            int totalFiles = 0;
            List<SiteMapResult> results = new List<SiteMapResult>();
            SiteMapResult r;
            // Hosts come only from enabled configurations matching a current site host; each
            // record is saved back with its creation time and entry count before the next host
            // starts.
            foreach (var host in SiteMapHostConfig.GetSitesAndHosts())
            {
                OnStatusChanged(string.Format("Creating sitemap for ({0}) {1}",host.SiteID,host.Host));
                CreateSitemap(host,out r);
                host.LastCreated = DateTime.Now;
                host.NumberOfEntries = r.NumberOfPages;
                // Each result lists one file, so this counts one per host.
                totalFiles+=r.Files.Length;
                results.Add(r);
                SiteMapHostConfig.Save(host);
            }
            var config = SiteMapConfig.GetConfig();
            // The index is built from this run's results only, after every host file has been
            // written.
            if (config.CreateIndexFile)
            {
                CreateSitemapIndexFile(config.SitemapIndexFileName, results);
            }
            return string.Format("{0} sitemap file(s) created.",totalFiles);
            
        }
    }
    public struct SiteMapResult
    {
        public DateTime Created { get; set; }
        public string Host { get; set; }
        public int NumberOfPages { get; set; }
        public string[] Files { get; set; }
    }
}
