/*
 * A small Windows Forms stock viewer. The user types a symbol, then Options menu items either fill
 * a three-row name/value list with quote fields or show a chart image, and showing one hides the
 * other. Both paths go through a Get method that checks the shared offline flag: it either
 * downloads through a Retrieve method or uses built-in data for three symbols. Any exception
 * becomes a message box and a null result.
 */
#region Using directives

using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;

#endregion

namespace SmartStock
{
	public class Form1 : System.Windows.Forms.Form
	{
		#region Member Variables
        private const System.PlatformID SYMBIAN_OS = (System.PlatformID)192;
		/// <summary>
		/// {0} takes the symbol and {1} the field codes passed by the caller.
		/// </summary>
		private string yahooQuote = "http://finance.yahoo.com/d/quotes.csv?s={0}&f={1}";
		/// <summary>
		/// {0} takes the symbol.
		/// </summary>
		private string yahooGraph = "http://de.ichart.yahoo.com/t?s={0}";
		private string graph = Path.Combine(Path.GetTempPath(),"graph.png");
		private System.Windows.Forms.TextBox txtSymbol;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem mnuOffline;
		private System.Windows.Forms.ListView lstResults;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.PictureBox picGraph;
		private bool offline = false;
		/// <summary>
		/// Canned offline replies laid out like a split quote line (symbol, name, price, change),
		/// so indexes 1 to 3 match what menuItem3_Click reads.
		/// </summary>
		private string[] googData = new string[] { "GOOG", "GOOGLE", "427.30", "-0.14" };
		private string[] msftData = new string[] { "MSFT", "MICROSOFT CP", "28.37", "+0.15" };
		private string[] amznData = new string[] { "AMZN", "AMAZON.COM INC", "33.32", "-0.23" };
		#endregion

		#region Ctor/Dtor
		public Form1()
		{
			// Required for Windows Form Designer support
			InitializeComponent();
			// Replaces the designer text so the menu shows the current flag value, false at start.
			mnuOffline.Text = $"Offline : {offline}";
			// Resets the wait cursor that Main sets before constructing the form.
			Cursor.Current = Cursors.Default;
		}

