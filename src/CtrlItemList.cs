using System;
using System.Data;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Drawing;
using QuickBooks;
using QBPreferencesLib;
using System.Collections.Generic;

namespace Tallatix.QuickBooks.Lists
{
	using QuickBooks = global::QuickBooks;

	/// <summary>
	/// Item list control.
	/// </summary>
	[CLSCompliant(true), SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This rule will be considered later.")]
	[Guid("163077e7-1003-49e2-b32e-0a477ae2fb43"), ComVisible(true), ClassInterface(ClassInterfaceType.None)]
	public class CtrlItemList : CtrlList
	{
		/// <summary>
		/// The no of price columns
		/// </summary>
		const int iNoOfPriceColumns = 8;
		/// <summary>
		/// Panel container object
		/// </summary>
		private IContainer components;

		/// <summary>
		/// QuickBooks Application
		/// </summary>
		private QuickBooks.ApplicationClass QBApplication;
		/// <summary>
		/// QuickBooks Company File
		/// </summary>
		private QuickBooks.CompanyFile QBCompanyFile;
		/// <summary>
		/// QuickBooks List
		/// </summary>
		private QuickBooks.Lists QBLists;
		///<summary>
		///QuickBooks Items
		///</summary>
		///
		private QuickBooks.Items QBItems;
		/// <summary>
		/// QuickBooks Command
		/// </summary>
		///
		private QuickBooks.Commands QBCommand;
		/// <summary>
		/// QuickBooks Pref
		/// </summary>
		///
		private PreferencesClass QBPref;
		/// <summary>
		/// QuickBooks Xml
		/// </summary>
#pragma warning disable 0618 //suppress warning for compatibility call below
		private readonly XmlClass QBXml = new XmlClass();
#pragma warning restore 0618
		/// <summary>
		/// XmlDataBackup
		/// </summary>
		private string xmlDataBackup;

/// <summary>
		/// List of record numbers marked for deletion, but in-process.
		/// </summary>
		private readonly List<int> UnderProcessRecordNumList = new List<int>();

		/// <summary>
		/// Flag to check if update is under process due to an Active / Inactive event.
		/// </summary>
		private bool isActiveInactiveUnderProcess = false;

		/// <summary>
		/// Required property sets for Column Definitions
		/// </summary>
		private readonly string[][] strColName =
		{
			new string[] { "ItemName", Convert.ToString(Resource1.rstrItemNameColumnHeader, CultureInfo.InvariantCulture)},
			new string[] { "ItemNumber", Convert.ToString(Resource1.rstrItemNumberColumnHeader, CultureInfo.InvariantCulture)},
			new string[] { "ItemType", Convert.ToString(Resource1.rstrItemTypeColumnHeader, CultureInfo.InvariantCulture) },
			new string[] { "PurchasingDescription", Convert.ToString(Resource1.rstrPurchasingDescriptionColumnHeader, CultureInfo.InvariantCulture) },
			new string[] { "SalesDescription", Convert.ToString(Resource1.rstrSalesDescriptionColumnHeader, CultureInfo.InvariantCulture) },
			new string[] { "ItemSalesPrice", Convert.ToString(Resource1.rstrSalesPriceColumnHeader, CultureInfo.InvariantCulture) },
			new string[] { "SalesTaxCode", Convert.ToString(Resource1.rstrSalesTaxCodeColumnHeader, CultureInfo.InvariantCulture) },
			new string[] { "ASSETACCOUNT", Convert.ToString(Resource1.rstrAssetAccountColumnHeader, CultureInfo.InvariantCulture) },
			new string[] { "QuantityOnSalesOrder", Convert.ToString(Resource1.rstrQuantityOnSalesOrderColumnHeader, CultureInfo.InvariantCulture) },
			new string[] { "QuantityOrdered", Convert.ToString(Resource1.rstrQuantityOrderedColumnHeader, CultureInfo.InvariantCulture) },
			new string[] { "Reorderpoint", Convert.ToString(Resource1.rstrReorderPointColumnHeader, CultureInfo.InvariantCulture) },
			new string[] { "QuantityOnHand", Convert.ToString(Resource1.rstrQuantityOnHandColumnHeader, CultureInfo.InvariantCulture) },
			new string[] { "QuantityOnPurchaseOrder", Convert.ToString(Resource1.rstrQuantityOnPurchaseOrderColumnHeader, CultureInfo.InvariantCulture) },
			new string[] { "ListID", Convert.ToString(Resource1.rstrListIDColumnHeader, CultureInfo.InvariantCulture) },
			new string[] { "EditSequence", Convert.ToString(Resource1.rstrEditSequenceColumnHeader, CultureInfo.InvariantCulture) },
			new string[] { "IsHidden", Convert.ToString(Resource1.rstrIsHidden, CultureInfo.InvariantCulture) },
			new string[] { "PurchasingNetPrice", Convert.ToString(Resource1.rstrPurchasingNetPrice, CultureInfo.InvariantCulture) },
			new string[] { "PurchasingGrossPrice", Convert.ToString(Resource1.rstrPurchasingGrossPrice, CultureInfo.InvariantCulture) },
			new string[] { "SalesNetPrice", Convert.ToString(Resource1.rstrSalesNetPrice, CultureInfo.InvariantCulture) },
			new string[] { "SalesGrossPrice", Convert.ToString(Resource1.rstrSalesGrossPrice, CultureInfo.InvariantCulture) },
			new string[] { "SalesTaxNetPrice", Convert.ToString(Resource1.rstrSalesTaxNetPrice, CultureInfo.InvariantCulture) },
			new string[] { "SalesTaxGrossPrice", Convert.ToString(Resource1.rstrSalesTaxGrossPrice, CultureInfo.InvariantCulture) },
			new string[] { "BuyingLeadTime", Convert.ToString(Resource1.rstrBuyingLeadTimeColumnHeader, CultureInfo.InvariantCulture) },
			new string[] { "TextLevel", Convert.ToString(Resource1.rstrTextLevelColumnHeader, CultureInfo.InvariantCulture)},
			new string[] { "ItemNameWS", Convert.ToString(Resource1.rstrItemNameWSColumnHeader, CultureInfo.InvariantCulture)},
			new string[] { "ItemNumberWS", Convert.ToString(Resource1.rstrItemNumberWSColumnHeader, CultureInfo.InvariantCulture)},
			new string[] { "AlphaNumWS", Convert.ToString(Resource1.rstrAlphaNumWSColumnHeader, CultureInfo.InvariantCulture)},
			new string[] { "ItemSalesPriceWS", Convert.ToString(Resource1.rstrSalesPriceWSColumnHeader, CultureInfo.InvariantCulture) },
			new string[] { "QuickBooksEarliestModificationTime", Convert.ToString(Resource1.rstrQBEarliestModificationTimeColumnHeader, CultureInfo.InvariantCulture) }
		};

		/// <summary>
		/// Creates the control, joins it to the host's open company and handles its own events.
		/// </summary>
		public CtrlItemList()
		{
			InitializeComponent();
			QBApplication = new QuickBooks.ApplicationClass();
			QBCompanyFile = QBApplication.CompanyFile;
			QBLists = QBCompanyFile.Lists;
			QBItems = QBLists.Items;
			QBCommand = QBApplication.Commands;
			QBPref = new PreferencesClass();
			QBLists.ListElementAdded += QBLists_ListElementAdded;
			QBLists.ListElementChanged += QBLists_ListElementChanged;
			QBLists.ListElementDeleted += QBLists_ListElementDeleted;
			QBLists.MultiListElementDeleted += QBLists_MultiListElementDeleted;
			QBLists.MultiListElementActiveInactiveStarted += QBLists_MultiListElementActiveInactiveStarted;
			QBLists.MultiListElementActiveInactiveCompleted += QBLists_MultiListElementActiveInactiveCompleted;
			QBLists.ColumnsChanged += QBLists_ColumnsChanged;
			QBLists.SetDefaultWidth += QBLists_SetDefaultWidth;
			QBCommandEvent += HandleQBCommandEvent;
			DataFileRecordEvent += HandleDataFileRecordEvent;
			UpdateEvent += HandleUpdateEvent;
			RowSelectionChangedEvent += HandleRowSelectionChangedEvent;
			MultiRowSelectionChangedEvent += HandleMultiRowSelectionChangedEvent;
		}

		#region "QuickBooks Event Handlers"

		/// <summary>
		/// This function is used to initialize the component
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			//
			// CtrlItemList
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "CtrlItemList";
			this.Load += new System.EventHandler(this.CtrlItemList_Load);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// This function is used to load the control
		/// </summary>
		public void LoadControl()
		{
			//Get the default item columns
			LoadItemsColumns();

			// The sort column must be set before binding so the first display is already sorted.
			SetDefaultSortColumn();

			// Load the data grid
			BindData();

			//Show hierarchical view of items
			ShowItemHierarchicalView(IsItemViewHierarchical);

			//Hide the IsHidden column if all items are hidden
			HideColumn("IsHidden", !IsShowAll);
		}

		/// <summary>
		/// To Set the datatable columns with text alignment.
		/// </summary>
		private void SetColumnPropertiesInDT()
		{
			// The TextLevel, name, number and price columns are added to the table here, so this
			// must run after every reload of the data.
			AddTextLevelColumnToDataTable("TextLevel");
			AddNameWithSpacesColumn();
			AddNumberWithSpacesColumn();
			AddAlphaNumericNumberColumn();
			AddItemPriceColumn(iNoOfPriceColumns);
			AddImageColumnToDataTable("IsHidden", "HiddenStatus", ImageType.InventoryHidden);
			IsItemTable = true;
			// ItemNumber may be empty, but ItemName may not.
			AllowNullsInDataColumn("ItemNumber", true);
			AllowNullsInDataColumn("ItemName", false);
		}

		/// <summary>
		/// BuildXMLString
		/// </summary>
		private void BuildXMLString()
		{
			try
			{
				string Result;
				// The record number must fit in 16 bits. On any caught failure the previous
				// XmlDetailsData is kept.
				Result = QBXml.get_ItemXMLRecord(Convert.ToUInt16(SelectedRecordNumber, CultureInfo.InvariantCulture));
				// An empty reply keeps the last details rather than clearing them.
				if (!string.IsNullOrEmpty(Result))
				{
					XmlDetailsData = Result;
				}
			}
			catch (NullReferenceException)
			{
			}
			catch (InvalidComObjectException)
			{
			}
			catch (COMException)
			{
			}
			catch (IndexOutOfRangeException)
			{
			}
		}

		/// <summary>
		/// This function is used to reset data grid.
		/// </summary>
		private void ResetDataGrid()
		{
			try
			{
				if (QBItems != null)
				{
					// The XML is fetched only when no copy is cached, so a sort change re-sorts
					// the last loaded data without a new request.
					if (string.IsNullOrEmpty(xmlDataBackup))
					{
						xmlDataBackup = QBItems.get_XMLList(IsShowAll, "*");
					}

					// Reload, column setup, filter and bind must run in this order, because the
					// added columns and the filter act on the freshly loaded table.
					ReloadDataFromXml(xmlDataBackup);
					SetColumnPropertiesInDT();
					FilterList(Filter, SearchString, SearchCriteria, false);
					BindData();
				}
			}
			catch (NullReferenceException)
			{
			}
			catch (InvalidComObjectException)
			{
			}
			catch (COMException)
			{
			}
			catch (IndexOutOfRangeException)
			{
			}
		}

		/// <summary>
		/// To Refresh the item datagrid
		/// </summary>
		/// <param name="selectFirstItem">
		/// true to select the first item
		/// false to preserve the selection state
		/// </param>
		///<remarks>
		/// If an item is edited & its name/field used for sorting is changed, it causes
		/// the the grid to resort, while in edit mode causing an exception to be thrown
		/// Currently this is seen to happen if he latest updated item is selected
		/// even after handling this, so the TopRowNumber property is also set to
		/// ensure that we are not in edit mode
		///</remarks>
		private void RefreshItemDataGrid(bool isSelectFirstItem)
		{
			try
			{
				if (QBItems != null)
				{
					// Whether to select the first item (Used when Refresh TimeOut)
					if (isSelectFirstItem)
					{
						// The top row is reset before the rebuild so the grid is not in edit mode
						// when it re-sorts (see remarks).
						TableControl.TopRowNumber = 0;
					}

					// Stores all selected items
					string xml = QBItems.get_XMLList(IsShowAll, "*");
					// The grid is rebuilt only when the list actually changed and is not empty. An
					// empty reply keeps the current rows.
					if (xmlDataBackup != xml && (!string.IsNullOrEmpty(xml)))
					{
						xmlDataBackup = xml;
						ReloadDataFromXml(xml);
						SetColumnPropertiesInDT();
						FilterList(Filter, SearchString, SearchCriteria, false);
						BindData();
						SortHierarcialDataGrid();

						//Update the view of data grid
						if (isSelectFirstItem)
						{
							TableControl.SelectedRowNumber = 0;
							SelectedRecordNumber = GetFirstRecordNumber;
							AddRecordNumberToSelectedRecordNumberList(SelectedRecordNumber);
							RecordNumber = GetSelectedRecordNumberFromDataManager(SelectedRecordNumber);
							RefreshControl();
						}
						else
						{
							SelectDataGridRows();
						}
					}
					// The details view is updated even when the grid was not rebuilt.
					HandleUpdateEvent(this, null);
				}
			}
			catch (NullReferenceException)
			{
			}
			catch (InvalidComObjectException)
			{
			}
			catch (COMException)
			{
			}
			catch (IndexOutOfRangeException)
			{
			}
		}

		/// <summary>
		///  function To load the column
		/// </summary>
		private void LoadItemsColumns()
		{
			string Columns = QBItems.ColumnsList;

			string[] ItemColumnRecords = Columns.Split('|');
			AddImageColumnToDataGrid("IsHidden", -1);
			int i = 0;
			// The ColumnsList string ends with a '|', so the last split element is empty and
			// skipped. Each record is "columnIndex,width", so "0,120|1,80|" adds ItemName at 120
			// and ItemNumber at 80.
			for (int m = 0; m < ItemColumnRecords.Length - 1; m++)
			{
				string ItemColumnRecord = ItemColumnRecords[m];
				string[] tokens = ItemColumnRecord.Split(',');

				// The index selects a row in strColName, and the order of that array must match
				// the indexes stored in ColumnsList.
				i = Convert.ToInt32(tokens[0], CultureInfo.InvariantCulture);
				int wt = Convert.ToInt32(tokens[1], CultureInfo.InvariantCulture);

				HorizontalAlignment align = GetColumnAlignment(strColName[i][0]);
				AddTextColumnToDataGrid(strColName[i][0], strColName[i][1], align, wt);
			}
			// Only the last listed column is made non-resizable. With no records, i stays 0 and
			// ItemName is the one affected.
			SetColumnResizable(strColName[i][0], false);
			//Coustomized Columns
			AddItemsCustomizedColumnToDataGrid();
		}

		/// <summary>
		/// This function is used to hide or the unhide the col based on the preference
		/// </summary>
		private void ShowHideColumns()
		{
			if (QBPref != null)
			{
				// In the hierarchical view the number column is named "Number" instead of
				// "ItemNumber".
				HideColumn(IsItemViewHierarchical ? "Number" : "ItemNumber", !QBPref.ItemNumbersEnabled);
			}
		}
		/// <summary>
		/// To Save the width of the column
		/// </summary>
		/// <param name="bSaveDefaultWidth"></param>
		protected override void SavecolumnsWidth(bool bSaveDefaultWidth)
		{
			string Columns = QBItems.ColumnsList;
			string[] ItemColumnRecords = Columns.Split('|');
			string ColumnString;
			// The saved string starts with a flag digit, "1" for default widths and "0" for the
			// current widths, followed by the widths separated by commas.
			if (bSaveDefaultWidth == true)
			{
				ColumnString = "1";
			}
			else
			{
				ColumnString = "0";
			}
			for (int m = 0; m < ItemColumnRecords.Length - 1; m++)
			{
				string ItemColumnRecord = ItemColumnRecords[m];
				string[] tokens = ItemColumnRecord.Split(',');

				int i = Convert.ToInt32(tokens[0], CultureInfo.InvariantCulture);
				// Widths are read back from the grid in the order and indexes of the current
				// ColumnsList.
				int wt = GetColWidth(strColName[i][0]);
				ColumnString = ColumnString + wt.ToString("D") + ",";

			}
			// Drops the trailing comma left by the loop.
			ColumnString = ColumnString.Remove(ColumnString.Length - 1);
			QBItems.ColumnsList = ColumnString;
		}
		/// <summary>
		/// This function is used to return the column alignment.
		/// </summary>
		/// <param name="strColumnName">
		/// Name of the column .
		/// </param>
		/// <returns>
		/// Column alignment .
		/// </returns>
		private static HorizontalAlignment GetColumnAlignment(string strColumnName)
		{
			HorizontalAlignment align = HorizontalAlignment.Left;
			// Price columns are right-aligned and all others are left-aligned.
			if (strColumnName == "ItemSalesPrice" || strColumnName == "PurchasingNetPrice" || strColumnName == "PurchasingGrossPrice" || strColumnName == "SalesNetPrice" || strColumnName == "SalesGrossPrice")
			{
				align = HorizontalAlignment.Right;
			}
			return align;
		}

		#endregion

		#region "Event handlers"

		/// <summary>
		/// To Load the item child window
		/// </summary>
		private void CtrlItemList_Load(object sender, EventArgs e)
		{
			try
			{
				// An empty filter is treated as "*", which matches all items.
				if (string.IsNullOrEmpty(Filter))
				{
					Filter = "*";
				}
				string ListViewSelection = QBPref.get_DataFileRecord(@"XML:items", 2, @"ListViewSelection");
				if (!string.IsNullOrEmpty(ListViewSelection) && string.Compare(ListViewSelection, "SHOW_ALL", true, CultureInfo.InvariantCulture) == 0)
				{
					IsShowAll = true;
				}
				else
				{
					IsShowAll = false;
				}
				// IsShowAll must be set before this call, because it decides whether inactive
				// items are included.
				string Result = QBItems.get_XMLList(IsShowAll, "*");
				//Set the business data for the DataSet
				SetXmlToDataSet(Result);

				//Set the DataTable column properties without reloading DataSet
				SetColumnPropertiesInDT();

				FilterList(Filter, SearchString, SearchCriteria, false);

				if (QBPref != null)
				{
					SortOrder = QBPref.get_DataFileRecord(@"XML:items", 2, @"SortOrder");
					SortedColumnName = QBPref.get_DataFileRecord(@"XML:items", 2, @"SortCol");
					// LoadControl needs the sort order and column read just above, so these lines
					// must stay before it.
					LoadControl();
					string RecNumber = QBPref.get_DataFileRecord(@"XML:items", 1, @"DetailCenterRecordNumber");
					if (!string.IsNullOrEmpty(RecNumber))
					{
						SelectedRecordNumber = ExtractRecordNumber(RecNumber);
						AddRecordNumberToSelectedRecordNumberList(SelectedRecordNumber);
					}
				}

				ShowHideColumns();
				UpdateHiddenColumn();

				//Set the selected row number
				if (!FilterClicked)
				{
					// Gets row number from Selected record Number
					if (SelectedRecordNumber != 0)
					{
						int iSelectedRowNumber = GetSelectedRowNumber(SelectedRecordNumber);
						if (iSelectedRowNumber != -1)
						{
							SelectedRowNumber = iSelectedRowNumber;
							AddRowNumberToSelectedRowNumberList(SelectedRowNumber);
						}
						else
						{
							SelectedRecordNumber = GetFirstRecordNumber;
							AddRecordNumberToSelectedRecordNumberList(SelectedRecordNumber);
						}
					}
					else
					{
						// For selected record from DataManager.
						SelectedRecordNumber = GetRecordNumberFromTableControl(SelectedRowNumber);
						AddRecordNumberToSelectedRecordNumberList(SelectedRecordNumber);
						// Slot 1 of the "XML:items" record holds the selected record in full form,
						// and slot 2 holds the view settings.
						QBPref.set_DataFileRecord(@"XML:items", 1, @"DetailCenterRecordNumber", GetFullRecordNumber("items", SelectedRecordNumber));
					}
				}
				else
				{
					// After a filter click the current selection is kept and stored, and the flag
					// is reset so the next load restores it as usual.
					AddRecordNumberToSelectedRecordNumberList(SelectedRecordNumber);
					QBPref.set_DataFileRecord(@"XML:items", 1, @"DetailCenterRecordNumber", GetFullRecordNumber("items", SelectedRecordNumber));
					FilterClicked = false;
				}

				RefreshControl();

				RecordNumber = GetSelectedRecordNumberFromDataManager(SelectedRecordNumber);
				BuildXMLString();
			}
			catch (NullReferenceException)
			{
			}
			catch (InvalidComObjectException)
			{
			}
			catch (COMException)
			{
			}
		}

		/// <summary>
		/// To Handle the event from the tabme
		/// </summary>
		private void HandleQBCommandEvent(object sender, QBCommandEventArgs e)
		{
			try
			{
				string RecNum = e.Record;
				string CommandString = string.Empty;

				switch (e.ActionType)
				{
					case ActionType.ActiveInactiveItem:
						CommandString = @"qbw:item_forms?&action=CHANGE_ACTIVE_STATUS&RecNum=" + RecNum;
						break;
					case ActionType.ItemNotePadDoubleClick:
						CommandString = @"qbw:open_notepad?&RecNum=" + RecNum;
						break;
					case ActionType.SingleClickOnItemEditLink:
						CommandString = @"qbw:item_forms?action=EDIT_NAME&RecNum=" + RecNum;
						break;
				}
				// Actions other than the three above build no command, so nothing is executed.
				if (!string.IsNullOrEmpty(CommandString))
				{
					QBCommand.Execute(CommandString);
				}
			}
			catch (NullReferenceException)
			{
			}
			catch (InvalidComObjectException)
			{
			}
			catch (COMException)
			{
			}
		}

		/// <summary>
		/// To Handle the preference.
		/// </summary>
		/// <param name="sender">
		/// Sender object.
		/// </param>
		/// <param name="obj">
		/// DataFileRecordEventArgs.
		/// </param>
		private void HandleDataFileRecordEvent(object sender, DataFileRecordEventArgs obj)
		{
			try
			{
				switch (obj.ActionType)
				{
					case DfrAction.DfrGet:
						// The stored value is the full record form, and callers get only the
						// normalized record number.
						if (obj.KeyName.ToString() == "DetailCenterRecordNumber")
						{
							String RecNumber = QBPref.get_DataFileRecord("XML:items", 1, obj.KeyName.ToString());
							int iNormalizedRecordNum = ExtractRecordNumber(RecNumber);
							obj.FieldValue = iNormalizedRecordNum.ToString(CultureInfo.InvariantCulture);
						}
						else
						{
							obj.FieldValue = QBPref.get_DataFileRecord("XML:items", 2, obj.KeyName.ToString());
						}
						break;
					case DfrAction.DfrSet:
						if (obj.KeyName.ToString() == "DetailCenterRecordNumber")
						{
							QBPref.set_DataFileRecord("XML:items", 1, obj.KeyName.ToString(), GetFullRecordNumber("items", Convert.ToInt32(obj.FieldValue, CultureInfo.InvariantCulture)));
						}
						else
						{
							if (obj.KeyName.ToString() == "SortOrder" || obj.KeyName.ToString() == "SortCol")
							{
								// A sort change re-sorts the grid from the cached XML before the
								// new value is stored.
								ResetDataGrid();
							}

							QBPref.set_DataFileRecord("XML:items", 2, obj.KeyName.ToString(), obj.FieldValue.ToString(CultureInfo.InvariantCulture));
						}
						break;
				}
				// Get Primary Row Number
				string StoredRecNumber = QBPref.get_DataFileRecord("XML:items", 1, "DetailCenterRecordNumber");
				// When no selection is stored yet, the current selection is written. Otherwise the
				// stored one wins.
				if (StoredRecNumber == null)
				{
					QBPref.set_DataFileRecord("XML:items", 1, "DetailCenterRecordNumber", GetFullRecordNumber("items", SelectedRecordNumber));
				}
				else
				{
					SelectedRecordNumber = ExtractRecordNumber(StoredRecNumber);
				}
			}
			catch (NullReferenceException)
			{
			}
			catch (InvalidComObjectException)
			{
			}
			catch (COMException)
			{
			}
			catch (ArgumentNullException)
			{
			}
			catch (FormatException)
			{
			}
		}

		/// <summary>
		/// To Handle Event and change the content of details
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		/// 
		private void HandleUpdateEvent(object sender, EventArgs e)
		{
			try
			{
				RecordNumber = GetSelectedRecordNumberFromDataManager(SelectedRecordNumber);
				BuildXMLString();
				// Tells the host page to refresh its details view after the selection data is
				// rebuilt.
				QBCompanyFile.CallJSUpdate(13);
			}
			catch (NullReferenceException)
			{
			}
			catch (InvalidComObjectException)
			{
			}
			catch (COMException)
			{
			}
		}

		/// <summary>
		/// To Handle the selection changed event
		/// </summary>
		private void HandleRowSelectionChangedEvent(object sender, SelectionEventArgs e)
		{
			if (e == null)
			{
				// A null argument is rejected before the row number is read.
				throw new ArgumentNullException("e");
			}

			SelectedRowNumber = e.SelectedIndex;
		}

		/// <summary>
		/// To Hanldle the Multirow selction changed
		/// </summary>
		private void HandleMultiRowSelectionChangedEvent(object sender, MultiSelectionEventArgs e)
		{
			// The selection list is replaced by the record numbers from the grid's
			// multi-selection.
			AddRecordNumberToSelectedRecordNumberList(e.SelectedRecordNumbers, e.SelectedRecNumbers);
		}

		/// <summary>
		/// To Handle the ListElementAdded
		/// </summary>
		private void QBLists_ListElementAdded(QuickBooks.QBListType listType, int record)
		{
			try
			{
				RefreshItemDataGrid(true);
			}
			catch (NullReferenceException)
			{
			}
			catch (InvalidComObjectException)
			{
			}
			catch (COMException)
			{
			}
			catch (IndexOutOfRangeException)
			{
			}
		}

		/// <summary>
		/// To Handle the item list change as per the modification
		/// </summary>
		private void QBLists_ListElementChanged(QuickBooks.QBListType listType, int record)
		{
			try
			{
				// Single change events are ignored while a batch active/inactive change runs; the
				// grid is refreshed once when the batch completes.
				if (listType == QBListType.QBItemList && record != 0 && !isActiveInactiveUnderProcess)
				{
					//Save the top row number of the data grid to avoid list jump
					SaveTopRowIndex();

					Item Item = (Item)QBLists.Items.Find(record);
					// The upper 16 bits of the full record value hold the record number used by
					// the grid rows, so 0x00050003 gives 5. The same shift is used in the deleted
					// handler, so keep them in step.
					int CurrentRecordNumber = record >> 16;

					// Handle if condition for item element changed in case of Active to Inactive or vice versa
					if ((Filter != "*" && !Item.Name.ToUpper(CultureInfo.InvariantCulture).StartsWith(Filter) && !Item.Name.ToUpper(CultureInfo.InvariantCulture).StartsWith(AlternateFilterIfAny(Filter))) || (!IsShowAll && Item.Hidden))
					{
						RemoveRow(CurrentRecordNumber);
					}
					//To Refresh the item data grid
					RefreshItemDataGrid(false);
					UpdateHiddenColumn();
				}
			}
			catch (NullReferenceException)
			{
			}
			catch (InvalidComObjectException)
			{
			}
			catch (COMException)
			{
			}
			catch (IndexOutOfRangeException)
			{
			}
		}

		/// <summary>
		/// Handling List Element Deleted event.
		/// </summary>
		/// <param name="listType">
		/// QuickBooks List Type
		/// </param>
		/// <param name="record">
		/// Record Number
		/// </param>
		private void QBLists_ListElementDeleted(QuickBooks.QBListType listType, int record)
		{
			try
			{
				if (listType == QBListType.QBItemList && record != 0)
				{
					// get the record number from the full record for performance
					int CurrentRecordNumber = record >> 16;
					// Deleted records are only collected here. The rows are removed together when
					// the multi-delete event arrives, and the list is then cleared.
					UnderProcessRecordNumList.Add(CurrentRecordNumber);
				}
			}
			catch (NullReferenceException)
			{
			}
			catch (InvalidComObjectException)
			{
			}
			catch (COMException)
			{
			}
			catch (IndexOutOfRangeException)
			{
			}
		}

		/// <summary>
		/// Handling List multiple Element deleted event.
		/// </summary>
		/// <param name="listType">
		/// QuickBooks List Type
		/// </param>
		private void QBLists_MultiListElementDeleted(QuickBooks.QBListType listType)
		{
			try
			{
				if (listType == QBListType.QBItemList)
				{
					//Remove rows from  DataSet.
					RemoveRow(UnderProcessRecordNumList);

					// clear the List for any subsequent use.
					UnderProcessRecordNumList.Clear();
					// The cached XML still holds the deleted items, so the next re-sort fetches it anew.
					xmlDataBackup = null;
					// Done after removal, since deleting the last hidden item can change whether
					// the column is shown.
					UpdateHiddenColumn();
				}
			}
			catch (NullReferenceException)
			{
			}
			catch (InvalidComObjectException)
			{
			}
			catch (COMException)
			{
			}
			catch (IndexOutOfRangeException)
			{
			}
		}

		/// <summary>
		/// This function is used to update the IsHidden column based on IsShowAll and IsAnyItemHidden property state
		/// </summary>
		protected override void UpdateHiddenColumn()
		{
			try
			{
				if (QBPref != null)
				{
					// The hidden-status column is shown only when inactive items are listed and at
					// least one item is hidden.
					if (QBPref.IsAnyItemHidden && IsShowAll)
					{
						HideColumn("IsHidden", false);
					}
					else
					{
						HideColumn("IsHidden", true);
					}
				}
			}
			catch (NullReferenceException)
			{
			}
			catch (InvalidComObjectException)
			{
			}
			catch (COMException)
			{
			}
			catch (IndexOutOfRangeException)
			{
			}
		}

		/// <summary>
		/// To Handle the list Element Active Inactive event
		/// </summary>
		/// <param name="listType">
		/// QuickBooks List Type
		/// </param>
		private void QBLists_MultiListElementActiveInactiveStarted(QuickBooks.QBListType listType)
		{
			try
			{
				if (listType == QBListType.QBItemList)
				{
					isActiveInactiveUnderProcess = true;
				}
			}
			catch (NullReferenceException)
			{
			}
			catch (InvalidComObjectException)
			{
			}
			catch (COMException)
			{
			}
			catch (IndexOutOfRangeException)
			{
			}
		}

		/// <summary>
		/// To Handle the list Element changed event
		/// </summary>
		/// <param name="listType">
		/// QuickBooks List Type
		/// </param>
		private void QBLists_MultiListElementActiveInactiveCompleted(QuickBooks.QBListType listType)
		{
			try
			{
				if (listType == QBListType.QBItemList)
				{
					// When inactive items are not shown, the selected item may just have become
					// hidden, so the first row is selected instead of the old selection being
					// kept.
					RefreshItemDataGrid(!IsShowAll);
					//To Update Hidden column
					UpdateHiddenColumn();

					//Unset the active to inactive event process flag.
					isActiveInactiveUnderProcess = false;
				}
			}
			catch (NullReferenceException)
			{
			}
			catch (InvalidComObjectException)
			{
			}
			catch (COMException)
			{
			}
			catch (IndexOutOfRangeException)
			{
			}
		}

		/// <summary>
		/// To Handle the clumuns chnage event.
		/// </summary>
		/// <param name="listType">
		/// QuickBooks List Type.
		/// </param>
		private void QBLists_ColumnsChanged(QuickBooks.QBListType listType)
		{
			try
			{
				if (listType == QBListType.QBItemList)
				{
					// Widths are saved before the columns are rebuilt, so the user's widths
					// survive the change.
					SavecolumnsWidth(false);
					ColumnsChange();
					LoadControl();
					ShowHideColumns();
					ResetColumnsWidth();
				}
			}
			catch (NullReferenceException)
			{
			}
			catch (InvalidComObjectException)
			{
			}
			catch (COMException)
			{
			}
			catch (IndexOutOfRangeException)
			{
			}
		}

		private void QBLists_SetDefaultWidth(QuickBooks.QBListType listType)
		{
			try
			{
				if (listType == QBListType.QBItemList)
				{
					// Saving with the default flag set before the rebuild makes the reload use
					// default widths.
					SavecolumnsWidth(true);
					ColumnsChange();
					LoadControl();
					ResetColumnsWidth();
				}
			}
			catch (NullReferenceException)
			{
			}
			catch (InvalidComObjectException)
			{
			}
			catch (COMException)
			{
			}
			catch (IndexOutOfRangeException)
			{
			}
		}
		#endregion
	}
}
