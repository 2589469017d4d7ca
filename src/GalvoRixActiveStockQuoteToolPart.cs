/*
 * Builds the custom editing pane for ActiveStockQuoteWebPart and writes its values back.
 * CreateChildControls fills a display-type radio list, a show-buttons checkbox, a multi-line
 * tickers box and a column checklist from the part's current properties. ApplyChanges reads those
 * controls back into the part. A small client script hides the checkbox unless Pages is chosen,
 * because the buttons render only in that mode.
 */
using System;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace GalvoRix
{
    internal class GalvoRixActiveStockQuoteToolPart : ToolPart
    {
        protected RadioButtonList ctlDisplayType;
        protected TextBox ctlTickers;
        protected CheckBoxList ctlColumns;
        protected CheckBox ctlShowUserControls;

        /// <summary>
        /// Direct cast: the pane must be editing an ActiveStockQuoteWebPart, or this throws InvalidCastException.
        /// </summary>
        protected ActiveStockQuoteWebPart MyWebPart
        {
            get
            {
                return (ActiveStockQuoteWebPart)this.ParentToolPane.SelectedWebPart;
            }
        }

        public GalvoRixActiveStockQuoteToolPart() {
            Title = "GalvoRix.com Active Stock Quote Web Part";
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // ApplyChanges parses the selected value with Enum.Parse, and the script compares it
            // to Pages.ToString(), so each item's value has to be a DisplayTypeEnum name.
            ctlDisplayType = ArkUI.Instance.AddRadioList(
                            this,
                            "ctlDisplayType",
                            MyWebPart.DisplayType.ToString(),
                            "Display Type",
                            typeof(ActiveStockQuoteWebPart.DisplayTypeEnum),
                            "Table (all tickers)",
                            "Pages (one ticker at a time)");
            // Each option toggles the checkbox div in the browser when clicked, with no postback.
            foreach (ListItem li in ctlDisplayType.Items)
            {
                li.Attributes.Add("onclick", "onClickDisplayType('" + li.Value + "')");
            }
            ctlDisplayType.RepeatDirection = RepeatDirection.Vertical;

            // This div id is fixed rather than prefixed with the part ID, and the script looks it
            // up by exactly this id.
            Controls.Add(new LiteralControl("<div id='ctlShowUserControls_Div'>"));
            ctlShowUserControls = new CheckBox()
            {
                ID = "ctlShowUserControls",
                Checked = MyWebPart.ShowUserControls,
                Text = "Show User Controls"
            };
            Controls.Add(ctlShowUserControls);
            Controls.Add(new LiteralControl(@"<br /><br /></div>"));

            ctlTickers = new TextBox()
            {
                ID = "ctlTickers",
                Text = MyWebPart.Tickers,
                TextMode = TextBoxMode.MultiLine,
                Width = Unit.Pixel(200),
                Height = Unit.Pixel(100)
            };
            Controls.Add(new LiteralControl("Tickers (comma-separated or one per line):<br />"));
            Controls.Add(ctlTickers);

            ctlColumns = new CheckBoxList()
            {
                ID = "ctlColumns",
                RepeatDirection = RepeatDirection.Vertical
            };
            // Items are the TickerInfo titles in list order. The title is also each item's value,
            // which is what Columns stores.
            TickerInfo ti = new TickerInfo();
            foreach (TickerValue tv in ti.Values)
            {
                ctlColumns.Items.Add(tv.Title);
            }

            // Stored titles that are not in the list are skipped here, so they drop out of Columns
            // at the next ApplyChanges.
            if (MyWebPart.Columns != null)
            {
                foreach (string s in MyWebPart.Columns)
                {
                    ListItem li = ctlColumns.Items.FindByValue(s);
                    if (li != null) { li.Selected = true; }
                }
            }

            Controls.Add(new LiteralControl("<br /><br />Columns:<br /><div style='height: 150px; overflow: scroll;'>"));
            Controls.Add(ctlColumns);
            Controls.Add(new LiteralControl("</div>"));

            // The script is added after the controls so that the div already exists when
            // onClickDisplayType runs for the current type.
            AddJavaScript();
        }

        public void AddJavaScript()
        {
            this.Controls.Add(new LiteralControl(@"
            <script language='javascript' type='text/javascript'><!--
            function onClickDisplayType(value) {
                if (value == '" + ActiveStockQuoteWebPart.DisplayTypeEnum.Pages.ToString() + @"') {
                    document.getElementById('ctlShowUserControls_Div').style.display = 'block';
                } else {
                    document.getElementById('ctlShowUserControls_Div').style.display = 'none';
                }
            }
            onClickDisplayType('" + MyWebPart.DisplayType.ToString() + @"');
            --></script>
            "));
     
        }

        public override void ApplyChanges()
        {
            base.ApplyChanges();
            
            MyWebPart.DisplayType = (ActiveStockQuoteWebPart.DisplayTypeEnum)Enum.Parse(typeof(ActiveStockQuoteWebPart.DisplayTypeEnum), ctlDisplayType.SelectedValue);

            MyWebPart.Tickers = ctlTickers.Text;

            MyWebPart.ShowUserControls = ctlShowUserControls.Checked;

            // Columns is rebuilt from the checked items in list order, so the saved order follows
            // TickerInfo, not the order in which boxes were ticked. For example, ticking Volume
            // and then Symbol saves [Symbol, Volume].
            if (MyWebPart.Columns == null)
                MyWebPart.Columns = new List<string>();
            MyWebPart.Columns.Clear();
            foreach (ListItem li in ctlColumns.Items)
            {
                if (li.Selected)
                {
                    MyWebPart.Columns.Add(li.Value);
                }
            }

            // Runs the toggle again with the value just saved, so the checkbox div matches it when
            // the pane is shown again.
            Controls.Add(new LiteralControl(@"
            <script language='javascript' type='text/javascript'><!--
            onClickDisplayType('"+MyWebPart.DisplayType.ToString()+@"');
            --></script>
            "));

        }
    }
}
