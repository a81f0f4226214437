/*
 * Marks pages for removal from the sitemap when their link type is external, inactive or a
 * shortcut, so only pages with content of their own are listed. The content overload loads the
 * item as a page and applies the same test.
 */
using EPiServer.Core;
using EPiServer.Filters;
using EPiServer;

namespace Velririx.EPiSiteMap.Filters
{
    [SiteMapFilter]
    public class FilterPagesByLinkType : PageFilterBase
    {
        public override bool ShouldFilter(PageData page)
        {
            return (page.LinkType == PageShortcutType.External || page.LinkType == PageShortcutType.Inactive || page.LinkType == PageShortcutType.Shortcut);
        }
        public override bool ShouldFilter(IContent content)
        {
            PageData page = DataFactory.Instance.Get<PageData>(content.ContentLink);
            return ShouldFilter(page);
        }
    }
}
