// Stand-in for the host accounting application's two interop libraries (namespaces QuickBooks
// and QBPreferencesLib). It is not the host: it keeps one open company, read from a small XML data
// file, in memory, shares it with every object made from it, raises the host's item-list events
// for the host-side actions below and writes every command it receives to standard output.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace QuickBooks
{
	/// <summary>List types carried by the list events.</summary>
	public enum QBListType { QBItemList }

	/// <summary>Handler of an event about one list element, with its full record number.</summary>
	public delegate void ListElementEventHandler(QBListType listType, int record);

	/// <summary>Handler of an event about a whole list.</summary>
	public delegate void ListEventHandler(QBListType listType);

	/// <summary>The host application.</summary>
	public class ApplicationClass
	{
		public CompanyFile CompanyFile => CompanyFile.Open;
		public Commands Commands => new Commands();
	}

	/// <summary>The open company: its items, columns and data-file records.</summary>
	public class CompanyFile
	{
		public static CompanyFile Open { get; private set; }
		public Lists Lists { get; } = new Lists();
		internal readonly Dictionary<string, string> Records = new Dictionary<string, string>();
		internal bool ItemNumbersEnabled = true;

		/// <summary>
		/// Host-side action: opens the company of an XML data file, whose Item elements become the
		/// items, numbered from 1 in file order.
		/// </summary>
		public static void OpenFile(string path)
		{
			Open = new CompanyFile();
			foreach (XElement item in XDocument.Load(path).Root.Elements("Item"))
			{
				Open.Lists.Items.Add(item);
			}
		}

		public void CallJSUpdate(int id)
		{
			Console.WriteLine("CallJSUpdate(" + id + ")");
		}
	}

	/// <summary>The company's lists and their events.</summary>
	public class Lists
	{
		public Items Items { get; } = new Items();
		public event ListElementEventHandler ListElementAdded, ListElementChanged, ListElementDeleted;
		public event ListEventHandler MultiListElementDeleted, MultiListElementActiveInactiveStarted, MultiListElementActiveInactiveCompleted, ColumnsChanged, SetDefaultWidth;

		/// <summary>Host-side action: adds an item.</summary>
		public void AddItem(XElement item)
		{
			ListElementAdded?.Invoke(QBListType.QBItemList, Items.Add(item) << 16);
		}

		/// <summary>Host-side action: sets one field of an item.</summary>
		public void ChangeItem(int record, string field, string value)
		{
			Items.Element(record).SetElementValue(field, value);
			ListElementChanged?.Invoke(QBListType.QBItemList, record << 16);
		}

		/// <summary>Host-side action: deletes items.</summary>
		public void DeleteItems(params int[] records)
		{
			foreach (int record in records)
			{
				Items.List.Remove(Items.Element(record));
				ListElementDeleted?.Invoke(QBListType.QBItemList, record << 16);
			}
			MultiListElementDeleted?.Invoke(QBListType.QBItemList);
		}

		/// <summary>Host-side action: sets the item columns, as "index,width|" records.</summary>
		public void SetColumns(string columns)
		{
			Items.Columns = columns;
			ColumnsChanged?.Invoke(QBListType.QBItemList);
		}

		/// <summary>Host-side action: asks for the default column widths.</summary>
		public void AskDefaultWidth()
		{
			SetDefaultWidth?.Invoke(QBListType.QBItemList);
		}

		/// <summary>Toggles the active status of items inside one batch of events.</summary>
		internal void ChangeActiveStatus(IEnumerable<int> fullRecords)
		{
			MultiListElementActiveInactiveStarted?.Invoke(QBListType.QBItemList);
			foreach (int full in fullRecords)
			{
				XElement item = Items.Element(full >> 16);
				item.SetElementValue("IsHidden", Items.IsHidden(item) ? "false" : "true");
				ListElementChanged?.Invoke(QBListType.QBItemList, full);
			}
			MultiListElementActiveInactiveCompleted?.Invoke(QBListType.QBItemList);
		}
	}

	/// <summary>The item list.</summary>
	public class Items
	{
		const string DefaultColumns = "0,160|1,80|2,100|4,200|5,80|11,80|";
		internal readonly List<XElement> List = new List<XElement>();
		internal string Columns = DefaultColumns;
		int lastRecord;

		internal int Add(XElement item)
		{
			item.AddFirst(new XElement("RecordNumber", ++lastRecord));
			List.Add(item);
			return lastRecord;
		}

		internal XElement Element(int record) => List.FirstOrDefault(i => (int)i.Element("RecordNumber") == record);

		internal static bool IsHidden(XElement item) => (bool?)item.Element("IsHidden") ?? false;

		/// <summary>The items as XML, inactive ones only when showAll, names matching pattern ("*" = all).</summary>
		public string get_XMLList(bool showAll, string pattern)
		{
			string start = pattern.TrimEnd('*');
			return new XElement("Items", List.Where(i => (showAll || !IsHidden(i)) && ((string)i.Element("ItemName")).StartsWith(start, StringComparison.OrdinalIgnoreCase))).ToString();
		}

		/// <summary>
		/// Get: "index,width|" for each column. Set: a flag digit, "1" for the default widths or
		/// "0" for the widths that follow by commas, where 0 keeps a column's width.
		/// </summary>
		public string ColumnsList
		{
			get { return Columns; }
			set
			{
				string[] widths = value.Substring(1).Split(',');
				string[] columns = Columns.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
				Columns = "";
				for (int m = 0; m < columns.Length; m++)
				{
					string[] column = columns[m].Split(',');
					string width = value[0] == '1' ? DefaultColumns.Split('|').FirstOrDefault(c => c.StartsWith(column[0] + ","))?.Split(',')[1] ?? "100"
						: m < widths.Length && widths[m] != "0" ? widths[m] : column[1];
					Columns += column[0] + "," + width + "|";
				}
			}
		}

		public Item Find(int fullRecord)
		{
			XElement item = Element(fullRecord >> 16);
			return item == null ? null : new Item { Name = (string)item.Element("ItemName"), Hidden = IsHidden(item) };
		}
	}

	/// <summary>One item, as Find gives it.</summary>
	public class Item
	{
		public string Name { get; set; }
		public bool Hidden { get; set; }
	}

	/// <summary>The host's commands.</summary>
	public class Commands
	{
		/// <summary>Prints the command; CHANGE_ACTIVE_STATUS toggles the items of its RecNum list.</summary>
		public void Execute(string url)
		{
			Console.WriteLine("Execute(" + url + ")");
			if (url.Contains("action=CHANGE_ACTIVE_STATUS"))
			{
				CompanyFile.Open.Lists.ChangeActiveStatus(url.Substring(url.IndexOf("RecNum=") + 7).Split(',').Select(int.Parse).ToList());
			}
		}
	}
}

namespace QBPreferencesLib
{
	using QuickBooks;

	/// <summary>The open company's preferences and data-file records.</summary>
	public class PreferencesClass
	{
		public string get_DataFileRecord(string section, int slot, string key)
		{
			string value;
			CompanyFile.Open.Records.TryGetValue(section + "/" + slot + "/" + key, out value);
			return value;
		}

		public void set_DataFileRecord(string section, int slot, string key, string value)
		{
			CompanyFile.Open.Records[section + "/" + slot + "/" + key] = value;
		}

		public bool ItemNumbersEnabled
		{
			get { return CompanyFile.Open.ItemNumbersEnabled; }
			set { CompanyFile.Open.ItemNumbersEnabled = value; }
		}

		public bool IsAnyItemHidden => CompanyFile.Open.Lists.Items.List.Any(Items.IsHidden);
	}

	/// <summary>Item records as XML.</summary>
	[Obsolete("Compatibility interface.")]
	public class XmlClass
	{
		public string get_ItemXMLRecord(ushort record) => CompanyFile.Open.Lists.Items.Element(record)?.ToString();
	}
}
