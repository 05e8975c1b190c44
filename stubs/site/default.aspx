<%-- Stand-in for SharePoint's web part page: creates a CFSSOWebPart, applies the tool pane's
     settings from the query string under the same names, and writes out what the part renders. --%>
<%@ Page Language="C#" %>
<%@ Import Namespace="CFSharepointSSO.CFSSOWebPart" %>
<script runat="server">
    CFSSOWebPart part = new CFSSOWebPart();

    protected void Page_Load(object sender, EventArgs e)
    {
        part.ID = "CFSSOWebPart1";
        if (Request.QueryString["Url"] != null) part.Url = Request.QueryString["Url"];
        if (Request.QueryString["UserIdControlName"] != null) part.UserIdControlName = Request.QueryString["UserIdControlName"];
        if (Request.QueryString["PasswordControlName"] != null) part.PasswordControlName = Request.QueryString["PasswordControlName"];
        if (Request.QueryString["SsoApp"] != null) part.SsoApp = Request.QueryString["SsoApp"];
        Controls.Add(part);
    }

    // Mono's WebPart cannot render its own frame, so only the controls it created are written;
    // they stand in Control.Controls, which Mono's Part hides behind a collection of its own.
    protected override void Render(HtmlTextWriter writer)
    {
        foreach (Control control in ((Control)part).Controls)
        {
            control.RenderControl(writer);
        }
    }
</script>
