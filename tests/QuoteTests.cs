using System;
using System.IO;
using System.Linq;
using GalvoRix;
using QuoteServer;
using Xunit;

namespace Tests
{
    /// <summary>The stand-in quote feed on the port that App.config's proxy names.</summary>
    public class FeedFixture : IDisposable
    {
        private readonly QuoteFeed feed = new QuoteFeed(8765, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "quotes.txt"));

        public FeedFixture() { feed.Start(); }

        public void Dispose() { feed.Stop(); }
    }

    public class QuoteTests : IClassFixture<FeedFixture>
    {
        private static string Html(string tickers, ElreTra.DisplayTypeEnum displayType, params string[] columns)
        {
            Part part = new Part() { ID = "q", Tickers = tickers, DisplayType = displayType, Columns = columns.ToList() };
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
            string html = Html("ACME,ZYXW", ElreTra.DisplayTypeEnum.Table, "Name", "Ask", "Nothing", "Stock Exchange");

            Assert.Contains("<tr><th>Name</th><th>Ask</th><th>Nothing</th><th>Stock Exchange</th></tr>", html);
            Assert.Contains("<tr><td>Acme Widgets, Inc.</td><td>12.34</td><td></td><td>NasdaqNM</td></tr>", html);
            Assert.Contains("<tr><td>Zyxw Holdings</td><td>45.10</td><td></td><td>NYSE</td></tr>", html);
        }

        [Fact]
        public void PagesHaveOneDivPerTickerThenScript()
        {
            string html = Html("ACME\r\nQRST\r\n", ElreTra.DisplayTypeEnum.Pages, "Symbol");

            int first = html.IndexOf("id='q_Div_0'"), second = html.IndexOf("id='q_Div_1'");
            Assert.True(html.IndexOf("id='q_Outer'") < first && first < html.IndexOf("ACME") && html.IndexOf("ACME") < second);
            Assert.True(second < html.IndexOf("QRST") && html.IndexOf("QRST") < html.IndexOf("<script"));
            Assert.DoesNotContain("q_Div_2'", html);
        }

        [Fact]
        public void UnknownTickerShowsFeedError()
        {
            string html = Html("NOPE", ElreTra.DisplayTypeEnum.Table, "Symbol", "Error", "Ask");

            Assert.Contains("<tr><td>NOPE</td><td>No such ticker symbol.</td><td>N/A</td></tr>", html);
        }
    }

    public class TickerInfoTests
    {
        [Fact]
        public void LineParsesQuotedAndBareFields()
        {
            TickerInfo ti = new TickerInfo("\"IBM\",\"Intl, Bus\",1.5,N/A,\"Last\"");

            Assert.Equal(new[] { "IBM", "Intl, Bus", "1.5", "N/A", "Last", null }, ti.Values.Take(6).Select(v => v.Value));
            Assert.Equal("Intl, Bus", ti["Name"]);
            Assert.Null(ti["Nothing"]);
        }

        [Fact]
        public void FieldPastListThrows()
        {
            string line = string.Join(",", Enumerable.Repeat("1", new TickerInfo().Values.Count + 1));

            Assert.Throws<ArgumentOutOfRangeException>(() => new TickerInfo(line));
        }

        [Fact]
        public void FormatJoinsCodesInListOrder()
        {
            Assert.Equal("snaa2bb4cc1ee1e7e8e9ghjkij1lmn4rt8vwx", new TickerInfo().GetFormat());
        }
    }
}
