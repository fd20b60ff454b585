using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using QBPreferencesLib;
using QuickBooks;
using Tallatix.QuickBooks.Lists;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the host through the stand-in: opens the example's company, sets its preferences and
/// shows the item list in a form, as the host's window does.
/// </summary>
public class ItemListTests : IDisposable
{
	readonly Form form = new Form { Width = 900, Height = 300 };
	readonly PreferencesClass pref;

	public ItemListTests()
	{
		CompanyFile.OpenFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "company.xml"));
		pref = new PreferencesClass();
	}

	public void Dispose()
	{
		form.Dispose();
	}

	CtrlItemList Show(Action<CtrlItemList> setUp = null)
	{
		CtrlItemList list = new CtrlItemList { Dock = DockStyle.Fill };
		setUp?.Invoke(list);
		form.Controls.Add(list);
		form.Show();
		Application.DoEvents();
		return list;
	}

	static string[] Column(CtrlItemList list, string name)
	{
		return list.TableControl.Rows.Cast<DataGridViewRow>().Select(row => Convert.ToString(row.Cells[name].Value)).ToArray();
	}

	static string[] Selected(CtrlItemList list)
	{
		return list.TableControl.SelectedRows.Cast<DataGridViewRow>().Select(row => Convert.ToString(row.Cells["ItemName"].Value)).OrderBy(name => name).ToArray();
	}

	[Fact]
	public void OpensActiveItemsByNameAndStoresTheFirstAsSelected()
	{
		CtrlItemList list = Show();

		Assert.Equal(new[] { "Bolts", "Bolts:Carriage", "Brackets", "Nuts", "O'Rings", "Washers" }, Column(list, "ItemName"));
		Assert.False(list.TableControl.Columns["IsHidden"].Visible);
		Assert.True(list.TableControl.Columns["ItemNumber"].Visible);
		Assert.Equal(new[] { "Bolts" }, Selected(list));
		Assert.Equal((2 << 16).ToString(), pref.get_DataFileRecord("XML:items", 1, "DetailCenterRecordNumber"));
		Assert.Contains("<ItemName>Bolts</ItemName>", list.XmlDetailsData);
	}

	[Fact]
	public void OpensWithTheStoredViewSelectionAndSort()
	{
		pref.set_DataFileRecord("XML:items", 2, "ListViewSelection", "SHOW_ALL");
		pref.set_DataFileRecord("XML:items", 1, "DetailCenterRecordNumber", (5 << 16).ToString());
		pref.set_DataFileRecord("XML:items", 2, "SortCol", "ItemSalesPrice");
		pref.set_DataFileRecord("XML:items", 2, "SortOrder", "DESC");
		pref.ItemNumbersEnabled = false;
		CtrlItemList list = Show();

		Assert.Equal(new[] { "10.00", "9.50", "6.25", "4.00", "2.20", "1.75", "0.80" }, Column(list, "ItemSalesPrice"));
		Assert.True(list.TableControl.Columns["IsHidden"].Visible);
		Assert.IsType<System.Drawing.Bitmap>(list.TableControl.Rows[3].Cells["IsHidden"].Value);
		Assert.False(list.TableControl.Columns["ItemNumber"].Visible);
		Assert.Equal(new[] { "Nuts" }, Selected(list));
#pragma warning disable 0618
		Assert.Equal(new XmlClass().get_ItemXMLRecord(5), list.XmlDetailsData);
#pragma warning restore 0618
	}
}
