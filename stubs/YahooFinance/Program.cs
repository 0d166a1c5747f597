// Stand-in for Yahoo's quote service (/d/quotes.csv) and chart service (/t), which can't be had
// here. It answers from stocks.csv beside it: symbol, company name, then closing prices, oldest
// first. SmartStock reaches it through http_proxy. Run: mono YahooFinance.exe PORT
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace YahooFinance
{
    class Stock
    {
        public string Name;
        public decimal[] Closes;
    }

    class Program
    {
        static Dictionary<string, Stock> stocks = new Dictionary<string, Stock>();

        static void Main(string[] args)
        {
            foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stocks.csv")))
            {
                string[] cells = line.Split(',');
                stocks[cells[0]] = new Stock { Name = cells[1], Closes = cells.Skip(2).Select(c => decimal.Parse(c, CultureInfo.InvariantCulture)).ToArray() };
            }
            // A wildcard prefix, so that proxied requests for Yahoo's hosts are taken.
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add($"http://*:{args[0]}/");
            listener.Start();
            Console.WriteLine($"Listening on port {args[0]}");
            while (true)
            {
                // Requests are answered one at a time on this thread in arrival order, unlike the
                // public service, which serves many clients at once; a request waits until the one
                // before has been written and closed.
                HttpListenerContext context = listener.GetContext();
                Answer(context.Request, context.Response);
                context.Response.Close();
            }
        }

        static void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            Stock stock;
            byte[] body;
            string symbol = (request.QueryString["s"] ?? "").ToUpperInvariant();
            if (!stocks.TryGetValue(symbol, out stock))
                body = null;
            else if (request.Url.AbsolutePath == "/d/quotes.csv")
                body = Encoding.ASCII.GetBytes(Quote(symbol, stock, request.QueryString["f"] ?? ""));
            else if (request.Url.AbsolutePath == "/t")
                body = Chart(stock);
            else
                body = null;
            if (body == null)
            {
                response.StatusCode = 404;
                return;
            }
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>
        /// One line of the requested fields in their order: s symbol, n name, l1 last close,
        /// c1 change from the close before.
        /// </summary>
        static string Quote(string symbol, Stock stock, string fields)
        {
            decimal last = stock.Closes[stock.Closes.Length - 1];
            decimal change = last - stock.Closes[stock.Closes.Length - 2];
            List<string> values = new List<string>();
            for (int i = 0; i < fields.Length; i++)
            {
                string field = fields[i].ToString();
                while (i + 1 < fields.Length && char.IsDigit(fields[i + 1]))
                    field += fields[++i];
                switch (field)
                {
                    case "s": values.Add(symbol); break;
                    case "n": values.Add(stock.Name); break;
                    case "l1": values.Add(last.ToString("0.00", CultureInfo.InvariantCulture)); break;
                    case "c1": values.Add(change.ToString("+0.00;-0.00", CultureInfo.InvariantCulture)); break;
                    default: values.Add("N/A"); break;
                }
            }
            return string.Join(",", values);
        }

        static byte[] Chart(Stock stock)
        {
            decimal low = stock.Closes.Min();
            decimal span = Math.Max(stock.Closes.Max() - low, 0.01m);
            PointF[] points = new PointF[stock.Closes.Length];
            for (int i = 0; i < points.Length; i++)
                points[i] = new PointF(8 + i * 176f / (points.Length - 1), 88 - (float)((stock.Closes[i] - low) / span) * 80);
            using (Bitmap bitmap = new Bitmap(192, 96))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (MemoryStream png = new MemoryStream())
            {
                graphics.Clear(Color.White);
                graphics.DrawLines(new Pen(Color.Blue, 2), points);
                bitmap.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }
    }
}
