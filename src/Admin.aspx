<%@ Page Language="C#" AutoEventWireup="true" Inherits="Velririx.EPiSiteMap.Admin" %>
<%@ Register TagPrefix="sitemap" Namespace="Velririx.EPiSiteMap.WebControls" Assembly="Velririx.EPiSiteMap" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <asp:Repeater ID="SitesRepeater" runat="server">
        <ItemTemplate>
            <h2><%# Eval("SiteId") %></h2>
            <sitemap:SiteMapTable ID="SiteHostsTable" runat="server" SiteID='<%# Eval("SiteId") %>' />
        </ItemTemplate>
    </asp:Repeater>
    <p>
        <asp:CheckBox ID="SiteMapIndexRequired" runat="server" Text="Create sitemap index file" />
    </p>
    <p>
        <asp:Label ID="SiteMapIndexFileNameLabel" runat="server" AssociatedControlID="SiteMapIndexFileName" Text="Index file name" />
        <asp:TextBox ID="SiteMapIndexFileName" runat="server" />
    </p>
    <EPiServerUI:ToolButton ID="ApplyButton" runat="server" Text="Save" OnClick="SaveButtonClick" />
</asp:Content>
