<%@ Page Language="C#" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="System.Threading" %>
<%@ Import Namespace="EPiServer.PlugIn" %>
<%@ Import Namespace="EPiServer.BaseLibrary.Scheduling" %>
<%-- Stand-in for EPiServer CMS's admin mode: links the admin plug-ins and starts scheduled jobs as its scheduler does. --%>
<script runat="server">
    Type[] PlugInTypes(Type attribute)
    {
        return System.Web.Compilation.BuildManager.GetReferencedAssemblies().Cast<System.Reflection.Assembly>()
            .Where(a => !a.GlobalAssemblyCache && !a.IsDynamic)
            .SelectMany(a => a.GetTypes()).Where(t => t.IsDefined(attribute, false)).ToArray();
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        PlugIns.DataSource = PlugInTypes(typeof(GuiPlugInAttribute)).Select(t => (GuiPlugInAttribute)Attribute.GetCustomAttribute(t, typeof(GuiPlugInAttribute)))
            .Where(p => p.Area == PlugInArea.AdminConfigMenu).Select(p => new { p.DisplayName, Url = ResolveUrl(p.Url) });
        PlugIns.DataBind();
        if (!IsPostBack)
        {
            Jobs.DataSource = PlugInTypes(typeof(ScheduledPlugInAttribute)).Select(t => new { t.AssemblyQualifiedName, ((ScheduledPlugInAttribute)Attribute.GetCustomAttribute(t, typeof(ScheduledPlugInAttribute))).DisplayName });
            Jobs.DataBind();
        }
    }

    protected void StartJob(object sender, CommandEventArgs e)
    {
        var job = (JobBase)Activator.CreateInstance(Type.GetType((string)e.CommandArgument));
        var messages = new System.Collections.Generic.List<string>();
        job.StatusChanged += message => { lock (messages) messages.Add(message); };
        string result = null;
        // Run off any request, as the scheduler does.
        var worker = new Thread(() => { try { result = job.Execute(); } catch (Exception ex) { result = "Job failed: " + ex; } });
        worker.Start();
        worker.Join();
        JobMessages.DataSource = messages;
        JobMessages.DataBind();
        JobResult.Text = HttpUtility.HtmlEncode(result);
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Admin mode</title></head>
<body>
    <h1>Admin mode</h1>
    <h2>Config</h2>
    <asp:Repeater ID="PlugIns" runat="server">
        <ItemTemplate><p><a href="<%# Eval("Url") %>"><%# Eval("DisplayName") %></a></p></ItemTemplate>
    </asp:Repeater>
    <h2>Scheduled jobs</h2>
    <form runat="server">
        <asp:Repeater ID="Jobs" runat="server">
            <ItemTemplate>
                <p><%# Eval("DisplayName") %>
                <asp:Button runat="server" Text="Start manually" OnCommand="StartJob" CommandArgument='<%# Eval("AssemblyQualifiedName") %>' /></p>
            </ItemTemplate>
        </asp:Repeater>
        <asp:Repeater ID="JobMessages" runat="server">
            <ItemTemplate><p class="status"><%# HttpUtility.HtmlEncode(Container.DataItem) %></p></ItemTemplate>
        </asp:Repeater>
        <p class="result"><asp:Literal ID="JobResult" runat="server" /></p>
    </form>
</body>
</html>
