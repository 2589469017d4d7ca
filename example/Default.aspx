<%@ Page Language="C#" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="GalvoRix" %>
<%@ Import Namespace="Microsoft.SharePoint.WebPartPages" %>
<script runat="server">
    // Does SharePoint's part: keeps the web part's settings in memory between requests, puts the
    // web part on the page and its tool parts in a tool pane, and applies the pane.
    static string tickers;
    static List<string> columns;
    static ActiveStockQuoteWebPart.DisplayTypeEnum displayType;
    static bool showUserControls;

    ActiveStockQuoteWebPart part;
    ToolPart[] toolParts;

    protected void Page_Init(object sender, EventArgs e)
    {
        part = new ActiveStockQuoteWebPart() { ID = "StockQuotes", Tickers = tickers, Columns = columns, DisplayType = displayType, ShowUserControls = showUserControls };
        WebPartArea.Controls.Add(part);
        ToolPane pane = new ToolPane() { ID = "ToolPane", SelectedWebPart = part };
        toolParts = part.GetToolParts();
        foreach (ToolPart toolPart in toolParts)
        {
            pane.Controls.Add(toolPart);
        }
        ToolPaneArea.Controls.Add(pane);
    }

    protected void Apply_Click(object sender, EventArgs e)
    {
        foreach (ToolPart toolPart in toolParts)
        {
            toolPart.ApplyChanges();
        }
        tickers = part.Tickers;
        columns = part.Columns;
        displayType = part.DisplayType;
        showUserControls = part.ShowUserControls;
    }
</script>
<html>
<head><title>Active Stock Quote Web Part</title></head>
<body>
    <form runat="server">
        <asp:PlaceHolder ID="WebPartArea" runat="server" />
        <hr />
        <asp:PlaceHolder ID="ToolPaneArea" runat="server" />
        <br /><asp:Button ID="Apply" runat="server" Text="Apply" OnClick="Apply_Click" />
    </form>
</body>
</html>
