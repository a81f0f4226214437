// Stand-in for EPiServer CMS's plug-in attributes: the host page lists the classes that carry them.
using System;
using EPiServer.Security;

namespace EPiServer.PlugIn
{
    public enum PlugInArea
    {
        AdminConfigMenu
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class GuiPlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public PlugInArea Area { get; set; }
        public AccessLevel RequiredAccess { get; set; }
        public string Url { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ScheduledPlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }
    }
}
