/*
 * Marker attribute that opts a page filter class into sitemap filtering.
 */
using System;

namespace Velririx.EPiSiteMap.Filters
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class SiteMapFilter : Attribute
    {
    }
}
