// The host's part: opens the stand-in company from the data file beside it, stores the view
// menu's "show all" choice and shows the item list in a window.
using System;
using System.IO;
using System.Windows.Forms;
using QBPreferencesLib;
using QuickBooks;
using Tallatix.QuickBooks.Lists;

static class Program
{
	[STAThread]
	static void Main()
	{
		CompanyFile.OpenFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "company.xml"));
		new PreferencesClass().set_DataFileRecord("XML:items", 2, "ListViewSelection", "SHOW_ALL");
		Form form = new Form { Text = "Items", Width = 900, Height = 400 };
		form.Controls.Add(new CtrlItemList { Dock = DockStyle.Fill });
		Application.Run(form);
	}
}
