/*
 * Persists sitemap settings in the Dynamic Data Store. One global record holds the index-file
 * option and name, and one record per site and host holds its file name, languages, enabled flag
 * and last run figures. The admin page reads and saves them. The job reads enabled host records
 * through GetSitesAndHosts and writes back run results through Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Data.Dynamic;
using EPiServer.UI.Admin.SiteMgmt;
using EPiServer.DataAbstraction;
using EPiServer.Filters;
using EPiServer.Core;

namespace Velririx.EPiSiteMap.Data
{
    [EPiServerDataStore(StoreName = "SiteMapConfigDataStore", AutomaticallyCreateStore=true, AutomaticallyRemapStore=true)]
    public class SiteMapConfig
    {
        public Guid SiteMapConfigID { get; set; }
        public bool CreateIndexFile { get; set; }
        public string SitemapIndexFileName { get; set; }

        public static SiteMapConfig GetConfig()
        {
            var store = GetStore();
            // Only the first stored record is used; with none stored, a new config with an empty
            // ID and no index file is returned.
            return store.LoadAll<SiteMapConfig>().FirstOrDefault() ?? new SiteMapConfig();
        }

        public static void SaveConfig(SiteMapConfig config)
        {
            var store = GetStore();
            // Matching is by ID: a config from GetConfig updates its stored record, while one
            // whose ID is not found is stored as a new record with a fresh ID.
            var existing = store.LoadAll<SiteMapConfig>().FirstOrDefault(item => item.SiteMapConfigID == config.SiteMapConfigID);
            if (existing != null)
            {
                existing.CreateIndexFile = config.CreateIndexFile;
                existing.SitemapIndexFileName = config.SitemapIndexFileName;
            }
            else
            {
                existing = config;
                existing.SiteMapConfigID = Guid.NewGuid();
            }
            store.Save(existing);
        }

        private static DynamicDataStore GetStore()
        {
            // The store is created on first use when it does not exist yet.
            return DynamicDataStoreFactory.Instance.GetStore(typeof(SiteMapConfig)) ?? DynamicDataStoreFactory.Instance.CreateStore(typeof(SiteMapConfig));
        }
    }
    
    [EPiServerDataStore(StoreName = "SiteMapHostConfigDataStore", AutomaticallyCreateStore = true, AutomaticallyRemapStore = true)]
    public class SiteMapHostConfig
    {
        public bool Enabled { get; set; }
        public string SiteID { get; set; }
        public string Host { get; set; }
        public string FileName { get; set; }
        public string[] Langauges { get; set; }
        public DateTime LastCreated { get; set; }
        public int NumberOfEntries { get; set; }

        private static DynamicDataStore GetStore()
        {
            return DynamicDataStoreFactory.Instance.GetStore(typeof(SiteMapHostConfig));
        }

        public string[] GetEnabledLanguageSelections()
        {
            // Returns configured language IDs that are also enabled branches, in the order of the
            // enabled list; a configured language that is disabled is dropped.
            return LanguageBranch.ListEnabled().Where(lang => Langauges.Contains(lang.LanguageID)).Select(lang=>lang.LanguageID).ToArray();
        }
        public static void Save(SiteMapHostConfig data)
        {
            var store = GetStore();
            // Records are keyed by site ID and host name; on a match only languages, last creation
            // time and entry count are copied, so Enabled and FileName keep their stored values.
            var existing = store.LoadAll<SiteMapHostConfig>().FirstOrDefault(item => item.SiteID == data.SiteID && item.Host == data.Host);
            if (existing != null)
            {
                existing.Langauges = data.Langauges;
                existing.LastCreated = data.LastCreated;
                existing.NumberOfEntries = data.NumberOfEntries;
            }
            else
            {
                existing = data;
            }
            store.Save(existing);
        }
        /// <summary>
        /// Get all enabled, configured hosts linked to a site
        /// </summary>
        public static IEnumerable<SiteMapHostConfig> GetSitesAndHosts()
        {
            var sites = SiteInformationHandler.GetSitesInformation(true);
            var hosts = GetStore().LoadAll<SiteMapHostConfig>();
            // Results are produced lazily while the caller iterates.
            foreach (var site in sites)
            {
                foreach (var host in site.SiteHosts)
                {
                    // The wildcard host entry is skipped, so it never gets a sitemap of its own.
                    if (host.SiteHost == "*")
                        continue;
                    // Only records that are enabled and match both site ID and host name are
                    // returned; hosts without such a record are passed over.
                    var config = hosts.FirstOrDefault(item => item.SiteID == site.SiteId && item.Host == host.SiteHost && item.Enabled == true);
                    if(config!=null)
                        yield return config;
                }
            }
           
        }
    }
}
