/*
 * Tests the web part's licence gate and the tool part that edits its settings. Part renders either
 * through EnsureChildControls, where the licence check runs, or straight from CreateQuoteControls.
 * The tool pane test puts the custom tool part into a ToolPane whose SelectedWebPart is the part,
 * checks the controls' starting state, changes them and calls ApplyChanges to write them back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalvoRix;
using Microsoft.SharePoint.WebPartPages;
using Xunit;

namespace Tests
{
    /// <summary>Renders the web part; behind the licence check it starts right after it.</summary>
    public class Part : ActiveStockQuoteWebPart
    {
        public string Html(bool behindLicenceCheck)
        {
            // RenderControl only renders children that already exist, so they must be created
            // first.
            if (behindLicenceCheck) CreateQuoteControls(); else EnsureChildControls();
            StringWriter sw = new StringWriter();
            RenderControl(new HtmlTextWriter(sw));
            return sw.ToString();
        }
    }

    public class WebPartTests
    {
        [Fact]
        public void LicenceCheckShowsTrialMessage()
        {
            // Tickers and columns are both set, so only the licence check can stop the table.
            Part part = new Part() { ID = "q", Tickers = "ACME", Columns = new List<string>() { "Symbol" } };

            // LicenseManager.ValidateKey returns false, so the trial message shows in place of the
            // table.
            string html = part.Html(false);

            Assert.Contains("<u>Your trial license has expired.</u>", html);
            Assert.DoesNotContain("<table", html);
        }

        [Fact]
        public void ToolPaneShowsAndAppliesSettings()
        {
            ActiveStockQuoteWebPart part = new ActiveStockQuoteWebPart()
            {
                ID = "q",
                Tickers = "ACME",
                Columns = new List<string>() { "Ask", "Symbol" },
                DisplayType = ActiveStockQuoteWebPart.DisplayTypeEnum.Pages,
                ShowUserControls = true
            };
            // The first tool part is the standard one; the custom one comes second.
            ToolPart[] toolParts = part.GetToolParts();
            Assert.IsType<WebPartToolPart>(toolParts[0]);
            ToolPane pane = new ToolPane() { SelectedWebPart = part };
            // Inside the pane, the tool part's ParentToolPane resolves to this pane, whose
            // SelectedWebPart is the part.
            pane.Controls.Add(toolParts[1]);

            RadioButtonList displayType = (RadioButtonList)toolParts[1].FindControl("ctlDisplayType");
            TextBox tickers = (TextBox)toolParts[1].FindControl("ctlTickers");
            CheckBoxList columns = (CheckBoxList)toolParts[1].FindControl("ctlColumns");
            CheckBox showUserControls = (CheckBox)toolParts[1].FindControl("ctlShowUserControls");
            Assert.Equal("Pages", displayType.SelectedValue);
            Assert.Equal("ACME", tickers.Text);
            // Columns were set as Ask, Symbol, but the checked items come out as Symbol, Ask,
            // following the list's own order.
            Assert.Equal(new[] { "Symbol", "Ask" }, columns.Items.Cast<ListItem>().Where(li => li.Selected).Select(li => li.Value));
            Assert.True(showUserControls.Checked);

            displayType.SelectedValue = "Table";
            tickers.Text = "ZYXW\nQRST";
            showUserControls.Checked = false;
            columns.Items.FindByValue("Name").Selected = true;
            toolParts[1].ApplyChanges();

            Assert.Equal(ActiveStockQuoteWebPart.DisplayTypeEnum.Table, part.DisplayType);
            Assert.Equal("ZYXW\nQRST", part.Tickers);
            Assert.False(part.ShowUserControls);
            // Columns are written back in list order too, so Name lands between Symbol and Ask.
            Assert.Equal(new[] { "Symbol", "Name", "Ask" }, part.Columns);
        }
    }
}
