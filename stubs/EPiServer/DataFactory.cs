// Stand-in for EPiServer CMS's page repository, URL builder and application globals; pages and sites
// come from the site data file under Global.BaseDirectory.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using EPiServer.Core;
using EPiServer.Web;

namespace EPiServer
{
    public class DataFactory
    {
        private static readonly DataFactory instance = new DataFactory();

        public static DataFactory Instance
        {
            get { return instance; }
        }

        /// <summary>The versions in languageBranch of the pages below start that meet every required criterion.</summary>
        public PageDataCollection FindPagesWithCriteria(PageReference start, PropertyCriteriaCollection criterias, string languageBranch)
        {
            var pages = SiteData.Pages();
            var result = new PageDataCollection();
            foreach (var record in pages)
            {
                var parent = pages.FirstOrDefault(p => p.Id == record.Parent);
                while (parent != null && parent.Id != start.ID)
                    parent = pages.FirstOrDefault(p => p.Id == parent.Parent);
                var version = record.Version(languageBranch);
                if (parent == null || version == null)
                    continue;
                var page = record.ToPage(version);
                // Only required criteria count, and each must be PageLanguageBranch equal to the
                // page's branch, so any other required criterion drops every page, whereas
                // EPiServer matches criteria against any page property.
                if (criterias.Where(c => c.Required).All(c => c.Name == "PageLanguageBranch" && c.Value == page.LanguageBranch))
                    result.Add(page);
            }
            return result;
        }

        /// <summary>The page's version in the selected language, or null.</summary>
        public PageData GetPage(PageReference pageLink, LanguageSelector selector)
        {
            var record = SiteData.Page(pageLink.ID);
            var version = record == null ? null : record.Version(selector.Language);
            return version == null ? null : record.ToPage(version);
        }

        /// <summary>The content's first version.</summary>
        public T Get<T>(PageReference contentLink) where T : IContent
        {
            var record = SiteData.Page(contentLink.ID);
            return (T)(IContent)record.ToPage(record.Versions[0]);
        }
    }

    public class UrlBuilder
    {
        private readonly string authority;

        public UrlBuilder(string url)
        {
            int start = url.IndexOf("://", StringComparison.Ordinal);
            int pathStart = start < 0 ? 0 : url.IndexOf('/', start + 3);
            if (pathStart < 0)
                pathStart = url.Length;
            authority = url.Substring(0, pathStart);
            string rest = url.Substring(pathStart);
            int query = rest.IndexOf('?');
            Path = query < 0 ? rest : rest.Substring(0, query);
            QueryCollection = HttpUtility.ParseQueryString(query < 0 ? string.Empty : rest.Substring(query + 1));
        }

        public string Path { get; set; }
        public NameValueCollection QueryCollection { get; private set; }

        /// <summary>The query with its leading ?, or empty.</summary>
        public string Query
        {
            get
            {
                var pairs = QueryCollection.AllKeys.Select(key => HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(QueryCollection[key]));
                return QueryCollection.Count == 0 ? string.Empty : "?" + string.Join("&", pairs);
            }
        }

        public override string ToString()
        {
            return authority + Path + Query;
        }
    }

    public class Global
    {
        private static readonly UrlRewriteProvider urlRewriteProvider = new UrlRewriteProvider();

        static Global()
        {
            BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>The site's physical root; a test points it at its own folder.</summary>
        public static string BaseDirectory { get; set; }

        public static UrlRewriteProvider UrlRewriteProvider
        {
            get { return urlRewriteProvider; }
        }
    }
}

namespace EPiServer.Web
{
    public class UrlRewriteProvider
    {
        /// <summary>
        /// Always true here; in EPiServer it follows the site's URL rewriting configuration.
        /// </summary>
        public static bool IsFurlEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Rewrites url in place to /{language segment}/{segments of the page's ancestors below the
        /// start page and of the page}/, dropping the id and epslanguage query values.
        /// </summary>
        public bool ConvertToExternal(UrlBuilder url, object pageLink, System.Text.Encoding encoding)
        {
            string language = url.QueryCollection["epslanguage"];
            var startPages = EPiServer.UI.Admin.SiteMgmt.SiteInformationHandler.GetSitesInformation(true).Select(site => site.StartPageId).ToList();
            string path = "/";
            var record = SiteData.Page(((PageReference)pageLink).ID);
            while (record != null && !startPages.Contains(record.Id))
            {
                var version = record.Version(language) ?? record.Versions[0];
                path = "/" + (string)version.Attribute("segment") + path;
                record = SiteData.Page(record.Parent);
            }
            url.Path = "/" + EPiServer.DataAbstraction.LanguageBranch.Load(language).CurrentUrlSegment + path;
            url.QueryCollection.Remove("id");
            url.QueryCollection.Remove("epslanguage");
            // The encoding argument is ignored and true is always returned, whereas EPiServer
            // returns false when it cannot convert the URL.
            return true;
        }
    }
}
