using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Tallatix.QuickBooks.Lists
{
	/// <summary>
	/// Base of the list controls: a grid of the list's records, the data behind it, the selection,
	/// and the events that tell the container what the user did.
	/// </summary>
	public abstract class CtrlList : UserControl
	{
		#region "Fields"

		/// <summary>The records, one table loaded from the list's XML.</summary>
		private DataSet dataSet = new DataSet();
		/// <summary>The filtered, sorted rows that the grid shows.</summary>
		private DataView dataView;
		/// <summary>The selected records.</summary>
		private readonly List<int> selectedRecordNumbers = new List<int>();
		/// <summary>Rows that RefreshControl selects.</summary>
		private readonly List<int> selectedRowNumbers = new List<int>();
		/// <summary>Image column of the table made from each source column.</summary>
		private readonly Dictionary<string, string> imageColumns = new Dictionary<string, string>();
		/// <summary>Top row kept by SaveTopRowIndex.</summary>
		private int topRowIndex;
		/// <summary>Above 0 while the control changes the grid itself, when no user event is raised.</summary>
		private int busy;

		#endregion

		#region "Events"

		/// <summary>A command for the host.</summary>
		public event EventHandler<QBCommandEventArgs> QBCommandEvent;
		/// <summary>A data-file record to read or write.</summary>
		public event EventHandler<DataFileRecordEventArgs> DataFileRecordEvent;
		/// <summary>The details of the selection are to be updated.</summary>
		public event EventHandler UpdateEvent;
		/// <summary>The current row changed.</summary>
		public event EventHandler<SelectionEventArgs> RowSelectionChangedEvent;
		/// <summary>The selected rows changed.</summary>
		public event EventHandler<MultiSelectionEventArgs> MultiRowSelectionChangedEvent;

		#endregion

		/// <summary>Creates the grid and follows what the user does in it.</summary>
		protected CtrlList()
		{
			TableControl = new TableControl
			{
				Dock = DockStyle.Fill,
				AutoGenerateColumns = false,
				SelectionMode = DataGridViewSelectionMode.FullRowSelect,
				MultiSelect = true,
				ReadOnly = true,
				AllowUserToAddRows = false,
				RowHeadersVisible = false
			};
			Controls.Add(TableControl);
			TableControl.SelectionChanged += TableControl_SelectionChanged;
			TableControl.ColumnHeaderMouseClick += TableControl_ColumnHeaderMouseClick;
			TableControl.CellMouseClick += TableControl_CellMouseClick;
			TableControl.CellMouseDoubleClick += TableControl_CellMouseDoubleClick;
			TableControl.ColumnWidthChanged += TableControl_ColumnWidthChanged;
		}

		#region "Properties"

		/// <summary>The grid.</summary>
		public TableControl TableControl { get; private set; }
		/// <summary>Name filter set by the host: "*" for all, "A" or "A*" for names starting with A.</summary>
		public string Filter { get; set; }
		/// <summary>Text that the SearchCriteria column must contain.</summary>
		public string SearchString { get; set; }
		/// <summary>Column searched for SearchString; empty for the name column.</summary>
		public string SearchCriteria { get; set; }
		/// <summary>Set by the host when the load follows a filter click.</summary>
		public bool FilterClicked { get; set; }
		/// <summary>Whether sub-items are shown under their parents.</summary>
		public bool IsItemViewHierarchical { get; set; }
		/// <summary>XML of the selected record, read by the host.</summary>
		public string XmlDetailsData { get; set; }
		/// <summary>The selected record, read by the host.</summary>
		public int RecordNumber { get; set; }
		/// <summary>Whether inactive records are listed.</summary>
		public bool IsShowAll { get; set; }
		/// <summary>Whether the number and price columns sort by their sort-key columns.</summary>
		public bool IsItemTable { get; set; }
		/// <summary>Record of the current row.</summary>
		public int SelectedRecordNumber { get; set; }
		/// <summary>The current row.</summary>
		public int SelectedRowNumber { get; set; }
		/// <summary>"ASC" or "DESC".</summary>
		public string SortOrder { get; set; }
		/// <summary>Name of the grid column the rows are sorted by.</summary>
		public string SortedColumnName { get; set; }

		/// <summary>Record of the first grid row, 0 if there is none.</summary>
		protected int GetFirstRecordNumber
		{
			get { return GetRecordNumberFromTableControl(0); }
		}

		/// <summary>The records' table.</summary>
		private DataTable Table
		{
			get { return dataSet.Tables[0]; }
		}

		#endregion

		#region "Abstract members"

		/// <summary>Stores the column widths, or the default widths.</summary>
		protected abstract void SavecolumnsWidth(bool bSaveDefaultWidth);

		/// <summary>Shows or hides the hidden-status column.</summary>
		protected abstract void UpdateHiddenColumn();

		#endregion

		#region "Data"

		/// <summary>Loads the list's XML into a fresh table.</summary>
		protected void SetXmlToDataSet(string xml)
		{
			dataSet = new DataSet { Locale = CultureInfo.InvariantCulture };
			dataSet.ReadXml(new StringReader(xml));
		}

		/// <summary>Loads the list's XML again.</summary>
		protected void ReloadDataFromXml(string xml)
		{
			SetXmlToDataSet(xml);
		}

		/// <summary>Adds a column, or sets it again, with a value made from each row.</summary>
		private void SetColumn(string name, Type type, Func<DataRow, object> value)
		{
			if (!Table.Columns.Contains(name))
			{
				Table.Columns.Add(name, type);
			}
			foreach (DataRow row in Table.Rows)
			{
				row[name] = value(row);
			}
		}

		/// <summary>Level of a record: the number of ':' in its name.</summary>
		private static int Level(DataRow row)
		{
			return row["ItemName"].ToString().Count(c => c == ':');
		}

		/// <summary>Text indented by the record's level.</summary>
		private static string Indent(DataRow row, object text)
		{
			return new string(' ', 4 * Level(row)) + text;
		}

		/// <summary>Adds the level of each record.</summary>
		protected void AddTextLevelColumnToDataTable(string name)
		{
			SetColumn(name, typeof(int), row => Level(row));
		}

		/// <summary>Adds ItemNameWS: the last part of the name, indented by level.</summary>
		protected void AddNameWithSpacesColumn()
		{
			SetColumn("ItemNameWS", typeof(string), row => Indent(row, row["ItemName"].ToString().Split(':').Last()));
		}

		/// <summary>Adds ItemNumberWS: the item number, indented by level.</summary>
		protected void AddNumberWithSpacesColumn()
		{
			SetColumn("ItemNumberWS", typeof(string), row => Indent(row, row["ItemNumber"]));
		}

		/// <summary>Adds AlphaNumWS: the item number with its digit runs zero-padded, so B-9 sorts before B-10.</summary>
		protected void AddAlphaNumericNumberColumn()
		{
			SetColumn("AlphaNumWS", typeof(string), row => Regex.Replace(row["ItemNumber"].ToString(), @"\d+", digits => digits.Value.PadLeft(10, '0')));
		}

		/// <summary>Adds ItemSalesPriceWS: the price with two decimals, right-aligned in width characters.</summary>
		protected void AddItemPriceColumn(int width)
		{
			SetColumn("ItemSalesPriceWS", typeof(string), row => (row["ItemSalesPrice"] is DBNull ? string.Empty
				: decimal.Parse(row["ItemSalesPrice"].ToString(), CultureInfo.InvariantCulture).ToString("F2", CultureInfo.InvariantCulture)).PadLeft(width));
		}

		/// <summary>
		/// Adds the column target, holding the image of the type where source is true, else an
		/// empty image.
		/// </summary>
		protected void AddImageColumnToDataTable(string source, string target, ImageType type)
		{
			Bitmap image = new Bitmap(12, 12);
			using (Graphics graphics = Graphics.FromImage(image))
			using (Pen pen = new Pen(Color.Firebrick, 2))
			{
				graphics.DrawLine(pen, 2, 2, 9, 9);
				graphics.DrawLine(pen, 9, 2, 2, 9);
			}
			Bitmap empty = new Bitmap(1, 1);
			imageColumns[source] = target;
			SetColumn(target, typeof(Image), row => Table.Columns.Contains(source) && string.Equals(row[source].ToString(), "true", StringComparison.OrdinalIgnoreCase) ? image : empty);
		}

		/// <summary>Allows or refuses empty values in a column.</summary>
		protected void AllowNullsInDataColumn(string name, bool allow)
		{
			Table.Columns[name].AllowDBNull = allow;
		}

		/// <summary>Removes the row of a record.</summary>
		protected void RemoveRow(int recordNumber)
		{
			Quietly(() =>
			{
				foreach (DataRow row in Table.Select().Where(row => RecordOf(row) == recordNumber))
				{
					Table.Rows.Remove(row);
				}
			});
		}

		/// <summary>Removes the rows of records.</summary>
		protected void RemoveRow(List<int> recordNumbers)
		{
			recordNumbers.ForEach(RemoveRow);
		}

		/// <summary>
		/// Filters the rows: names starting with filter ("*" for all) and, with a search string,
		/// the criteria column (the name column when empty) containing it.
		/// </summary>
		protected void FilterList(string filter, string search, string criteria, bool caseSensitive)
		{
			Table.CaseSensitive = caseSensitive;
			List<string> conditions = new List<string>();
			string start = (filter ?? string.Empty).TrimEnd('*');
			if (start.Length > 0)
			{
				conditions.Add("ItemName LIKE '" + start.Replace("'", "''") + "*'");
			}
			if (!string.IsNullOrEmpty(search))
			{
				conditions.Add("[" + (string.IsNullOrEmpty(criteria) ? "ItemName" : criteria) + "] LIKE '*" + search.Replace("'", "''") + "*'");
			}
			dataView = new DataView(Table) { RowFilter = string.Join(" AND ", conditions) };
		}

		/// <summary>The filter as names are compared with it: upper case, without '*'.</summary>
		protected static string AlternateFilterIfAny(string filter)
		{
			return filter.ToUpper(CultureInfo.InvariantCulture).Replace("*", string.Empty);
		}

		#endregion

		#region "Binding and sorting"

		/// <summary>With no or an unknown sort column, sorts by the first text column, ascending.</summary>
		protected void SetDefaultSortColumn()
		{
			if (string.IsNullOrEmpty(SortedColumnName) || !TableControl.Columns.Contains(SortedColumnName))
			{
				SortedColumnName = TableControl.Columns.OfType<DataGridViewTextBoxColumn>().Select(column => column.Name).FirstOrDefault();
				SortOrder = "ASC";
			}
		}

		/// <summary>
		/// Binds the filtered rows sorted by the sort column, and restores the top row and the
		/// selected records' rows.
		/// </summary>
		protected void BindData()
		{
			Quietly(() =>
			{
				string key = SortedColumnName;
				if (IsItemTable && key == "ItemNumber")
				{
					key = "AlphaNumWS";
				}
				else if (IsItemTable && key == "ItemSalesPrice")
				{
					key = "ItemSalesPriceWS";
				}
				else if (key != null && !Table.Columns.Contains(key) && TableControl.Columns.Contains(key))
				{
					key = TableControl.Columns[key].DataPropertyName;
				}
				dataView.Sort = key != null && Table.Columns.Contains(key) ? "[" + key + "] " + (SortOrder == "DESC" ? "DESC" : "ASC") : string.Empty;
				TableControl.DataSource = dataView;
				SortHierarcialDataGrid();
				TableControl.TopRowNumber = topRowIndex;
				SelectRows(selectedRecordNumbers.Select(GetSelectedRowNumber));
			});
		}

		/// <summary>
		/// In the hierarchical view, puts each sub-item right under its parent, keeping the sort
		/// among siblings.
		/// </summary>
		protected void SortHierarcialDataGrid()
		{
			if (!IsItemViewHierarchical || dataView == null)
			{
				return;
			}
			Quietly(() =>
			{
				List<DataRow> rows = dataView.Cast<DataRowView>().Select(view => view.Row).ToList();
				HashSet<string> names = new HashSet<string>(rows.Select(row => row["ItemName"].ToString()));
				Func<DataRow, string> parentOf = row =>
				{
					string name = row["ItemName"].ToString();
					string parent = name.Contains(':') ? name.Substring(0, name.LastIndexOf(':')) : null;
					return parent != null && names.Contains(parent) ? parent : null;
				};
				if (!Table.Columns.Contains("TreeOrder"))
				{
					Table.Columns.Add("TreeOrder", typeof(int));
				}
				int order = 0;
				Action<string> place = null;
				place = parent =>
				{
					foreach (DataRow row in rows.Where(row => parentOf(row) == parent))
					{
						row["TreeOrder"] = order++;
						place(row["ItemName"].ToString());
					}
				};
				place(null);
				dataView.Sort = "TreeOrder";
			});
		}

		/// <summary>
		/// When on, the name column shows ItemNameWS and the ItemNumber column, renamed Number,
		/// shows ItemNumberWS.
		/// </summary>
		protected void ShowItemHierarchicalView(bool on)
		{
			if (on)
			{
				ForColumn("ItemName", column => column.DataPropertyName = "ItemNameWS");
				ForColumn("ItemNumber", column =>
				{
					column.Name = "Number";
					column.DataPropertyName = "ItemNumberWS";
				});
				// The grid takes the new bindings when it is bound again.
				Quietly(() => TableControl.DataSource = null);
				BindData();
			}
		}

		#endregion

		#region "Records and selection"

		/// <summary>The full record number, as the host's events carry it: the record number in the upper 16 bits.</summary>
		protected static string GetFullRecordNumber(string list, int recordNumber)
		{
			return (recordNumber << 16).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>The record number of a full record number.</summary>
		protected static int ExtractRecordNumber(string fullRecordNumber)
		{
			return int.Parse(fullRecordNumber, CultureInfo.InvariantCulture) >> 16;
		}

		/// <summary>The record number of a table row.</summary>
		private static int RecordOf(DataRow row)
		{
			return Convert.ToInt32(row["RecordNumber"], CultureInfo.InvariantCulture);
		}

		/// <summary>The grid row of a record, -1 if none.</summary>
		protected int GetSelectedRowNumber(int recordNumber)
		{
			for (int row = 0; row < TableControl.RowCount; row++)
			{
				if (GetRecordNumberFromTableControl(row) == recordNumber)
				{
					return row;
				}
			}
			return -1;
		}

		/// <summary>The record of a grid row, 0 if none.</summary>
		protected int GetRecordNumberFromTableControl(int row)
		{
			DataRowView view = row >= 0 && row < TableControl.RowCount ? TableControl.Rows[row].DataBoundItem as DataRowView : null;
			return view == null ? 0 : RecordOf(view.Row);
		}

		/// <summary>The record if the view holds it, else the first record.</summary>
		protected int GetSelectedRecordNumberFromDataManager(int recordNumber)
		{
			return dataView != null && dataView.Cast<DataRowView>().Any(view => RecordOf(view.Row) == recordNumber) ? recordNumber : GetFirstRecordNumber;
		}

		/// <summary>Adds a record to the selected records.</summary>
		protected void AddRecordNumberToSelectedRecordNumberList(int recordNumber)
		{
			if (!selectedRecordNumbers.Contains(recordNumber))
			{
				selectedRecordNumbers.Add(recordNumber);
			}
		}

		/// <summary>Replaces the selected records.</summary>
		protected void AddRecordNumberToSelectedRecordNumberList(List<int> recordNumbers, List<string> recNumbers)
		{
			selectedRecordNumbers.Clear();
			selectedRecordNumbers.AddRange(recordNumbers);
		}

		/// <summary>Queues a row for RefreshControl to select.</summary>
		protected void AddRowNumberToSelectedRowNumberList(int row)
		{
			selectedRowNumbers.Add(row);
		}

		/// <summary>Selects the queued rows and the row of SelectedRecordNumber, scrolled into view.</summary>
		protected void RefreshControl()
		{
			SelectRows(selectedRowNumbers.ToList());
			selectedRowNumbers.Clear();
		}

		/// <summary>
		/// After a rebuild, asks the container for the stored selection and selects the selected
		/// records' rows.
		/// </summary>
		protected void SelectDataGridRows()
		{
			DataFileRecordEventArgs stored = new DataFileRecordEventArgs { ActionType = DfrAction.DfrGet, KeyName = "DetailCenterRecordNumber" };
			DataFileRecordEvent?.Invoke(this, stored);
			int recordNumber;
			if (int.TryParse(stored.FieldValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out recordNumber))
			{
				SelectedRecordNumber = recordNumber;
			}
			SelectRows(selectedRecordNumbers.Select(GetSelectedRowNumber));
		}

		/// <summary>Makes the row of SelectedRecordNumber current and selects it with the given rows.</summary>
		private void SelectRows(IEnumerable<int> rows)
		{
			Quietly(() =>
			{
				TableControl.ClearSelection();
				TableControl.SelectedRowNumber = GetSelectedRowNumber(SelectedRecordNumber);
				foreach (int row in rows.Where(row => row >= 0 && row < TableControl.RowCount))
				{
					TableControl.Rows[row].Selected = true;
				}
			});
		}

		/// <summary>Keeps the top row for the next BindData.</summary>
		protected void SaveTopRowIndex()
		{
			topRowIndex = TableControl.TopRowNumber;
		}

		/// <summary>The records of the selected rows.</summary>
		private List<int> SelectedRecords()
		{
			return TableControl.SelectedRows.Cast<DataGridViewRow>().Select(row => GetRecordNumberFromTableControl(row.Index)).ToList();
		}

		#endregion

		#region "Columns"

		/// <summary>Runs an action on a grid column, if the grid has it.</summary>
		private void ForColumn(string name, Action<DataGridViewColumn> action)
		{
			if (TableControl.Columns.Contains(name))
			{
				Quietly(() => action(TableControl.Columns[name]));
			}
		}

		/// <summary>Adds a text column bound to the table column of that name.</summary>
		protected void AddTextColumnToDataGrid(string name, string header, HorizontalAlignment align, int width)
		{
			DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn { Name = name, DataPropertyName = name, HeaderText = header, Width = width, SortMode = DataGridViewColumnSortMode.NotSortable };
			column.DefaultCellStyle.Alignment = align == HorizontalAlignment.Right ? DataGridViewContentAlignment.MiddleRight : DataGridViewContentAlignment.MiddleLeft;
			Quietly(() => TableControl.Columns.Add(column));
		}

		/// <summary>Adds a column showing the image column made from name; -1 for the default width.</summary>
		protected void AddImageColumnToDataGrid(string name, int width)
		{
			DataGridViewImageColumn column = new DataGridViewImageColumn { Name = name, DataPropertyName = imageColumns.ContainsKey(name) ? imageColumns[name] : name, SortMode = DataGridViewColumnSortMode.NotSortable };
			if (width != -1)
			{
				column.Width = width;
			}
			Quietly(() => TableControl.Columns.Add(column));
		}

		/// <summary>Adds a text column for each table column named Custom….</summary>
		protected void AddItemsCustomizedColumnToDataGrid()
		{
			foreach (DataColumn column in Table.Columns.Cast<DataColumn>().Where(column => column.ColumnName.StartsWith("Custom", StringComparison.Ordinal)).ToList())
			{
				AddTextColumnToDataGrid(column.ColumnName, column.ColumnName.Substring(6), HorizontalAlignment.Left, 100);
			}
		}

		/// <summary>Hides or shows a column.</summary>
		protected void HideColumn(string name, bool hide)
		{
			ForColumn(name, column => column.Visible = !hide);
			ResetColumnsWidth();
		}

		/// <summary>Lets the user resize a column, or not.</summary>
		protected void SetColumnResizable(string name, bool on)
		{
			ForColumn(name, column => column.Resizable = on ? DataGridViewTriState.True : DataGridViewTriState.False);
		}

		/// <summary>Width of a column, 0 if the grid has none of that name.</summary>
		protected int GetColWidth(string name)
		{
			return TableControl.Columns.Contains(name) ? TableControl.Columns[name].Width : 0;
		}

		/// <summary>Removes the grid's columns.</summary>
		protected void ColumnsChange()
		{
			Quietly(() => TableControl.Columns.Clear());
		}

		/// <summary>Makes the last visible column take the width the others leave free.</summary>
		protected void ResetColumnsWidth()
		{
			DataGridViewColumn last = TableControl.Columns.Cast<DataGridViewColumn>().LastOrDefault(column => column.Visible);
			Quietly(() =>
			{
				foreach (DataGridViewColumn column in TableControl.Columns)
				{
					column.AutoSizeMode = column == last ? DataGridViewAutoSizeColumnMode.Fill : DataGridViewAutoSizeColumnMode.None;
				}
			});
		}

		#endregion

		#region "Grid event handlers"

		/// <summary>Runs an action in which the control changes the grid itself.</summary>
		private void Quietly(Action action)
		{
			busy++;
			try
			{
				action();
			}
			finally
			{
				busy--;
			}
		}

		/// <summary>Raises a data-file record write.</summary>
		private void SetDataFileRecord(string key, string value)
		{
			DataFileRecordEvent?.Invoke(this, new DataFileRecordEventArgs { ActionType = DfrAction.DfrSet, KeyName = key, FieldValue = value });
		}

		/// <summary>Raises a command for the host.</summary>
		private void RaiseCommand(ActionType action, string record)
		{
			QBCommandEvent?.Invoke(this, new QBCommandEventArgs { ActionType = action, Record = record });
		}

		/// <summary>The user selected rows.</summary>
		private void TableControl_SelectionChanged(object sender, EventArgs e)
		{
			DataGridViewRow current = TableControl.CurrentRow;
			if (busy > 0 || current == null)
			{
				return;
			}
			SelectedRecordNumber = GetRecordNumberFromTableControl(current.Index);
			List<int> records = SelectedRecords();
			RowSelectionChangedEvent?.Invoke(this, new SelectionEventArgs { SelectedIndex = current.Index });
			MultiRowSelectionChangedEvent?.Invoke(this, new MultiSelectionEventArgs { SelectedRecordNumbers = records, SelectedRecNumbers = records.ConvertAll(record => GetFullRecordNumber("items", record)) });
			SetDataFileRecord("DetailCenterRecordNumber", SelectedRecordNumber.ToString(CultureInfo.InvariantCulture));
			UpdateEvent?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>The user clicked a column header: sorts by it, the same column again in the other order.</summary>
		private void TableControl_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			string name = TableControl.Columns[e.ColumnIndex].Name;
			SortOrder = name == SortedColumnName && SortOrder == "ASC" ? "DESC" : "ASC";
			SortedColumnName = name;
			SetDataFileRecord("SortCol", SortedColumnName);
			SetDataFileRecord("SortOrder", SortOrder);
		}

		/// <summary>
		/// The user clicked a cell: the hidden-status cell changes the selected records' status,
		/// the name cell edits the record.
		/// </summary>
		private void TableControl_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (e.RowIndex < 0 || e.ColumnIndex < 0)
			{
				return;
			}
			string name = TableControl.Columns[e.ColumnIndex].Name;
			if (name == "IsHidden")
			{
				RaiseCommand(ActionType.ActiveInactiveItem, string.Join(",", SelectedRecords().Select(record => GetFullRecordNumber("items", record))));
			}
			else if (name == "ItemName")
			{
				RaiseCommand(ActionType.SingleClickOnItemEditLink, GetFullRecordNumber("items", GetRecordNumberFromTableControl(e.RowIndex)));
			}
		}

		/// <summary>The user double-clicked a cell other than those that act on a click: opens the notepad.</summary>
		private void TableControl_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && TableControl.Columns[e.ColumnIndex].Name != "IsHidden" && TableControl.Columns[e.ColumnIndex].Name != "ItemName")
			{
				RaiseCommand(ActionType.ItemNotePadDoubleClick, GetFullRecordNumber("items", GetRecordNumberFromTableControl(e.RowIndex)));
			}
		}

		/// <summary>The user resized a column: stores the widths.</summary>
		private void TableControl_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
		{
			if (busy == 0)
			{
				SavecolumnsWidth(false);
			}
		}

		#endregion
	}
}
