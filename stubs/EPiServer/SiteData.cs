// Stand-in for EPiServer CMS's database: reads languages, sites and pages from the site data file
// App_Data/SiteData.xml under Global.BaseDirectory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EPiServer.Core;
using EPiServer.Security;

namespace EPiServer
{
    internal class PageRecord
    {
        public int Id;
        public int Parent;
        public PageShortcutType LinkType;
        public bool HasTemplate;
        public Dictionary<string, AccessLevel> Readers;
        public List<XElement> Versions;

        public XElement Version(string language)
        {
            return Versions.FirstOrDefault(v => (string)v.Attribute("language") == language);
        }

        public PageData ToPage(XElement version)
        {
            string language = (string)version.Attribute("language");
            return new PageData
            {
                PageLink = new PageReference(Id),
                PageName = (string)version.Attribute("name"),
                LanguageBranch = language,
                LanguageID = language,
                Saved = (DateTime)version.Attribute("saved"),
                LinkURL = "/Templates/Page.aspx?id=" + Id + "&epslanguage=" + language,
                LinkType = LinkType,
                HasTemplate = HasTemplate,
                ACL = new AccessControlList(Readers)
            };
        }
    }

    internal static class SiteData
    {
        public static XElement Load()
        {
            return XDocument.Load(Path.Combine(Global.BaseDirectory, "App_Data", "SiteData.xml")).Root;
        }

        public static IEnumerable<PageRecord> Pages()
        {
            // Attributes may be left out: parent then defaults to 0, link type to Normal, template
            // to true and readers to Everyone with Read access; the file is read again on every
            // call.
            return Load().Element("pages").Elements("page").Select(p => new PageRecord
            {
                Id = (int)p.Attribute("id"),
                Parent = (int?)p.Attribute("parent") ?? 0,
                LinkType = (PageShortcutType)Enum.Parse(typeof(PageShortcutType), (string)p.Attribute("linkType") ?? "Normal"),
                HasTemplate = (bool?)p.Attribute("template") ?? true,
                Readers = ((string)p.Attribute("readers") ?? "Everyone").Split(',').ToDictionary(role => role.Trim(), role => AccessLevel.Read),
                Versions = p.Elements("version").ToList()
            }).ToList();
        }

        public static PageRecord Page(int id)
        {
            return Pages().FirstOrDefault(p => p.Id == id);
        }
    }
}
