// Stand-in for EPiServer CMS's site and host settings, read from the site data file.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace EPiServer.UI.Admin.SiteMgmt
{
    public class HostSetting
    {
        public string SiteHost { get; set; }
        /// <summary>The host's default language, or empty.</summary>
        public string Language { get; set; }
    }

    public class SiteInformation
    {
        public string SiteId { get; set; }
        public int StartPageId { get; set; }
        public List<HostSetting> SiteHosts { get; set; }
    }

    public static class SiteInformationHandler
    {
        public static IEnumerable<SiteInformation> GetSitesInformation(bool includeHosts)
        {
            return SiteData.Load().Element("sites").Elements("site").Select(site => new SiteInformation
            {
                SiteId = (string)site.Attribute("id"),
                StartPageId = (int)site.Attribute("startPage"),
                SiteHosts = site.Elements("host").Select(host => new HostSetting
                {
                    SiteHost = (string)host.Attribute("name"),
                    Language = (string)host.Attribute("language") ?? string.Empty
                }).ToList()
            }).ToList();
        }

        public static SiteInformation GetSiteInformation(string siteId, bool includeHosts)
        {
            return GetSitesInformation(includeHosts).FirstOrDefault(site => site.SiteId == siteId);
        }
    }
}

namespace EPiServer.Framework.Initialization
{
    public class SiteMappingConfiguration
    {
        private static readonly SiteMappingConfiguration instance = new SiteMappingConfiguration();

        public static SiteMappingConfiguration Instance
        {
            get { return instance; }
        }

        /// <summary>Host name to language pairs of the site's hosts that have a language.</summary>
        public IEnumerable<KeyValuePair<string, string>> HostToLanguageMapForSite(string siteId)
        {
            return EPiServer.UI.Admin.SiteMgmt.SiteInformationHandler.GetSiteInformation(siteId, true).SiteHosts
                .Where(host => host.Language != string.Empty)
                .Select(host => new KeyValuePair<string, string>(host.SiteHost, host.Language)).ToList();
        }
    }
}

namespace EPiServer.DataAbstraction
{
    public class LanguageBranch
    {
        public string LanguageID { get; set; }
        public string CurrentUrlSegment { get; set; }

        private static List<LanguageBranch> List(System.Func<XElement, bool> where)
        {
            return SiteData.Load().Element("languages").Elements("language").Where(where)
                .Select(l => new LanguageBranch { LanguageID = (string)l.Attribute("id"), CurrentUrlSegment = (string)l.Attribute("segment") }).ToList();
        }

        /// <summary>The enabled languages, in the site data file's order.</summary>
        public static List<LanguageBranch> ListEnabled()
        {
            // A language whose enabled attribute is missing counts as enabled.
            return List(l => (bool?)l.Attribute("enabled") ?? true);
        }

        public static LanguageBranch Load(string languageId)
        {
            // Gives null for an id the file does not list.
            return List(l => (string)l.Attribute("id") == languageId).FirstOrDefault();
        }
    }
}
