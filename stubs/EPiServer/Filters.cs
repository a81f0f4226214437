// Stand-in for EPiServer CMS's page filters.
using EPiServer.Core;

namespace EPiServer.Filters
{
    public interface IPageFilter
    {
        void Filter(PageDataCollection pages);
    }

    public abstract class PageFilterBase : IPageFilter
    {
        public abstract bool ShouldFilter(PageData page);

        public abstract bool ShouldFilter(IContent content);

        /// <summary>Removes in place every page whose ShouldFilter is true.</summary>
        public void Filter(PageDataCollection pages)
        {
            pages.Pages.RemoveAll(ShouldFilter);
        }
    }
}
