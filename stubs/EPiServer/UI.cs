// Stand-in for EPiServer CMS's system page base, its message container and the tool button.
using System.Web.UI.WebControls;

namespace EPiServer.UI
{
    /// <summary>Heading and message of a system page; the host's master page shows them.</summary>
    public class SystemMessageContainer
    {
        public string Heading { get; set; }
        public string Message { get; set; }
    }

    public class SystemPageBase : System.Web.UI.Page
    {
        private readonly SystemMessageContainer messages = new SystemMessageContainer();

        public SystemMessageContainer SystemMessageContainer
        {
            get { return messages; }
        }

        /// <summary>App-relative URL of the host's UI folder followed by path.</summary>
        public string ResolveUrlFromUI(string path)
        {
            return "~/UI/" + path;
        }
    }
}

namespace EPiServer.UI.WebControls
{
    /// <summary>A button that posts back and raises Click.</summary>
    public class ToolButton : Button
    {
    }
}
