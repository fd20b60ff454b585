using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Tallatix.QuickBooks.Lists
{
	/// <summary>Commands that the list asks the host to run.</summary>
	public enum ActionType
	{
		ActiveInactiveItem,
		ItemNotePadDoubleClick,
		SingleClickOnItemEditLink
	}

	/// <summary>Read or write of a data-file record.</summary>
	public enum DfrAction
	{
		DfrGet,
		DfrSet
	}

	/// <summary>Images shown in image columns.</summary>
	public enum ImageType
	{
		InventoryHidden
	}

	/// <summary>A command for the host, with the record text it acts on.</summary>
	public class QBCommandEventArgs : EventArgs
	{
		public ActionType ActionType { get; set; }
		public string Record { get; set; }
	}

	/// <summary>A data-file record to read or write; a read sets FieldValue.</summary>
	public class DataFileRecordEventArgs : EventArgs
	{
		public DfrAction ActionType { get; set; }
		public string KeyName { get; set; }
		public string FieldValue { get; set; }
	}

	/// <summary>The current row.</summary>
	public class SelectionEventArgs : EventArgs
	{
		public int SelectedIndex { get; set; }
	}

	/// <summary>The selected records, as numbers and as the full record text the host takes.</summary>
	public class MultiSelectionEventArgs : EventArgs
	{
		public List<int> SelectedRecordNumbers { get; set; }
		public List<string> SelectedRecNumbers { get; set; }
	}

	/// <summary>The grid of a list control.</summary>
	public class TableControl : DataGridView
	{
		/// <summary>First displayed row; a row the grid does not have is ignored.</summary>
		public int TopRowNumber
		{
			get { return FirstDisplayedScrollingRowIndex; }
			set
			{
				if (value >= 0 && value < RowCount)
				{
					FirstDisplayedScrollingRowIndex = value;
				}
			}
		}

		/// <summary>Selects that row alone and makes it current; a row the grid does not have is ignored.</summary>
		public int SelectedRowNumber
		{
			set
			{
				DataGridViewColumn first = Columns.Cast<DataGridViewColumn>().FirstOrDefault(column => column.Visible);
				if (value >= 0 && value < RowCount && first != null)
				{
					ClearSelection();
					CurrentCell = Rows[value].Cells[first.Index];
					Rows[value].Selected = true;
				}
			}
		}
	}
}
