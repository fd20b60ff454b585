/*
 * xUnit tests that run CtrlItemList inside a real WinForms form after loading company.xml. They
 * check the rows shown, the selection, the values stored through PreferencesClass under
 * "XML:items", and the commands written to Console. Each test gets a new instance: the constructor
 * opens the company file, creates the preferences and sends Console output into a StringWriter,
 * and Dispose puts it back. Record numbers are stored shifted left by 16 bits, so record 2 is kept
 * as "131072". Parallel runs are turned off because Console.SetOut is process-wide, so concurrent
 * tests would mix their host output.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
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
	/// <summary>
	/// Disposing the form also disposes every list that Show added to it, including extra lists
	/// from repeated Show calls in one test.
	/// </summary>
	readonly Form form = new Form { Width = 900, Height = 300 };
	readonly PreferencesClass pref;
	/// <summary>
	/// Captured before the constructor redirects Console, so Dispose can restore the real writer.
	/// </summary>
	readonly TextWriter console = Console.Out;
	/// <summary>
	/// Collects everything the control writes to Console; tests search it for strings such as
	/// "Execute(...)" and "CallJSUpdate(13)".
	/// </summary>
	readonly StringWriter host = new StringWriter();

	public ItemListTests()
	{
		CompanyFile.OpenFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "company.xml"));
		pref = new PreferencesClass();
		Console.SetOut(host);
	}

	public void Dispose()
	{
		form.Dispose();
		Console.SetOut(console);
	}

	/// <summary>
	/// setUp runs before the control is added and shown, so Filter, SearchString and
	/// IsItemViewHierarchical are already in place when the rows first load. DoEvents handles
	/// pending messages so loading has finished before any assertion.
	/// </summary>
	CtrlItemList Show(Action<CtrlItemList> setUp = null)
	{
		CtrlItemList list = new CtrlItemList { Dock = DockStyle.Fill };
		setUp?.Invoke(list);
		form.Controls.Add(list);
		form.Show();
		Application.DoEvents();
		return list;
	}

	/// <summary>
	/// Reads one column's cell values in display order, as strings; Convert.ToString turns a null
	/// cell into an empty string.
	/// </summary>
	static string[] Column(CtrlItemList list, string name)
	{
		return list.TableControl.Rows.Cast<DataGridViewRow>().Select(row => Convert.ToString(row.Cells[name].Value)).ToArray();
	}

	/// <summary>
	/// The names are sorted so the result does not depend on the order of SelectedRows.
	/// </summary>
	static string[] Selected(CtrlItemList list)
	{
		return list.TableControl.SelectedRows.Cast<DataGridViewRow>().Select(row => Convert.ToString(row.Cells["ItemName"].Value)).OrderBy(name => name).ToArray();
	}

	/// <summary>
	/// Calls DataGridView's non-public handler by reflection with a synthetic single left click;
	/// row -1 addresses the column header.
	/// </summary>
	static void Click(CtrlItemList list, string handler, string column, int row)
	{
		typeof(DataGridView).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list.TableControl, new object[] { new DataGridViewCellMouseEventArgs(list.TableControl.Columns[column].Index, row, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)) });
	}

	[Fact]
	public void OpensActiveItemsByNameAndStoresTheFirstAsSelected()
	{
		CtrlItemList list = Show();

		Assert.Equal(new[] { "Bolts", "Bolts:Carriage", "Brackets", "Nuts", "O'Rings", "Washers" }, Column(list, "ItemName"));
		Assert.False(list.TableControl.Columns["IsHidden"].Visible);
		Assert.True(list.TableControl.Columns["ItemNumber"].Visible);
		Assert.Equal(new[] { "Bolts" }, Selected(list));
		// The first row, Bolts, is record 2, stored as 2 << 16 = 131072.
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

		// SHOW_ALL adds the hidden item, giving seven rows instead of six. "10.00" sorts before
		// "9.50", so the descending sort compares prices as numbers.
		Assert.Equal(new[] { "10.00", "9.50", "6.25", "4.00", "2.20", "1.75", "0.80" }, Column(list, "ItemSalesPrice"));
		Assert.True(list.TableControl.Columns["IsHidden"].Visible);
		Assert.IsType<System.Drawing.Bitmap>(list.TableControl.Rows[3].Cells["IsHidden"].Value);
		Assert.False(list.TableControl.Columns["ItemNumber"].Visible);
		Assert.Equal(new[] { "Nuts" }, Selected(list));
#pragma warning disable 0618
		// The obsolete warning is suppressed only around get_ItemXMLRecord; the details must equal
		// record 5's XML.
		Assert.Equal(new XmlClass().get_ItemXMLRecord(5), list.XmlDetailsData);
#pragma warning restore 0618
	}

	[Fact]
	public void SelectingRowsStoresTheRecordAndRefreshesTheDetails()
	{
		CtrlItemList list = Show();
		MultiSelectionEventArgs selection = null;
		list.MultiRowSelectionChangedEvent += (sender, e) => selection = e;

		// Moving the current cell to row 3 (Nuts) is enough to store the record, refresh the
		// details and notify the host.
		list.TableControl.CurrentCell = list.TableControl.Rows[3].Cells["ItemName"];

		Assert.Equal((5 << 16).ToString(), pref.get_DataFileRecord("XML:items", 1, "DetailCenterRecordNumber"));
		Assert.Contains("<ItemName>Nuts</ItemName>", list.XmlDetailsData);
		Assert.Equal(5, list.RecordNumber);
		Assert.Contains("CallJSUpdate(13)", host.ToString());

		list.TableControl.Rows[0].Selected = true;

		Assert.Equal(new[] { 2, 5 }, selection.SelectedRecordNumbers.OrderBy(record => record));
		Assert.Equal(new[] { (2 << 16).ToString(), (5 << 16).ToString() }, selection.SelectedRecNumbers.OrderBy(record => record.Length));
		// SelectedRecordNumber still follows the current row, record 5, even after row 0 joins the
		// selection.
		Assert.Equal(5, list.SelectedRecordNumber);
	}

	[Fact]
	public void HeaderClicksSortTheRowsAndAreRemembered()
	{
		CtrlItemList list = Show();
		list.TableControl.CurrentCell = list.TableControl.Rows[1].Cells["ItemName"];

		// B-9 sorts before B-10, so item numbers are ordered by their numeric part; plain text
		// order would put B-10 first. The current item keeps its selection through the re-sort.
		Click(list, "OnColumnHeaderMouseClick", "ItemNumber", -1);

		Assert.Equal(new[] { "B-9", "B-10", "B-11", "N-5", "O-3", "W-2" }, Column(list, "ItemNumber"));
		Assert.Equal("ItemNumber", pref.get_DataFileRecord("XML:items", 2, "SortCol"));
		Assert.Equal("ASC", pref.get_DataFileRecord("XML:items", 2, "SortOrder"));
		Assert.Equal(new[] { "Bolts:Carriage" }, Selected(list));

		// A second click on the same header flips the order to DESC, and a freshly shown list
		// reads that stored order, so W-2 comes first.
		Click(list, "OnColumnHeaderMouseClick", "ItemNumber", -1);

		Assert.Equal("DESC", pref.get_DataFileRecord("XML:items", 2, "SortOrder"));
		Assert.Equal("W-2", Column(Show(), "ItemNumber")[0]);

		// Clicking a different column starts it ascending again.
		Click(list, "OnColumnHeaderMouseClick", "ItemSalesPrice", -1);

		Assert.Equal(new[] { "0.80", "1.75", "2.20", "6.25", "9.50", "10.00" }, Column(list, "ItemSalesPrice"));
		Assert.Equal(new[] { "Bolts:Carriage" }, Selected(list));

		// After the stored record is cleared, re-sorting writes the current item back:
		// Bolts:Carriage is record 3, stored as 3 << 16 = 196608.
		pref.set_DataFileRecord("XML:items", 1, "DetailCenterRecordNumber", null);
		Click(list, "OnColumnHeaderMouseClick", "ItemName", -1);

		Assert.Equal((3 << 16).ToString(), pref.get_DataFileRecord("XML:items", 1, "DetailCenterRecordNumber"));
	}

	[Fact]
	public void GridClicksSendTheItemCommands()
	{
		pref.set_DataFileRecord("XML:items", 2, "ListViewSelection", "SHOW_ALL");
		CtrlItemList list = Show();
		Items items = new ApplicationClass().CompanyFile.Lists.Items;
		int rebuilds = 0;
		list.TableControl.DataSourceChanged += (sender, e) => rebuilds++;
		list.TableControl.CurrentCell = list.TableControl.Rows[1].Cells["ItemName"];

		// Clicking the IsHidden cell of record 2 sends CHANGE_ACTIVE_STATUS with RecNum 131072,
		// hides the item, rebuilds the grid once and shows a 12-pixel icon.
		Click(list, "OnCellMouseClick", "IsHidden", 1);

		Assert.Contains("Execute(qbw:item_forms?&action=CHANGE_ACTIVE_STATUS&RecNum=" + (2 << 16) + ")", host.ToString());
		Assert.True(items.Find(2 << 16).Hidden);
		Assert.Equal(1, rebuilds);
		Assert.Equal(12, ((System.Drawing.Image)list.TableControl.Rows[1].Cells["IsHidden"].Value).Width);

		// With rows 0 and 1 selected, one click on the IsHidden cell toggles both records (4 and
		// 2) in a single rebuild. The test then expects no hidden item, and the IsHidden column
		// disappears even under SHOW_ALL.
		list.TableControl.CurrentCell = list.TableControl.Rows[0].Cells["ItemName"];
		list.TableControl.Rows[1].Selected = true;
		Click(list, "OnCellMouseClick", "IsHidden", 0);

		Assert.False(items.Find(4 << 16).Hidden || items.Find(2 << 16).Hidden);
		Assert.Equal(2, rebuilds);
		Assert.False(list.TableControl.Columns["IsHidden"].Visible);

		// A click and a double-click; the host output must contain both the EDIT_NAME and the
		// open_notepad commands with shifted record numbers.
		Click(list, "OnCellMouseClick", "ItemName", 4);
		Click(list, "OnCellMouseDoubleClick", "ItemNumber", 5);

		Assert.Contains("Execute(qbw:item_forms?action=EDIT_NAME&RecNum=" + (5 << 16) + ")", host.ToString());
		Assert.Contains("Execute(qbw:open_notepad?&RecNum=" + (6 << 16) + ")", host.ToString());
	}

	[Fact]
	public void FollowsTheHostsChangesToTheItems()
	{
		pref.set_DataFileRecord("XML:items", 2, "ListViewSelection", "SHOW_ALL");
		// The short form lets only a few rows fit, so TopRowNumber has to scroll and can be
		// checked after changes.
		form.Height = 120;
		CtrlItemList list = Show();
		Lists lists = new ApplicationClass().CompanyFile.Lists;
		list.TableControl.CurrentCell = list.TableControl.Rows[4].Cells["ItemName"];
		list.TableControl.TopRowNumber = 2;

		// Renaming record 5 through the host keeps both its selection and the scroll position.
		lists.ChangeItem(5, "ItemName", "Hex nuts");

		Assert.Equal(new[] { "Hex nuts" }, Selected(list));
		Assert.Equal(2, list.TableControl.TopRowNumber);

		lists.AddItem(new System.Xml.Linq.XElement("Item", new System.Xml.Linq.XElement("ItemName", "Clips"), new System.Xml.Linq.XElement("ItemNumber", "C-1")));

		Assert.Contains("Clips", Column(list, "ItemName"));
		Assert.Equal(new[] { "Anchors" }, Selected(list));
		Assert.Contains("CallJSUpdate(13)", host.ToString());

		// After the deletion the rows stay in name order and no hidden item is expected in view,
		// so the IsHidden column is hidden.
		lists.DeleteItems(4, 1);

		Assert.Equal(new[] { "Bolts", "Bolts:Carriage", "Brackets", "Clips", "Hex nuts", "O'Rings" }, Column(list, "ItemName"));
		Assert.False(list.TableControl.Columns["IsHidden"].Visible);

		// The default sort is ItemName ascending, so this click reverses it.
		Click(list, "OnColumnHeaderMouseClick", "ItemName", -1);

		Assert.Equal(new[] { "O'Rings", "Hex nuts", "Clips", "Brackets", "Bolts:Carriage", "Bolts" }, Column(list, "ItemName"));
	}

	[Fact]
	public void DropsChangedItemsThatLeaveTheFilteredActiveView()
	{
		// The filter applies to the active view: renaming record 2 away from "B" and hiding record
		// 7 both remove their rows, leaving only Bolts:Carriage.
		CtrlItemList list = Show(control => control.Filter = "B");
		Lists lists = new ApplicationClass().CompanyFile.Lists;

		lists.ChangeItem(2, "ItemName", "Hex bolts");
		lists.ChangeItem(7, "IsHidden", "true");

		Assert.Equal(new[] { "Bolts:Carriage" }, Column(list, "ItemName"));
	}

	[Fact]
	public void ColumnsFollowTheHostsListAndKeepTheUsersWidths()
	{
		// With item numbers disabled, the ItemNumber column still exists but is not visible.
		pref.ItemNumbersEnabled = false;
		CtrlItemList list = Show();
		Lists lists = new ApplicationClass().CompanyFile.Lists;
		DataGridViewColumnCollection columns = list.TableControl.Columns;

		Assert.Equal(new[] { "IsHidden", "ItemName", "ItemNumber", "ItemType", "SalesDescription", "ItemSalesPrice", "QuantityOnHand", "CustomFinish" }, columns.Cast<DataGridViewColumn>().Select(column => column.Name));
		Assert.Equal(200, columns["SalesDescription"].Width);
		Assert.Equal(DataGridViewTriState.False, columns["QuantityOnHand"].Resizable);
		Assert.Equal(DataGridViewAutoSizeColumnMode.Fill, columns["CustomFinish"].AutoSizeMode);

		// ColumnsList holds "column,width|" pairs. Resizing ItemType writes "2,130" to the host,
		// and a new list picks up that width.
		columns["ItemType"].Width = 130;

		Assert.Equal("0,160|1,80|2,130|4,200|5,80|11,80|", lists.Items.ColumnsList);
		Assert.Equal(130, Show().TableControl.Columns["ItemType"].Width);

		// SetColumns replaces the column set, but the width the user chose for ItemType (130) wins
		// over the list's 100.
		lists.SetColumns("0,160|1,80|2,100|16,90|");

		Assert.Equal(new[] { "IsHidden", "ItemName", "ItemNumber", "ItemType", "PurchasingNetPrice", "CustomFinish" }, columns.Cast<DataGridViewColumn>().Select(column => column.Name));
		Assert.Equal(130, columns["ItemType"].Width);
		Assert.Equal(90, columns["PurchasingNetPrice"].Width);
		Assert.False(columns["ItemNumber"].Visible);

		// AskDefaultWidth restores the list's widths and writes them back, so PurchasingNetPrice's
		// 90 becomes 100.
		lists.AskDefaultWidth();

		Assert.Equal(100, columns["ItemType"].Width);
		Assert.Equal("0,160|1,80|2,100|16,100|", lists.Items.ColumnsList);
	}

	[Fact]
	public void FiltersAndSearchesTheItems()
	{
		CtrlItemList clicked = Show(control =>
		{
			// FilterClicked set before the first load is reset to false, and SelectedRecordNumber
			// 5 is stored as 327680.
			control.FilterClicked = true;
			control.SelectedRecordNumber = 5;
		});

		Assert.False(clicked.FilterClicked);
		Assert.Equal((5 << 16).ToString(), pref.get_DataFileRecord("XML:items", 1, "DetailCenterRecordNumber"));
		// Filtering ignores case and treats "B*" like "B". SearchString matches names unless
		// SearchCriteria picks another column, and an apostrophe is matched literally.
		Assert.Equal(new[] { "Bolts", "Bolts:Carriage", "Brackets" }, Column(Show(control => control.Filter = "b"), "ItemName"));
		Assert.Equal(new[] { "Bolts", "Bolts:Carriage", "Brackets" }, Column(Show(control => control.Filter = "B*"), "ItemName"));
		Assert.Equal(new[] { "Bolts", "Bolts:Carriage" }, Column(Show(control => control.SearchString = "bolt"), "ItemName"));
		Assert.Equal(new[] { "Brackets", "Nuts" }, Column(Show(control =>
		{
			control.SearchString = "bolt";
			control.SearchCriteria = "SalesDescription";
		}), "ItemName"));
		Assert.Equal(new[] { "O'Rings" }, Column(Show(control => control.SearchString = "o'r"), "ItemName"));
	}

	[Fact]
	public void ShowsSubItemsRightUnderTheirParents()
	{
		// In hierarchical view the parents follow the stored DESC name sort, and each sub-item
		// sits right under its parent. It shows only its last name segment and number, each
		// indented by four spaces.
		pref.set_DataFileRecord("XML:items", 2, "SortCol", "ItemName");
		pref.set_DataFileRecord("XML:items", 2, "SortOrder", "DESC");
		CtrlItemList list = Show(control => control.IsItemViewHierarchical = true);

		Assert.Equal(new[] { "Washers", "O'Rings", "Nuts", "Brackets", "Bolts", "    Carriage" }, Column(list, "ItemName"));
		Assert.Equal("    B-9", Column(list, "Number")[5]);

		// The Number column is hidden once item numbers are disabled.
		pref.ItemNumbersEnabled = false;

		Assert.False(Show(control => control.IsItemViewHierarchical = true).TableControl.Columns["Number"].Visible);
	}
}
