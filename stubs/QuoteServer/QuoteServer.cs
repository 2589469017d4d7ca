// Stand-in for the quote feed, which can't be reached here: a small HTTP server on 127.0.0.1 that
// answers the feed's CSV request (s: symbols, f: field codes) from a tab-separated data file of
// made-up symbols, its first line the field codes. The web part reaches it through the .NET proxy
// setting, so a request may name the feed's absolute URL.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace QuoteServer
{
    public class QuoteFeed
    {
        private readonly Dictionary<string, Dictionary<string, string>> quotes = new Dictionary<string, Dictionary<string, string>>();
        private readonly TcpListener listener;

        public QuoteFeed(int port, string dataFile)
        {
            string[] lines = File.ReadAllLines(dataFile);
            string[] codes = lines[0].Split('\t');
            for (int i = 1; i < lines.Length; i++)
            {
                string[] cells = lines[i].Split('\t');
                Dictionary<string, string> quote = new Dictionary<string, string>();
                for (int c = 0; c < codes.Length && c < cells.Length; c++)
                {
                    quote[codes[c]] = cells[c];
                }
                quotes[cells[0]] = quote;
            }
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            new QuoteFeed(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "quotes.txt")).Start();
            Console.WriteLine("Quote feed stand-in on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                using (client)
                {
                    try { Answer(client.GetStream()); }
                    catch (IOException) { }
                }
            }
        }

        private void Answer(NetworkStream stream)
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            string[] requestLine = (reader.ReadLine() ?? "").Split(' ');
            while (!string.IsNullOrEmpty(reader.ReadLine()))
            {
            }
            string target = requestLine.Length > 1 ? requestLine[1] : "";
            int query = target.IndexOf('?');
            byte[] body = Encoding.UTF8.GetBytes(Csv(query == -1 ? "" : target.Substring(query + 1)));
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n");
            // No Content-Length: the body ends when the connection closes, which frees the
            // client's connection even when it leaves the response open.
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }

        /// <summary>
        /// One line per symbol of s, in request order, each ended by "\n", its fields in f's order.
        /// An unknown symbol gives its symbol, an error text in e1 and N/A elsewhere.
        /// </summary>
        public string Csv(string query)
        {
            string symbols = "", format = "";
            foreach (string pair in query.Split('&'))
            {
                int eq = pair.IndexOf('=');
                string value = eq == -1 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                if (pair.StartsWith("s=")) symbols = value;
                if (pair.StartsWith("f=")) format = value;
            }
            StringBuilder sb = new StringBuilder();
            foreach (string raw in symbols.Split(','))
            {
                string symbol = raw.Trim();
                if (symbol == "") continue;
                Dictionary<string, string> quote;
                if (!quotes.TryGetValue(symbol, out quote))
                {
                    quote = new Dictionary<string, string>() { { "s", symbol }, { "e1", "No such ticker symbol." } };
                }
                List<string> fields = new List<string>();
                foreach (Match code in Regex.Matches(format, "[a-z][0-9]*"))
                {
                    string value;
                    quote.TryGetValue(code.Value, out value);
                    fields.Add(Field(value));
                }
                sb.Append(string.Join(",", fields)).Append("\n");
            }
            return sb.ToString();
        }

        private static string Field(string value)
        {
            double number;
            if (string.IsNullOrEmpty(value) || value == "N/A") return "N/A";
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) return value;
            return "\"" + value + "\"";
        }
    }
}
