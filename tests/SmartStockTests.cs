/*
 * Drives SmartStock's Form1 through its private controls by reflection: each test shows a fresh
 * form, types a symbol into the text box, clicks menu items with PerformClick and then reads the
 * result rows, the chart picture box or the text of any message box. The offline tests check the
 * data built into the assembly, while the online test starts YahooFinance.exe under mono on a free
 * port and sends web requests to it as a proxy. Tests run one after another because they change
 * process-wide state such as the default web proxy and the open forms.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SmartStock;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SmartStockTests : IDisposable
{
    readonly Form1 form = new Form1();

    public SmartStockTests()
    {
        form.Show();
    }

    public void Dispose()
    {
        form.Dispose();
    }

    T Field<T>(string name)
    {
        // A misspelt or renamed field makes GetField return null, so the test fails with a
        // NullReferenceException instead of an assertion message.
        return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    void Click(string menuItem, string symbol)
    {
        Field<TextBox>("txtSymbol").Text = symbol;
        Field<MenuItem>(menuItem).PerformClick();
    }

    string[] Rows()
    {
        return Field<ListView>("lstResults").Items.Cast<ListViewItem>().Select(i => i.Text + "=" + i.SubItems[1].Text).ToArray();
    }

    /// <summary>
    /// Runs the action, closing the message box it opens, and returns that box's text.
    /// </summary>
    static string MessageOf(Action action)
    {
        string text = null;
        // A Windows Forms timer ticks on the UI thread, so it runs inside the modal box's message
        // loop while action() is still blocked, which is what lets it find and close the box; if
        // no box opens, text stays null.
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
            {
                text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
            }
        };
        timer.Start();
        action();
        timer.Dispose();
        return text;
    }

    [Fact]
    public void OfflineTogglesMenuAndLabel()
    {
        Assert.Equal("Offline : False", Field<MenuItem>("mnuOffline").Text);
        Click("mnuOffline", "");
        Assert.Equal("Offline : True", Field<MenuItem>("mnuOffline").Text);
        Assert.Equal("Stock Symbol (offline):", Field<Label>("label1").Text);
        Click("mnuOffline", "");
        Assert.Equal("Offline : False", Field<MenuItem>("mnuOffline").Text);
        Assert.Equal("Stock Symbol :", Field<Label>("label1").Text);
    }

    [Fact]
    public void CurrentDataOfflineListsTheSymbol()
    {
        Click("mnuOffline", "");
        Click("menuItem3", "msft");
        Assert.Equal(new[] { "Name=MICROSOFT CP", "Price=28.37", "Change=+0.15" }, Rows());
        Assert.True(Field<ListView>("lstResults").Visible);
        Assert.False(Field<PictureBox>("picGraph").Visible);
    }

    [Fact]
    public void PerformanceOfflineShowsTheEmbeddedChart()
    {
        Click("mnuOffline", "");
        Click("menuItem4", "goog");
        Image expected = Image.FromStream(typeof(Form1).Assembly.GetManifestResourceStream("SmartStock.offline.GOOG.png"));
        Assert.Equal(expected.Size, Field<PictureBox>("picGraph").Image.Size);
        Assert.True(Field<PictureBox>("picGraph").Visible);
        Assert.False(Field<ListView>("lstResults").Visible);
    }

    [Fact]
    public void UnknownSymbolOfflineIsReportedAndKeepsTheRows()
    {
        Click("mnuOffline", "");
        Click("menuItem3", "AMZN");
        Assert.Equal("Only the following are supported in offline mode: AMZN, GOOG, MSFT", MessageOf(() => Click("menuItem3", "IBM")));
        Assert.Equal("Name=AMAZON.COM INC", Rows()[0]);
        Assert.Equal("Only the following are supported in offline mode: AMZN, GOOG, MSFT", MessageOf(() => Click("menuItem4", "IBM")));
        Assert.Null(Field<PictureBox>("picGraph").Image);
    }

    [Fact]
    public void EmptySymbolChangesNothing()
    {
        Click("mnuOffline", "");
        Click("menuItem3", "");
        Click("menuItem4", "");
        Assert.Empty(Rows());
        Assert.False(Field<ListView>("lstResults").Visible);
        Assert.False(Field<PictureBox>("picGraph").Visible);
    }

    [Fact]
    public void OnlineJobsGoThroughTheQuoteService()
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        // Port 0 lets the system pick a free port, and the listener is stopped at once so the
        // service can bind that port.
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "YahooFinance.exe");
        using (Process service = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {port}") { UseShellExecute = false, RedirectStandardOutput = true }))
        {
            try
            {
                // Waits for the service's first line, which it prints after its listener starts,
                // so no request arrives before it can be taken.
                service.StandardOutput.ReadLine();
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);

                Click("menuItem3", "MSFT");
                // The online rows match the offline ones, so the MSFT closes in stocks.csv must
                // end at 28.37 after a rise of 0.15.
                Assert.Equal(new[] { "Name=MICROSOFT CP", "Price=28.37", "Change=+0.15" }, Rows());

                // Each chart fetch releases its connection, so more fetches than the two a host
                // allows at once all answer.
                for (int i = 0; i < 3; i++)
                    Assert.Null(MessageOf(() => Click("menuItem4", "GOOG")));
                // 192 by 96 is the bitmap size that the chart service draws.
                Assert.Equal(new Size(192, 96), Field<PictureBox>("picGraph").Image.Size);
                Assert.True(Field<PictureBox>("picGraph").Visible);

                // NONE is not in stocks.csv, so the service answers 404 and the form shows a
                // message naming that status.
                Assert.Contains("404", MessageOf(() => Click("menuItem3", "NONE")));
            }
            finally
            {
                service.Kill();
            }
        }
    }
}
