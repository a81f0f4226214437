/*
 * Finds the sitemap filters by reflection: every loaded assembly is scanned for types that
 * implement IPageFilter and carry SiteMapFilter. Each match is created through its parameterless
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EPiServer.Filters;
using System.Web.Hosting;

namespace Velririx.EPiSiteMap.Filters
{
    internal class FilterLocator
    {
        internal static IEnumerable<IPageFilter> GetSitemapFilters()
        {
            var allTypes = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
            {
                // An assembly whose dependencies cannot be loaded still yields the types that did load.
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(type => type != null).ToArray(); }
                return types.Where(type => typeof(IPageFilter).IsAssignableFrom(type));
            });
            // Passing false means the attribute must be declared on the type itself, so subclasses
            // of a marked filter are not picked up.
            var filters = allTypes.Where(filter => filter.GetCustomAttributes(typeof(SiteMapFilter), false).Count() > 0);
            // The sequence is lazy, so each enumeration creates fresh filter instances.
            return filters.Select(type => Activator.CreateInstance(type) as IPageFilter);
        }
    }
}