		// Clean up any resources being used.
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            var resources = new System.Resources.ResourceManager(typeof(Form1));
            this.txtSymbol = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.mnuOffline = new System.Windows.Forms.MenuItem();
            this.lstResults = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.picGraph = new System.Windows.Forms.PictureBox();
            // 
            // txtSymbol
            // 
            this.txtSymbol.Location = new System.Drawing.Point(3, 22);
            this.txtSymbol.Size = new System.Drawing.Size(165, 25);
            this.txtSymbol.Text = "";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(0, 1);
            this.label1.Size = new System.Drawing.Size(152, 22);
            this.label1.Text = "Stock Symbol :";
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Exit";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.MenuItems.Add(this.menuItem3);
            this.menuItem2.MenuItems.Add(this.menuItem4);
            this.menuItem2.MenuItems.Add(this.mnuOffline);
            this.menuItem2.Text = "Options";
            // 
            // menuItem3
            // 
            this.menuItem3.Text = "Current Data";
            this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Text = "Performance";
            this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
            // 
            // mnuOffline
            // 
            this.mnuOffline.Text = "Offline Demo";
            this.mnuOffline.Click += new System.EventHandler(this.mnuOffline_Click);
            // 
            // lstResults
            // 
            this.lstResults.Columns.Add(this.columnHeader1);
            this.lstResults.Columns.Add(this.columnHeader2);
            this.lstResults.Location = new System.Drawing.Point(3, 54);
            this.lstResults.Size = new System.Drawing.Size(165, 109);
            this.lstResults.View = System.Windows.Forms.View.Details;
            this.lstResults.Visible = false;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 60;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Value";
            this.columnHeader2.Width = 120;
            // 
            // picGraph
            // 
            this.picGraph.Location = new System.Drawing.Point(0, 42);
            this.picGraph.Size = new System.Drawing.Size(173, 105);
            this.picGraph.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picGraph.Visible = false;
            // 
            // Form1
            // 
            this.Controls.Add(this.txtSymbol);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lstResults);
            this.Controls.Add(this.picGraph);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu1;
            this.Text = "Yahoo Stock";
        }
		#endregion

        static void Main()
        {
            // Set before the form is built so the busy cursor covers InitializeComponent; the
            // constructor puts back the default.
            Cursor.Current = Cursors.WaitCursor;
            Application.Run(new Form1());
        }

		#region Menu events
		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void mnuOffline_Click(object sender, System.EventArgs e)
		{
			// Only changes where later requests get data; results already shown stay as they are.
			offline = !offline;
			mnuOffline.Text = $"Offline : {offline}";
			if(offline)
				label1.Text = "Stock Symbol (offline):";
			else
				label1.Text = "Stock Symbol :";
		}
		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			if(txtSymbol.Text == string.Empty)
				return;

			using(WaitCursor dummy = new WaitCursor())
			{
				// Null means the error was already shown, so the list is left unchanged; a
				// non-null array needs at least four entries because indexes 1 to 3 are read.
				string[] data = GetYahooData(txtSymbol.Text,"snl1c1");
				
				if(data != null)
				{
					// Each row is a label in the Name column with its value added as a subitem
					// that fills the Value column.
					lstResults.Items.Clear();

					ListViewItem nameItem = new ListViewItem();
					nameItem.Text = "Name";
					ListViewItem priceItem = new ListViewItem();
					priceItem.Text = "Price";
					ListViewItem changeItem = new ListViewItem();
					changeItem.Text = "Change";

					ListViewItem.ListViewSubItem nameSubItem = new ListViewItem.ListViewSubItem();
					nameSubItem.Text = data[1];
					ListViewItem.ListViewSubItem priceSubItem = new ListViewItem.ListViewSubItem();
					priceSubItem.Text = data[2];
					ListViewItem.ListViewSubItem changeSubItem = new ListViewItem.ListViewSubItem();
					changeSubItem.Text = data[3];

					nameItem.SubItems.Add(nameSubItem);
					priceItem.SubItems.Add(priceSubItem);
					changeItem.SubItems.Add(changeSubItem);

					lstResults.Items.Add(nameItem);
					lstResults.Items.Add(priceItem);
					lstResults.Items.Add(changeItem);

					// The list and picture box overlap, so the one shown is also raised and the
					// other hidden.
					lstResults.BringToFront();
					lstResults.Visible = true;
					picGraph.Visible = false;
				}
			}
		}

		private void menuItem4_Click(object sender, System.EventArgs e)
		{
			if(txtSymbol.Text == string.Empty)
				return;

			using(WaitCursor dummy = new WaitCursor())
			{
				// On failure imgData is null and the picture box keeps whatever image it already
				// held, which is still made visible below.
				Bitmap imgData = GetYahooGraph(txtSymbol.Text);
				if(imgData != null)
					picGraph.Image = imgData;
			}
			lstResults.Visible = false;
			picGraph.Visible = true;
			picGraph.BringToFront();
		}
		#endregion

        #region Yahoo methods
        private string[] GetYahooData(string symbol, string parameters)
        {
            // The URI is built even in offline mode, where it goes unused.
            string uri = string.Format(yahooQuote, symbol, parameters);
            try
            {
                if (!offline)
                    return RetrieveData(uri);

                // Offline matching ignores case, e.g. "msft" returns msftData; any other symbol
                // throws and ends as a message box and null.
                switch (symbol.ToUpper())
                {
                    case "MSFT":
                        return msftData;
                    case "GOOG":
                        return googData;
                    case "AMZN":
                        return amznData;
                    default:
                        throw new Exception("Only the following are supported in offline mode: AMZN, GOOG, MSFT");
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Offline images come from embedded resources named after the uppercased symbol, e.g.
        /// "amzn" loads SmartStock.offline.AMZN.png.
        /// </summary>
        private Bitmap GetYahooGraph(string symbol)
        {
            string uri = string.Format(yahooGraph, symbol);
            try
            {
                if (offline)
                {
                    // Checks the text box rather than symbol; the only caller passes
                    // txtSymbol.Text, so both hold the same string.
                    if(Array.IndexOf(new string[] { "AMZN", "GOOG", "MSFT" }, txtSymbol.Text.ToUpper())>=0)
                        return new Bitmap(GetType().Assembly.GetManifestResourceStream($"SmartStock.offline.{symbol.ToUpper()}.png"));
                    else
                        throw new Exception("Only the following are supported in offline mode: AMZN, GOOG, MSFT");
                }
                // The bitmap is decoded from the graph copied out of the response.
                return new Bitmap(RetrieveGraph(uri));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }
        #endregion

		#region Retrieve
		private static string[] RetrieveData(string requestUri)
		{
			// Returns the whole response body split at every comma, e.g. "a,b,c,d" gives four
			// strings, the last keeping any trailing line break.
			HttpWebRequest httpRequest = (HttpWebRequest) WebRequest.Create(requestUri);
			HttpWebResponse httpResponse = (HttpWebResponse) httpRequest.GetResponse();
			if (httpResponse.StatusCode != HttpStatusCode.OK)
			{
				// A non-OK status is reported here and gives null, which menuItem3_Click treats as
				// a handled failure.
				MessageBox.Show(string.Format("Http Error : {0}",httpResponse.StatusCode));
				return null;
			}

			using(StreamReader readStream = new StreamReader(httpResponse.GetResponseStream()))
			{
				string results = readStream.ReadToEnd();
				return results.Split(new char[] {','});
			}
		}

		private Stream RetrieveGraph(string requestUri)
		{
			// Unlike RetrieveData, a non-OK status is thrown so GetYahooGraph's catch reports it.
			HttpWebRequest httpRequest = (HttpWebRequest) WebRequest.Create(requestUri);
			using(HttpWebResponse httpResponse = (HttpWebResponse) httpRequest.GetResponse())
			{
				if (httpResponse.StatusCode != HttpStatusCode.OK)
					throw new Exception(string.Format("Http Error : {0}",httpResponse.StatusCode));

				// The graph is copied out so the response and its connection are released here.
				MemoryStream graph = new MemoryStream();
				httpResponse.GetResponseStream().CopyTo(graph);
				// Rewound so Bitmap decodes from the start of the copied bytes.
				graph.Position = 0;
				return graph;
			}
		}
		#endregion
	}
}
