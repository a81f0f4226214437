using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Velririx.EPiSiteMap.Tests
{
    public class AdminPageTests
    {
        private const string Url = "http://127.0.0.1:8093/Modules/Sitemap/Admin.aspx";
        /// <summary>
        /// Name prefix ASP.NET gives the inputs of one SitesRepeater item; ctl04 to ctl07 below are
        /// that item's controls.
        /// </summary>
        private const string Row = "ctl00$MainRegion$SitesRepeater$ctl01$";

        [Fact]
        public void Save_StoresHostAndIndexOptions_AndANewLoadShowsThem()
        {
            string site = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(site, "stubs", "site")))
                site = Path.GetDirectoryName(site.TrimEnd(Path.DirectorySeparatorChar));
            var start = new ProcessStartInfo("mono", "bin/StandInHost.exe 8093") { WorkingDirectory = Path.Combine(site, "stubs", "site"), UseShellExecute = false };
            // Mono's IOMAP setting makes path lookups ignore case and slash direction, so the
            // site's file references resolve on a case-sensitive file system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var host = Process.Start(start))
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                try
                {
                    string page = Load(client);
                    var form = new NameValueCollection
                    {
                        { "__VIEWSTATE", Hidden(page, "__VIEWSTATE") },
                        { "__EVENTVALIDATION", Hidden(page, "__EVENTVALIDATION") },
                        { Row + "ctl04", "on" },
                        { Row + "ctl05", "on" },
                        { Row + "ctl07", "campaign.xml" },
                        { "ctl00$MainRegion$SiteMapIndexRequired", "on" },
                        { "ctl00$MainRegion$SiteMapIndexFileName", "sitemap-index.xml" },
                        { "ctl00$MainRegion$ApplyButton", "Save" }
                    };

                    string saved = Encoding.UTF8.GetString(client.UploadValues(Url, form));
                    string reloaded = client.DownloadString(Url);

                    Assert.Contains("Configuration Saved.", saved);
                    Assert.Contains("checked=\"checked\"", Input(reloaded, Row + "ctl04"));
                    Assert.Contains("checked=\"checked\"", Input(reloaded, Row + "ctl05"));
                    // ctl06 is left out of the post, as a browser does for an unchecked box, so it
                    // must come back unchecked.
                    Assert.DoesNotContain("checked", Input(reloaded, Row + "ctl06"));
                    Assert.Contains("value=\"campaign.xml\"", Input(reloaded, Row + "ctl07"));
                    Assert.Contains("checked=\"checked\"", Input(reloaded, "ctl00$MainRegion$SiteMapIndexRequired"));
                    Assert.Contains("value=\"sitemap-index.xml\"", Input(reloaded, "ctl00$MainRegion$SiteMapIndexFileName"));
                }
                finally
                {
                    // Stops the host even when an assertion fails, so the port is freed.
                    host.Kill();
                }
            }
        }

        /// <summary>The first request waits for the server to start and compile the page.</summary>
        private static string Load(WebClient client)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return client.DownloadString(Url);
                }
                catch (WebException) when (attempt < 60)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        private static string Input(string page, string name)
        {
            // Gives the first input tag whose name attribute is the given name, or an empty string
            // when none matches.
            return Regex.Match(page, "<input[^>]*name=\"" + Regex.Escape(name) + "\"[^>]*>").Value;
        }

        private static string Hidden(string page, string name)
        {
            return Regex.Match(Input(page, name), "value=\"([^\"]*)\"").Groups[1].Value;
        }
    }
}
