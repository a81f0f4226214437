/*
 * Gives all tests one temporary site folder holding a copy of App_Data/SiteData.xml and points
 * Global.BaseDirectory at it. Parallel runs are turned off because every test sets that shared
 * static value.
 */
using System;
using System.IO;
using EPiServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velririx.EPiSiteMap.Tests
{
    /// <summary>Points the stand-in CMS at a temporary copy of the stand-in site's data.</summary>
    internal static class TestSite
    {
        /// <summary>
        /// Lazy copies the data once per process, so later tests reuse the folder and see files
        /// left by earlier ones.
        /// </summary>
        private static readonly Lazy<string> folder = new Lazy<string>(() =>
        {
            string dir = Path.Combine(Path.GetTempPath(), "sitemap-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "App_Data"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "SiteData.xml"), Path.Combine(dir, "App_Data", "SiteData.xml"));
            return dir;
        });

        public static string Use()
        {
            Global.BaseDirectory = folder.Value;
            return folder.Value;
        }
    }
}
