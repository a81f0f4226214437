/*
 * Marks pages that have no template for removal from the sitemap. Content items are loaded as
 * pages and tested the same way.
 */
using EPiServer.Core;
using EPiServer;
using EPiServer.Filters;

namespace Velririx.EPiSiteMap.Filters
{
    [SiteMapFilter]
    public class FilterContainerPages : PageFilterBase
    {
        public override bool ShouldFilter(PageData page)
        {
            return !page.HasTemplate;
        }

        public override bool ShouldFilter(IContent content)
        {
            PageData page = DataFactory.Instance.Get<PageData>(content.ContentLink);
            return ShouldFilter(page);
        }


    }
}
