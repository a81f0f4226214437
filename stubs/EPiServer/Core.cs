// Stand-in for EPiServer CMS's page model, page collections, search criteria and language selector.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EPiServer.Security;

namespace EPiServer.Core
{
    public enum PageShortcutType
    {
        Normal,
        Shortcut,
        External,
        Inactive
    }

    /// <summary>
    /// Only String is defined here; EPiServer's PropertyDataType has further members such as Number
    /// and Date.
    /// </summary>
    public enum PropertyDataType
    {
        String
    }

    /// <summary>
    /// Equals is not overridden here, so two references with the same ID are unequal, unlike
    /// EPiServer's PageReference, which compares by value.
    /// </summary>
    public class PageReference
    {
        public PageReference(int id)
        {
            ID = id;
        }

        public int ID { get; private set; }
    }

    public interface IContent
    {
        PageReference ContentLink { get; }
    }

    /// <summary>One language version of a page.</summary>
    public class PageData : IContent
    {
        public string PageName { get; set; }
        public PageReference PageLink { get; set; }
        public string LanguageBranch { get; set; }
        public string LanguageID { get; set; }
        public DateTime Saved { get; set; }
        public string LinkURL { get; set; }
        public PageShortcutType LinkType { get; set; }
        public bool HasTemplate { get; set; }
        public AccessControlList ACL { get; set; }

        public PageReference ContentLink
        {
            get { return PageLink; }
        }
    }

    public class PageDataCollection : IEnumerable<PageData>
    {
        internal readonly List<PageData> Pages = new List<PageData>();

        public void Add(PageData page)
        {
            Pages.Add(page);
        }

        public void Add(PageDataCollection pages)
        {
            Pages.AddRange(pages.Pages);
        }

        public IEnumerator<PageData> GetEnumerator()
        {
            return Pages.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PropertyCriteria
    {
        public string Name { get; set; }
        public bool Required { get; set; }
        public PropertyDataType Type { get; set; }
        public string Value { get; set; }
    }

    public class PropertyCriteriaCollection : Collection<PropertyCriteria>
    {
    }

    public class LanguageSelector
    {
        public LanguageSelector(string language)
        {
            Language = language;
        }

        internal string Language { get; private set; }
    }
}
