/*
 * Checks the quotes that the web part renders from the local quote feed, and how TickerInfo parses
 * a feed line and builds its format string. FeedFixture starts one QuoteFeed before the QuoteTests
 * run and stops it after them. Each rendering test builds a Part, calls Html(true) to go straight
 * to the quote controls, and then looks for exact HTML fragments. The slideshow test runs both
 * parts' scripts in one Jint engine, with a small fake document and a timer queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using GalvoRix;
using Jint;
using QuoteServer;
using Xunit;

namespace Tests
{
    /// <summary>The stand-in quote feed on the port that App.config's proxy names.</summary>
    public class FeedFixture : IDisposable
    {
        /// <summary>
        /// The constructor reads quotes.txt at once, so the file must sit beside the test assembly;
        /// the port must not change without changing the proxy setting too.
        /// </summary>
        private readonly QuoteFeed feed = new QuoteFeed(8765, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "quotes.txt"));

        /// <summary>
        /// Start binds the listener before it returns and serves on a background thread, so the
        /// first test can connect right away.
        /// </summary>
        public FeedFixture() { feed.Start(); }

        /// <summary>
        /// Stopping the listener makes AcceptTcpClient throw SocketException, which ends the
        /// serving thread.
        /// </summary>
        public void Dispose() { feed.Stop(); }
    }

    public class QuoteTests : IClassFixture<FeedFixture>
    {
        /// <summary>
        /// The ID "q" makes the element ids in the output start with "q_".
        /// </summary>
        private static string Html(string tickers, ActiveStockQuoteWebPart.DisplayTypeEnum displayType, params string[] columns)
        {
            Part part = new Part() { ID = "q", Tickers = tickers, DisplayType = displayType, Columns = columns.ToList() };
            // Passing true skips the licence check, which would otherwise show only the trial
            // message.
            return part.Html(true);
        }

        [Fact]
        public void UnconfiguredPartAsksForSettings()
        {
            Assert.Contains("You have not configured this web part yet.", new Part() { ID = "q" }.Html(true));
        }

        [Fact]
        public void TableHasHeaderAndOneRowPerTicker()
        {
            // "Nothing" names no TickerInfo column, so its header still shows but each of its
            // cells is empty.
            string html = Html("ACME,ZYXW", ActiveStockQuoteWebPart.DisplayTypeEnum.Table, "Name", "Ask", "Nothing", "Stock Exchange");

            Assert.Contains("<tr><th>Name</th><th>Ask</th><th>Nothing</th><th>Stock Exchange</th></tr>", html);
            Assert.Contains("<tr><td>Acme Widgets, Inc.</td><td>12.34</td><td></td><td>NasdaqNM</td></tr>", html);
            Assert.Contains("<tr><td>Zyxw Holdings</td><td>45.10</td><td></td><td>NYSE</td></tr>", html);
        }

        [Fact]
        public void PagesHaveOneDivPerTickerThenScript()
        {
            // Tickers may be split by line breaks; the trailing "\r\n" must not give a third,
            // empty page.
            string html = Html("ACME\r\nQRST\r\n", ActiveStockQuoteWebPart.DisplayTypeEnum.Pages, "Symbol");

            int first = html.IndexOf("id='q_Div_0'"), second = html.IndexOf("id='q_Div_1'");
            // The outer div comes first, and each page div comes before its own ticker's data.
            Assert.True(html.IndexOf("id='q_Outer'") < first && first < html.IndexOf("ACME") && html.IndexOf("ACME") < second);
            Assert.True(second < html.IndexOf("QRST") && html.IndexOf("QRST") < html.IndexOf("<script"));
            Assert.DoesNotContain("q_Div_2'", html);
        }

        [Fact]
        public void TwoSlideshowsOnOnePageKeepTheirOwnPagesAndButtons()
        {
            // The engine plays the browser: elements maps ids to fake elements, and setTimeout
            // only queues its callback so the test can run it by hand.
            Engine page = new Engine();
            page.Execute("var elements = {}, timers = []; var document = { getElementById: function (id) { return elements[id] || null; } };"
                + "function setTimeout(f) { timers.push(f); return timers.length; } function clearTimeout(t) { }");
            // Both parts have the same tickers and columns and differ only in ID, so any script
            // state not keyed by ID would let one slideshow move the other.
            string[] html = new[] { "A", "B" }.Select(id => new Part() { ID = id, Page = new Page(), Tickers = "ACME,ZYXW", DisplayType = ActiveStockQuoteWebPart.DisplayTypeEnum.Pages, ShowUserControls = true, Columns = new List<string>() { "Symbol" } }.Html(true)).ToArray();
            foreach (string part in html)
            {
                // Registers a fake element for each outer and page div id found in the markup, so
                // getElementById finds it.
                foreach (Match div in Regex.Matches(part, "id='(\\w+_(Outer|Div_\\d))'"))
                    page.Execute("elements['" + div.Groups[1].Value + "'] = { style: { top: '' }, offsetHeight: 0 };");
                // The part's script sits inside an HTML comment, and only the comment's body is
                // run.
                page.Execute(Regex.Match(part, "<!--(.*)-->", RegexOptions.Singleline).Groups[1].Value);
            }

            // Clicks A's Next button by running its javascript: href, then runs each queued timer
            // once; string callbacks go through indirect eval, so they run in global scope.
            page.Execute(Regex.Match(html[0], "href='javascript:([^']*)'><img border='0' alt='Next record'").Groups[1].Value);
            page.Execute("timers.forEach(function (f) { typeof f == 'string' ? (0, eval)(f) : f(); });");

            // A has moved to its second page, while B is still on its first.
            Assert.Equal("none block block none", page.Evaluate("[elements.A_Div_0, elements.A_Div_1, elements.B_Div_0, elements.B_Div_1].map(function (e) { return e.style.display; }).join(' ')").AsString());
        }

        [Fact]
        public void UnknownTickerShowsFeedError()
        {
            string html = Html("NOPE", ActiveStockQuoteWebPart.DisplayTypeEnum.Table, "Symbol", "Error", "Ask");

            // For an unknown symbol the feed sends the symbol, an error text in e1 and N/A for
            // Ask, and the N/A reaches the cell unchanged.
            Assert.Contains("<tr><td>NOPE</td><td>No such ticker symbol.</td><td>N/A</td></tr>", html);
        }
    }

    public class TickerInfoTests
    {
        [Fact]
        public void LineParsesQuotedAndBareFields()
        {
            TickerInfo ti = new TickerInfo("\"IBM\",\"Intl, Bus\",1.5,N/A,\"Last\"");

            // A quoted field keeps its comma and loses its quotes; entries past the line's fields
            // stay null.
            Assert.Equal(new[] { "IBM", "Intl, Bus", "1.5", "N/A", "Last", null }, ti.Values.Take(6).Select(v => v.Value));
            Assert.Equal("Intl, Bus", ti["Name"]);
            Assert.Null(ti["Nothing"]);
        }

        [Fact]
        public void FieldPastListThrows()
        {
            // One more field than Values has entries.
            string line = string.Join(",", Enumerable.Repeat("1", new TickerInfo().Values.Count + 1));

            Assert.Throws<ArgumentOutOfRangeException>(() => new TickerInfo(line));
        }

        [Fact]
        public void FormatJoinsCodesInListOrder()
        {
            // The codes of Values are joined in list order; a multi-character code such as "a2"
            // keeps its digit, and the feed's "[a-z][0-9]*" pattern splits it back out as one
            // code.
            Assert.Equal("snaa2bb4cc1ee1e7e8e9ghjkij1lmn4rt8vwx", new TickerInfo().GetFormat());
        }
    }
}
