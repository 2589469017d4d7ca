/*
 * Renders stock quotes inside a SharePoint web part. CreateChildControls checks a licence key, and
 * then CreateQuoteControls fetches one CSV line per configured ticker in a single HTTP request.
 * Each line is parsed into a TickerInfo and written as HTML, either as one table or as one page
 * per ticker. In page mode, PrintChunks wraps each page in a numbered div, and AddJavaScript adds
 * a script that scrolls and cycles those divs in the browser. TickerInfo's list sets both the
 * order of the fields requested and the order in which parsed values are assigned, and its titles
 * are the column names that the Columns property holds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Web;

using System.Xml.Serialization;

using Microsoft.SharePoint.WebPartPages;
 
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalvoRix
{
    [Category("GalvoRix.com")]
    [DisplayName("GalvoRix.com Active Stock Quote Web Part")]
    [XmlRoot(Namespace = "GalvoRix")]
    public class ActiveStockQuoteWebPart : WebPart
    {
        /// <summary>
        /// Table is the first member, so it is the default: a part whose display type was never set
        /// renders a table.
        /// </summary>
        public enum DisplayTypeEnum { Table, Pages };
        /// <summary>
        /// Sent as typed, with each newline turned into a comma. Null means the part is
        /// unconfigured, and then nothing is fetched.
        /// </summary>
        [Browsable(true), Category("GalvoRix.com Active Stock Quote Web Part"), WebPartStorage(Storage.Shared)]
        [FriendlyName("Tickers")]
        public string Tickers { get; set; }
        /// <summary>
        /// Holds TickerValue titles, not codes. Each title picks a value through the TickerInfo
        /// indexer, and the list order is the order of the table's columns, or of the rows on each
        /// page.
        /// </summary>
        [Browsable(true), Category("GalvoRix.com Active Stock Quote Web Part"), WebPartStorage(Storage.Shared)]
        [FriendlyName("Columns")]
        public List<string> Columns { get; set; }
        [Browsable(true), Category("GalvoRix.com Active Stock Quote Web Part"), WebPartStorage(Storage.Shared)]
        [FriendlyName("Display Type")]
        public DisplayTypeEnum DisplayType { get; set; }
        /// <summary>
        /// Read only in Pages mode, where it adds the previous, pause, play and next buttons under
        /// the pages.
        /// </summary>
        [Browsable(true), Category("GalvoRix.com Active Stock Quote Web Part"), WebPartStorage(Storage.Shared)]
        [FriendlyName("Show User Controls")]
        public bool ShowUserControls { get; set; }

        protected void AddJavaScript()
        {
            // Client slideshow. Every DelayWithinRecord (100 ms) the shown page moves by inc (1 px
            // up). When its bottom reaches the outer div's bottom, it waits DelayBetweenRecords
            // (5000 ms) and then shows the next page, wrapping to 0. The outer div sizes to the
            // one shown page, so the end test holds after the first step: newTop = -1 <= -h + h =
            // 0. The script keeps its state and functions in its own scope, so each web part on a
            // page runs its own slideshow; its buttons reach the functions through <ID>_Slideshow.
            // timerIndex 0 means no timer is pending.
            Controls.Add(new LiteralControl(@"
<script language='javascript' type='text/javascript'><!--
var " + this.ID + @"_Slideshow = (function () {
var inc = -1;
var index = 0;
var id = '" + this.ID + @"';
var timerIndex = 0;
var DelayWithinRecord = 100;
var DelayBetweenRecords = 5000;
function GalvoRixScroll() {
    var ele = document.getElementById(id + '_Div_' + index);
    var outer = document.getElementById(id + '_Outer');
    if (ele != null && outer != null) {
        if (ele.style.top == '') ele.style.top = '0px';
        var newTop = (parseInt(ele.style.top.substring(0, ele.style.top.length - 2)) + inc);
        ele.style.top = newTop + 'px';
        if (newTop <= 0 - ele.offsetHeight + outer.offsetHeight) {
            if (IndexExists(index + 1)) {
                timerIndex = setTimeout(function () { index++; ShowIndex(index); GalvoRixScroll(); }, DelayBetweenRecords);
            } else {
                timerIndex = setTimeout(function () { index = 0; ShowIndex(index); GalvoRixScroll(); }, DelayBetweenRecords);
            }
        } else {
            timerIndex = setTimeout(GalvoRixScroll, DelayWithinRecord);
        }
    }
}
function ShowIndex(index) {
    try {
        var counter = 0;
        var ele = document.getElementById(id + '_Div_' + counter);
        while (ele != null) {
            ele.style.display = 'none';
            ele.style.top = '0px';
            counter++;
            ele = document.getElementById(id + '_Div_' + counter);
        }
        if (IndexExists(index)) {
            document.getElementById(id + '_Div_' + index).style.display = 'block';
        }
    } catch(err) {
        alert(err.message);
    }
}
function StopIndex() {
    try {
        if (timerIndex != 0)
            clearTimeout(timerIndex);
        timerIndex = 0;
    } catch (err) {
    }
}
function StartIndex() {
    StopIndex();
    timerIndex = setTimeout(GalvoRixScroll, 0);
}
function NextIndex() {
    if (IndexExists(index + 1)) {
        index++;
    } else {
        index = 0;
    }
    try {
        if (timerIndex != 0)
            clearTimeout(timerIndex);
    } catch (err) {
    }
    ShowIndex(index);
    timerIndex = setTimeout(GalvoRixScroll, DelayBetweenRecords);
}
function PrevIndex() {
    if (IndexExists(index - 1)) {
        index--;
    } else {
        index = GetMaxIndex();
    }
    if (index == -1) index = 0;
    try {
        if (timerIndex != 0)
            clearTimeout(timerIndex);
    } catch (err) {
    }
    ShowIndex(index);
    timerIndex = setTimeout(GalvoRixScroll, DelayBetweenRecords);
}
function GetMaxIndex() {
    var index = 0;
    while (IndexExists(index)) index++;
    return index - 1;
}
function IndexExists(index) {
    return document.getElementById(id + '_Div_' + index) != null;
}
ShowIndex(index);
timerIndex = setTimeout(GalvoRixScroll, 0);
return { StopIndex: StopIndex, StartIndex: StartIndex, NextIndex: NextIndex, PrevIndex: PrevIndex };
})();
--></script>
                        "));
        }
        
        /// <summary>
        /// Wraps each non-blank part of the markup in a relative div named
        /// &lt;ID&gt;_Div_&lt;n&gt;. All of these sit inside one &lt;ID&gt;_Outer div with hidden
        /// overflow, which is the box the script scrolls each page within.
        /// </summary>
        protected void PrintChunks(string text)
        {
            // RemoveEmptyEntries drops the empty part after the last marker; for example,
            // "A--SECTION--B--SECTION--" gives ["A", "B"].
            string[] chunks = text.Split(new string[] { "--SECTION--" }, StringSplitOptions.RemoveEmptyEntries);

            int index = 0;

            Controls.Add(new LiteralControl(@"
                        <div id='" + this.ID + @"_Outer' style='overflow: hidden;'>
                        "));
            foreach (string chunk in chunks)
            {
                // A whitespace-only part gets no div and uses up no number.
                if (chunk.Trim() != "")
                {
                    Controls.Add(new LiteralControl(@"
                                <div id='" + this.ID + @"_Div_" + index + @"' style='position: relative;'>
                                " + chunk + @"
                                </div>"));
                    // The index counts only the parts that were kept, so ids run from 0 to n-1
                    // without gaps. The script finds pages by probing ids from 0 and stops at the
                    // first missing one, so a gap would hide every later page.
                    index++;
                }
            }
            Controls.Add(new LiteralControl(@"
                        </div>
                        "));
        }

 

        protected List<TickerInfo> TickersInfo;
        /// <summary>
        /// A failed licence check and any exception thrown while building the quotes, such as a
        /// failed web request, land in the same catch. There they are passed to
        /// ArkUI.Instance.PrintException with this part rather than propagating.
        /// </summary>
        protected override void CreateChildControls()
        {
            try
            {
                if (!LicenseManager.Instance.ValidateKey("ActiveStockQuoteWebPart"))
                {
                    throw new LicenseException("<strong><u>Your trial license has expired.</u> Please purchase a valid license from http://www.galvorix.com/ if you wish to continue using this product.</strong>");
                }

                CreateQuoteControls();
            }
            catch (Exception ex)
            {
                ArkUI.Instance.PrintException(this, ex);
            }
        }

        /// <summary>
        /// Builds the quotes as a table or as pages. CreateChildControls calls it right after the
        /// licence check, inside its try.
        /// </summary>
        protected void CreateQuoteControls()
        {
            // Both stay null until the tool part's ApplyChanges sets them, so a newly added part
            // shows this prompt and makes no request.
            if (Tickers == null || Columns == null)
            {
                Controls.Add(new LiteralControl("<strong>You have not configured this web part yet. Please modify this web part's properties.</strong><br /><br />"));
                return;
            }

            // This TickerInfo is used only for its code list. GetFormat joins the codes in list
            // order, and each returned line lists its fields in that same order.
            TickerInfo ti = new TickerInfo();

            // All tickers go in one request: a Tickers value of "AAA\nBBB" becomes s=AAA,BBB. The
            // whole response is read into data before any parsing starts.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://finance.yahoo.com/d/quotes.csv?s=" + Tickers.Replace("\n", ",") + "&f=" + ti.GetFormat());
            string data;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream()))
                data = reader.ReadToEnd();
            // One line per ticker, ended by "\r\n" or "\n". Empty entries are dropped, so a trailing
            // newline adds no row.
            string[] lines = data.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            // A DisplayType value other than Table or Pages matches no case and adds nothing.
            switch (DisplayType)
            {
                case DisplayTypeEnum.Table:
                    Controls.Add(new LiteralControl("<table border='0' cellpadding='3' cellspacing='0'>"));

                    // Header cells are the chosen titles in Columns order, HTML-encoded just like
                    // the data cells.
                    Controls.Add(new LiteralControl("<tr>"));
                    foreach (string value in Columns)
                    {
                        Controls.Add(new LiteralControl("<th>" + HttpUtility.HtmlEncode(value) + "</th>"));
                    }
                    Controls.Add(new LiteralControl("</tr>"));

                    foreach (string line in lines)
                    {
                        Controls.Add(new LiteralControl("<tr>"));
                        // Each line becomes one row. Its cells follow Columns order, and each
                        // title is looked up in the parsed TickerInfo.
                        TickerInfo st = new TickerInfo(line);
                        foreach (string value in Columns)
                        {
                            Controls.Add(new LiteralControl("<td>" + HttpUtility.HtmlEncode(st[value]) + "</td>"));
                        }
                        Controls.Add(new LiteralControl("</tr>"));
                    }

                    Controls.Add(new LiteralControl("</table>"));
                    break;

                case DisplayTypeEnum.Pages:
                    // Each ticker becomes a two-column table of title and value, followed by a
                    // --SECTION-- marker that PrintChunks splits on.
                    StringBuilder sb = new StringBuilder();
                    foreach (string line in lines)
                    {
                        TickerInfo st = new TickerInfo(line);

                        sb.Append("<table border='0' cellspacing='3' cellpadding='0'>");
                        foreach (string value in Columns)
                        {
                            sb.Append("<tr><td width='200'>" + HttpUtility.HtmlEncode(value) + "</td><td>" + HttpUtility.HtmlEncode(st[value]) + "</td></tr>");
                        }
                        sb.Append("</table>");
                        sb.Append("--SECTION--");
                    }

                    // PrintChunks must run before AddJavaScript. The script calls ShowIndex and
                    // starts its timer as soon as it is parsed, so the page divs must already
                    // appear in the markup above it.
                    PrintChunks(sb.ToString());

                    AddJavaScript();

                    // The buttons call the functions that the script above keeps in
                    // <ID>_Slideshow. They are rendered only in Pages mode.
                    if (ShowUserControls)
                    {
                        Controls.Add(new LiteralControl(@"
                        <a href='javascript:" + this.ID + @"_Slideshow.PrevIndex();'><img border='0' alt='Previous record' src='" + Page.ClientScript.GetWebResourceUrl(GetType(), "GalvoRix.prev.png") + @"' /></a>
                        <a href='javascript:" + this.ID + @"_Slideshow.StopIndex();'><img border='0' alt='Stop slideshow' src='" + Page.ClientScript.GetWebResourceUrl(GetType(), "GalvoRix.pause.png") + @"' /></a>
                        <a href='javascript:" + this.ID + @"_Slideshow.StartIndex();'><img border='0' alt='Start slideshow' src='" + Page.ClientScript.GetWebResourceUrl(GetType(), "GalvoRix.play.png") + @"' /></a>
                        <a href='javascript:" + this.ID + @"_Slideshow.NextIndex();'><img border='0' alt='Next record' src='" + Page.ClientScript.GetWebResourceUrl(GetType(), "GalvoRix.next.png") + @"' /></a>
                        "));
                    }
                    break;
            }
        }

        /// <summary>
        /// The editing pane gets two tool parts: the standard WebPartToolPart first, then the
        /// custom one that edits this part's four properties.
        /// </summary>
        public override ToolPart[] GetToolParts()
        {
            ToolPart[] toolparts = new ToolPart[2];
            toolparts[0] = new WebPartToolPart();
            toolparts[1] = new GalvoRixActiveStockQuoteToolPart();

            return toolparts;
        }
    }

    /// <summary>
    /// Holds one ticker's fields as a list of code, title and value entries. The parameterless
    /// constructor fills in codes and titles only; the string constructor also fills in values from
    /// a CSV line.
    /// </summary>
    public class TickerInfo
    {
        protected List<TickerValue> values;
        public List<TickerValue> Values { get { return values; } }

        /// <summary>
        /// This order is what ties the request to the response. GetFormat sends the codes in this
        /// order, and the line parser assigns the nth field to the nth entry, so inserting or
        /// moving an entry shifts every later value.
        /// </summary>
        public TickerInfo()
        {
            values = new List<TickerValue>();
            values.Add(new TickerValue() { Code = "s", Title = "Symbol" });
            values.Add(new TickerValue() { Code = "n", Title = "Name" });
            values.Add(new TickerValue() { Code = "a", Title = "Ask" });
            values.Add(new TickerValue() { Code = "a2", Title = "Average Daily Volume" });
            values.Add(new TickerValue() { Code = "b", Title = "Bid" });
            values.Add(new TickerValue() { Code = "b4", Title = "Book Value" });
            values.Add(new TickerValue() { Code = "c", Title = "Change & Percent Change" });
            values.Add(new TickerValue() { Code = "c1", Title = "Change" });
            values.Add(new TickerValue() { Code = "e", Title = "Earnings/Share" });
            values.Add(new TickerValue() { Code = "e1", Title = "Error" });
            values.Add(new TickerValue() { Code = "e7", Title = "EPS Estimate Current Year" });
            values.Add(new TickerValue() { Code = "e8", Title = "EPS Estimate Next Year" });
            values.Add(new TickerValue() { Code = "e9", Title = "EPS Estimate Next Quarter" });
            values.Add(new TickerValue() { Code = "g", Title = "Day’s Low" });
            values.Add(new TickerValue() { Code = "h", Title = "Day’s High" });
            values.Add(new TickerValue() { Code = "j", Title = "52-week Low" });
            values.Add(new TickerValue() { Code = "k", Title = "52-week High" });
            values.Add(new TickerValue() { Code = "i", Title = "More Info" });
            values.Add(new TickerValue() { Code = "j1", Title = "Market Capitalization" });
            values.Add(new TickerValue() { Code = "l", Title = "Last Trade (With Time)" });
            values.Add(new TickerValue() { Code = "m", Title = "Day’s Range" });
            values.Add(new TickerValue() { Code = "n4", Title = "Notes" });
            values.Add(new TickerValue() { Code = "r", Title = "P/E Ratio" });
            values.Add(new TickerValue() { Code = "t8", Title = "1 yr Target Price" });
            values.Add(new TickerValue() { Code = "v", Title = "Volume" });
            values.Add(new TickerValue() { Code = "w", Title = "52-week Range" });
            values.Add(new TickerValue() { Code = "x", Title = "Stock Exchange" });
        }

        /// <summary>
        /// Joins the codes with no separator; for example, the first three entries give "sna".
        /// </summary>
        public string GetFormat()
        {
            StringBuilder sb = new StringBuilder();
            foreach (TickerValue tv in values)
            {
                sb.Append(tv.Code);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reads comma-separated fields, in order, into values. A field starting with a double
        /// quote runs to the next quote-comma pair, so commas inside quotes stay in the value; any
        /// other field runs to the next comma. For example, "AAA","Aa Co, Ltd",1.5 gives
        /// Symbol=AAA, Name=Aa Co, Ltd and Ask=1.5.
        /// </summary>
        public TickerInfo(string line)
            : this()
        {
            int counter = 0;
            int index = 0;
            string value;
            // A null or empty line sets no values, so every Value stays null.
            while (line != null && line != "")
            {
                if (line[0] == '"')
                {
                    index = line.IndexOf("\",");
                    if (index == -1)
                    {
                        // For a quoted last field, Trim removes quote characters from both ends
                        // only.
                        value = line.Trim('"');
                        line = null;
                    }
                    else
                    {
                        value = line.Substring(1, index - 1);
                        line = line.Substring(index + 2);
                    }
                }
                else
                {
                    index = line.IndexOf(",");
                    if (index == -1)
                    {
                        value = line;
                        line = null;
                    }
                    else
                    {
                        // An empty field between two commas is stored as an empty string and still
                        // takes its slot.
                        value = line.Substring(0, index);
                        line = line.Substring(index + 1);
                    }
                }
                values[counter].Value = value;
                counter++;
            }
        }

        /// <summary>
        /// Matches by title, not code, using an exact case-sensitive comparison. The getter returns
        /// the first match, or null when nothing matches; the setter writes every entry with that
        /// title.
        /// </summary>
        public string this[string Title]
        {
            get
            {
                foreach (TickerValue tv in values)
                {
                    if (tv.Title == Title)
                        return tv.Value;
                }
                return null;
            }
            set
            {
                foreach (TickerValue tv in values)
                {
                    if (tv.Title == Title)
                        tv.Value = value;
                }
            }
        }
    }

    /// <summary>
    /// Code is the field code sent in the request, Title is the display name that Columns stores,
    /// and Value is the parsed text.
    /// </summary>
    public class TickerValue
    {
        public string Title { get; set; }
        public string Value { get; set; }
        public string Code { get; set; }
    }
}
