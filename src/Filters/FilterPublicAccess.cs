/*
 * Marks pages for removal when an anonymous visitor could not read them. A principal holding only
 * the Everyone role is checked against the page's access list for Read. Content items are loaded
 * as pages and go through the same check.
 */
using EPiServer.Core;
using EPiServer.Security;
using EPiServer.Filters;
using EPiServer;
using System.Security.Principal;

namespace Velririx.EPiSiteMap.Filters
{
    [SiteMapFilter]
    public class FilterPublicAccess : PageFilterBase
    {
        public override bool ShouldFilter(PageData page)
        {
            var identity = new GenericIdentity("visitor");
            var principal = new GenericPrincipal(identity, new string[] { "Everyone" });
            return !page.ACL.QueryDistinctAccess(principal, AccessLevel.Read);
        }
        public override bool ShouldFilter(IContent content)
        {
            PageData page = DataFactory.Instance.Get<PageData>(content.ContentLink);
            return ShouldFilter(page);
        }
    }
}
