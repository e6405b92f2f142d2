/*
 * Holds the data types for mapped drives, their mapping and transfer settings, and the connections
 * reported for servers. Each type is read from XML through SecureXmlDocument and written back by
 * joining format strings. MappedDrive nests a DriveMapping and a TransferOptions, and its
 * Duplicate relies on Serialize and FromXml working as a pair. Name tables are lazy singletons
 * built on first use. Two static helpers list drive letters not in use and format byte counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml;

namespace App {
	/// <summary>
	/// Holds shared name tables keyed by string, plus a fixed default list. Instances carry only a
	/// title and notes.
	/// </summary>
	sealed class ResourceTable
	{
		// 字段
		public static readonly string[] DefaultValues;

		/// <summary>
		/// The dictionary is built only when TableMap is first read. Lazy with a factory delegate
		/// runs that delegate once, even when several threads read it at once.
		/// </summary>
		public static Lazy<Dictionary<string, string[]>> Tables;

		public string Notes;

		public string Title;

		// 属性
		public static Dictionary<string, string[]> TableMap {
			get {
				return Tables.Value;
			}
		}

		// 方法
		static ResourceTable()
		{
			// Dictionary.Add throws if two keys are equal. That would fail the first read of
			// TableMap, and Lazy then rethrows the same exception on later reads.
			ResourceTable.Tables = new Lazy<Dictionary<string, string[]>>(new Func<Dictionary<string, string[]>>(
				delegate {
					Dictionary<string, string[]> dictionary = new Dictionary<string, string[]>();
					dictionary.Add(StringTable.Get(31194), new string[]
					{
						StringTable.Get(31105),
						StringTable.Get(31114)
					});
					dictionary.Add(StringTable.Get(31167), new string[]
					{
						StringTable.Get(31053),
						StringTable.Get(31058),
						StringTable.Get(31066),
						StringTable.Get(31077),
						StringTable.Get(31084),
						StringTable.Get(31099),
						StringTable.Get(30987),
						StringTable.Get(31002),
						StringTable.Get(31014),
						StringTable.Get(31029)
					});
					dictionary.Add(StringTable.Get(32453), OptionLists.Values);
					dictionary.Add(StringTable.Get(32761), new string[]
					{
						StringTable.Get(32660)
					});
					dictionary.Add(StringTable.Get(32682), new string[]
					{
						StringTable.Get(31058),
						StringTable.Get(32611),
						StringTable.Get(31972),
						StringTable.Get(32204),
						StringTable.Get(32228),
						StringTable.Get(32159),
						StringTable.Get(32177),
						StringTable.Get(32075)
					});
					// VisibleNames builds its array at the moment the table is created. It holds
					// the names for ids 0, 1, 2, 4, 5, 6 and 7, so it lacks id 3 and ids 8 to 12.
					dictionary.Add(StringTable.Get(32092), DriveTypeNames.VisibleNames);
					return dictionary;
				}));
			// Unlike Tables, these 24 entries are built as soon as the class is first used.
			ResourceTable.DefaultValues = new string[]
			{
				StringTable.Get(21462),
				StringTable.Get(21476),
				StringTable.Get(21361),
				StringTable.Get(21253),
				StringTable.Get(21268),
				StringTable.Get(21287),
				StringTable.Get(20684),
				StringTable.Get(20704),
				StringTable.Get(24380),
				StringTable.Get(16516),
				StringTable.Get(13232),
				StringTable.Get(13151),
				StringTable.Get(13174),
				StringTable.Get(13075),
				StringTable.Get(13095),
				StringTable.Get(13117),
				StringTable.Get(12486),
				StringTable.Get(12510),
				StringTable.Get(25053),
				StringTable.Get(12524),
				StringTable.Get(12444),
				StringTable.Get(12375),
				StringTable.Get(12325),
				StringTable.Get(12736)
			};
		}

		public ResourceTable()
		{
			// Title and Notes start empty rather than null.
			this.Title = string.Empty;
			this.Notes = string.Empty;
		}
	}

	/// <summary>
	/// A lookup with two entries, keyed 2 and 4. The private constructor means Instance is the only
	/// way to get one.
	/// </summary>
	sealed class DriveKinds : StrictLookup<int>
	{
		// 方法
		private DriveKinds() : base(new Dictionary<int, string> {
			{ 2, StringTable.Get(32503) },
			{ 4, StringTable.Get(32386) }
		}, -1, null)
		{
		}

		// 字段
		private static readonly Lazy<DriveKinds> instance = new Lazy<DriveKinds>(new Func<DriveKinds>(() => new DriveKinds()));

		// 属性
		public static DriveKinds Instance {
			get {
				return instance.Value;
			}
		}
	}

	/// <summary>
	/// Maps ids 0 to 12 to names. The single shared instance is reached through Instance.
	/// </summary>
	sealed class DriveTypeNames : StrictLookup<int>
	{
		// 方法
		DriveTypeNames() : base(
			new Dictionary<int, string>
			{
				{
					0,
					StringTable.Get(32401)
				},
				{
					1,
					StringTable.Get(32408)
				},
				{
					2,
					StringTable.Get(32420)
				},
				{
					3,
					StringTable.Get(32433)
				},
				{
					4,
					StringTable.Get(32337)
				},
				{
					5,
					StringTable.Get(32345)
				},
				{
					6,
					StringTable.Get(32354)
				},
				{
					7,
					StringTable.Get(32369)
				},
				{
					8,
					StringTable.Get(32261)
				},
				{
					9,
					StringTable.Get(32296)
				},
				{
					10,
					StringTable.Get(32722)
				},
				{
					11,
					StringTable.Get(32733)
				},
				{
					12,
					StringTable.Get(32736)
				}
			}, 13, null)
		{
		}

		public override int GetKey(string s) {
			// The input is upper-cased with the current culture before both the special case and
			// the base lookup. One extra name therefore maps to id 3 in any letter case. A null
			// input throws here.
			string text = s.ToUpper();
			if (StringTable.Get(32740) == text) {
				return 3;
			}
			return base.GetKey(text);
		}

		// 字段
		static readonly Lazy<DriveTypeNames> instance;

		/// <summary>
		/// readOnlyIds holds 1, 2, 4, 5, 6 and 7. visibleIds holds the same ids plus 0.
		/// </summary>
		public static int[] readOnlyIds;

		public static int[] visibleIds;

		// 属性
		public static DriveTypeNames Instance {
			get {
				return instance.Value;
			}
		}

		public static string[] VisibleNames {
			get {
				// A new array is built on each read, with one name for each id in visibleIds.
				return visibleIds.Select((int x) => Instance[x]).ToArray<string>();
			}
		}

		// 方法
		static DriveTypeNames()
		{
			DriveTypeNames.instance = new Lazy<DriveTypeNames>(new Func<DriveTypeNames>(() => new DriveTypeNames()));
			DriveTypeNames.readOnlyIds = new int[]
			{
				1,
				2,
				4,
				5,
				6,
				7
			};
			DriveTypeNames.visibleIds = new int[]
			{
				0,
				1,
				2,
				4,
				5,
				6,
				7
			};
		}
	}

	/// <summary>
	/// The private constructor means FromXml is the only way to create one. FromXml sets every
	/// field, so the field defaults are always replaced.
	/// </summary>
	sealed class ConnectionInfo
	{
		// 方法
		private ConnectionInfo() {}

		// 字段
		public string Host;

		public string Account;

		public string Domain = string.Empty;

		public string Path;

		public long Capacity;

		public long Used;

		public long Available;

		public string Alias = string.Empty;

		public string Description = string.Empty;

		public ServerStatus Extras = new ServerStatus {
			StatusCode = 1
		};

		// 方法
		public static ConnectionInfo FromXml(string xmlStream) {
			// Each child element is required. A missing one gives a null element and a
			// NullReferenceException. long.Parse throws on non-numeric text or on overflow. Extras
			// is parsed from the nested element's full markup.
			XmlElement root = SecureXmlDocument.Create(xmlStream).RootElement;
			return new ConnectionInfo {
				Host = root[StringTable.Get(32669)].InnerText,
				Path = root[StringTable.Get(32692)].InnerText,
				Account = root[StringTable.Get(32694)].InnerText,
				Domain = root[StringTable.Get(32017)].InnerText,
				Capacity = long.Parse(root[StringTable.Get(32019)].InnerText),
				Used = long.Parse(root[StringTable.Get(32021)].InnerText),
				Available = long.Parse(root[StringTable.Get(32023)].InnerText),
				Alias = root[StringTable.Get(32025)].InnerText,
				Description = root[StringTable.Get(32027)].InnerText,
				Extras = ServerStatus.FromXml(root[ServerStatus.RootTag].OuterXml)
			};
		}
	}

	/// <summary>
	/// Carries a named group of connections, and can be passed as event data.
	/// </summary>
	sealed class ConnectionSet : EventArgs
	{
		// 字段
		private static readonly string nameKey;

		private static readonly string connectionsKey;

		public string Name;

		public ConnectionInfo[] Connections;

		// 方法
		ConnectionSet() {}

		public static ConnectionSet FromXml(string xmlStream) {
			XmlElement root = SecureXmlDocument.Create(xmlStream).RootElement;
			ConnectionSet result = new ConnectionSet();
			result.Name = root[ConnectionSet.nameKey].InnerText;
			// Every child node of the connections element, of any node type, is parsed as one
			// connection. An empty element gives an empty array.
			result.Connections = (from x in root[ConnectionSet.connectionsKey].ChildNodes.Cast<XmlNode>()
				select ConnectionInfo.FromXml(x.OuterXml)).ToArray<ConnectionInfo>();
			return result;
		}

		static ConnectionSet()
		{
			ConnectionSet.nameKey = StringTable.Get(32583);
			ConnectionSet.connectionsKey = StringTable.Get(32696);
		}
	}

	sealed class TransferOptions
	{
		// 方法
		public string Serialize() {
			// Every option goes through the same format string with its own key. Numbers and
			// booleans are written without escaping.
			string text = StringTable.Get(32594);
			text += string.Format(StringTable.Get(32623), StringTable.Get(32636), UseCache);
			text += string.Format(StringTable.Get(32623), StringTable.Get(32523), Verify);
			text += string.Format(StringTable.Get(32623), StringTable.Get(32534), Compress);
			text += string.Format(StringTable.Get(32623), StringTable.Get(32549), Retries);
			text += string.Format(StringTable.Get(32623), StringTable.Get(32560), Notify);
			text += string.Format(StringTable.Get(32623), StringTable.Get(32575), Attempts);
			text += string.Format(StringTable.Get(32623), StringTable.Get(31946), BufferSize);
			text += string.Format(StringTable.Get(32623), StringTable.Get(31961), TimeoutSeconds);
			return text + StringTable.Get(31990);
		}

		/// <summary>
		/// Each element is required. int.Parse throws on non-numeric text or on overflow.
		/// </summary>
		public static TransferOptions FromXml(string s) {
			XmlElement root = SecureXmlDocument.Create(s).RootElement;
			return new TransferOptions {
				UseCache = bool.Parse(root[StringTable.Get(31878)].InnerText),
				Verify = bool.Parse(root[StringTable.Get(31893)].InnerText),
				Compress = bool.Parse(root[StringTable.Get(31904)].InnerText),
				Retries = int.Parse(root[StringTable.Get(31919)].InnerText),
				Notify = bool.Parse(root[StringTable.Get(31837)].InnerText),
				Attempts = int.Parse(root[StringTable.Get(31848)].InnerText),
				BufferSize = int.Parse(root[StringTable.Get(31863)].InnerText),
				TimeoutSeconds = int.Parse(root[StringTable.Get(31746)].InnerText)
			};
		}

		// 字段
		public bool UseCache = true;

		public bool Verify = true;

		public bool Compress = true;

		public int Retries = 10;

		public int BufferSize = 1024;

		public bool Notify = true;

		public int Attempts = 3;

		public int TimeoutSeconds = 60;
	}

	/// <summary>
	/// Each new instance gets a fresh Id and Uid from the field initializers. FromXml replaces
	/// both.
	/// </summary>
	sealed class MappedDrive
	{
		// 字段
		private string displayName;

		public bool Reconnect;

		public string Label;

		public bool IsHidden;

		public string Id = MappedDrive.NewId();

		public string Server;

		public Guid Uid = Guid.NewGuid();

		public KeyValuePath Source = KeyValuePath.Empty;

		public DriveMapping Mapping = new DriveMapping();

		public DriveType DriveKind = DriveType.Network;

		public bool Enabled = true;

		public TransferOptions Transfer = new TransferOptions();

		// 属性
		public string DisplayName {
			get {
				// An explicit name wins. Without one, an empty Source.Head gives a short hash of
				// Id. Otherwise the name is Head plus Tail, with each path separator in Tail
				// replaced by a joining string. If the result is 40 characters long, only its
				// first 31 are kept.
				if (!string.IsNullOrEmpty(this.displayName)) {
					return this.displayName;
				}
				if (string.IsNullOrEmpty(this.Source.Head)) {
					return HashUtil.ComputeShortHash(this.Id);
				}
				string text = this.Source.Head + (string.IsNullOrEmpty(this.Source.Tail) ? "" : StringTable.Get(31761) + this.Source.Tail.Replace(PathHelper.PathSeparator, StringTable.Get(31761)));
				if (text.Length <= 31) {
					return text;
				}
				return text.Substring(0, 31);
			}
			set {
				this.displayName = value;
			}
		}

		// 方法
		public static MappedDrive Duplicate(MappedDrive b) {
			// Copying through XML means the copy shares no nested DriveMapping or TransferOptions
			// with b. Serialize writes the computed DisplayName and FromXml stores it, so the copy
			// holds that name as an explicit value. Only Label and Id are reset afterwards, and
			// the Uid is kept as FromXml read it.
			MappedDrive copy = MappedDrive.FromXml(b.Serialize());
			copy.Label = "";
			copy.Id = MappedDrive.NewId();
			return copy;
		}

		static string NewId()
		{
			return Helpers.IdGenerator.Create();
		}

		/// <summary>
		/// Mapping.Describe and Transfer.Serialize are placed inline, so FromXml can take their
		/// elements' full markup. DriveKind is written as its integer value.
		/// </summary>
		public string Serialize() {
			string text = StringTable.Get(31765);
			text += string.Format(StringTable.Get(31787), StringTable.Get(31800), this.Id);
			text += string.Format(StringTable.Get(31787), StringTable.Get(32133), this.Uid);
			// SecurityElement.Escape returns null for a null input, and string.Format writes a
			// null argument as empty text.
			text += string.Format(StringTable.Get(31787), StringTable.Get(32144), SecurityElement.Escape(this.Server));
			text += string.Format(StringTable.Get(31787), StringTable.Get(25272), SecurityElement.Escape(this.Source.FullPath));
			text += this.Mapping.Describe();
			text += string.Format(StringTable.Get(31787), StringTable.Get(26123), this.Reconnect);
			text += string.Format(StringTable.Get(31787), StringTable.Get(26517), (int)this.DriveKind);
			text += string.Format(StringTable.Get(31787), StringTable.Get(26528), this.IsHidden);
			// Label and DisplayName are escaped because they are free text, as are the server and
			// source path above; the other values are written unescaped.
			text += string.Format(StringTable.Get(31787), StringTable.Get(26546), SecurityElement.Escape(this.Label));
			text += string.Format(StringTable.Get(31787), StringTable.Get(26433), SecurityElement.Escape(this.DisplayName));
			text += string.Format(StringTable.Get(31787), StringTable.Get(26444), this.Enabled);
			text += this.Transfer.Serialize();
			return text + StringTable.Get(26459);
		}

		public static MappedDrive FromXml(string xml)
		{
			// Uid is the only optional child: if it is absent, a new Guid is made. Setting
			// DisplayName to empty text leaves the getter free to compute a name again. Casting
			// the parsed integer to DriveType does not check that the value is defined.
			XmlElement root = SecureXmlDocument.Create(xml).RootElement;
			return new MappedDrive {
				Id = root[StringTable.Get(26475)].InnerText,
				Uid = (root[StringTable.Get(26391)] != null) ? Guid.Parse(root[StringTable.Get(26391)].InnerText) : Guid.NewGuid(),
				Server = root[StringTable.Get(25820)].InnerText,
				Source = KeyValuePath.Parse(root[StringTable.Get(25845)].InnerText),
				Mapping = DriveMapping.FromXml(root[StringTable.Get(25712)].OuterXml),
				Reconnect = bool.Parse(root[StringTable.Get(25727)].InnerText),
				Label = root[StringTable.Get(25610)].InnerText,
				DisplayName = root[StringTable.Get(25625)].InnerText,
				Enabled = bool.Parse(root[StringTable.Get(25636)].InnerText),
				DriveKind = (DriveType)int.Parse(root[StringTable.Get(25651)].InnerText),
				IsHidden = bool.Parse(root[StringTable.Get(25988)].InnerText),
				Transfer = TransferOptions.FromXml(root[StringTable.Get(26014)].OuterXml)
			};
		}
	}

	sealed class MappedDrivesArgs : EventArgs
	{
		// 方法
		public MappedDrivesArgs(MappedDrive[] d) {
			this.Drives = d;
		}

		public static MappedDrivesArgs FromXml(string xml)
		{
			// Each child node of the root becomes one MappedDrive, in document order.
			return new MappedDrivesArgs((from x in SecureXmlDocument.Create(xml).RootChildNodes
				select MappedDrive.FromXml(x.OuterXml)).ToArray<MappedDrive>());
		}

		// 字段
		public MappedDrive[] Drives;
	}

	sealed class DriveLetters
	{
		// 方法
		public static string[] FreeLetters(IEnumerable<string> excluded)
		{
			// Drive names have their backslashes trimmed, so a drive named C:\ is compared as C:.
			// The query runs again on each Contains call, but GetDrives runs only once.
			IEnumerable<string> existingNames = from x in DriveInfo.GetDrives()
				select x.Name.Trim(new char[]
				{
					'\\'
				});
			// A null exclusion list counts as empty.
			IEnumerable<string> excludedNames = excluded ?? new string[0];
			// Builds 26 candidates by adding 0 to 25 to the code of 'A', each followed by the same
			// suffix. A candidate is dropped if it exactly matches, case included, a current drive
			// name or an excluded entry.
			return (from x in Enumerable.Range(0, 26)
				select ((char)(x + 65)).ToString() + StringTable.Get(32202)).Where(delegate(string x) {
				return !existingNames.Contains(x) && !excludedNames.Contains(x);
			}).ToArray<string>();
		}
	}

	static class ByteFormatter
	{
		// 字段
		private static readonly long kilobyte;

		private static readonly long megabyte;

		private static readonly long gigabyte;

		private static readonly long terabyte;

		// 方法
		private static float ToKilobytes(long size)
		{
			// The float division keeps about seven significant digits, which is enough for
			// display.
			return (float)size / (float)kilobyte;
		}

		private static float ToMegabytes(long size)
		{
			return (float)size / (float)megabyte;
		}

		private static float ToGigabytes(long size)
		{
			return (float)size / (float)gigabyte;
		}

		private static float ToTerabytes(long size)
		{
			return (float)size / (float)terabyte;
		}

		public static string Format(long size, bool showBytes)
		{
			// Values below 1024, negatives included, are shown as a plain byte count. Otherwise
			// the largest unit that still gives a value of at least 1 is chosen. For example, 1536
			// is below megabyte, so it is shown as 1.5 kilobytes. With showBytes, the exact count
			// is appended.
			if (size < ByteFormatter.kilobyte) {
				return string.Format(StringTable.Get(32218), size);
			}
			string text;
			if (size < ByteFormatter.megabyte) {
				text = string.Format(StringTable.Get(32249), ByteFormatter.ToKilobytes(size));
			} else if (size < ByteFormatter.gigabyte) {
				text = string.Format(StringTable.Get(27505), ByteFormatter.ToMegabytes(size));
			} else if (size < ByteFormatter.terabyte) {
				text = string.Format(StringTable.Get(27394), ByteFormatter.ToGigabytes(size));
			} else {
				text = string.Format(StringTable.Get(27843), ByteFormatter.ToTerabytes(size));
			}
			return text + (showBytes ? string.Format(StringTable.Get(27855), size) : "");
		}

		static ByteFormatter()
		{
			// Each unit is 1024 times the one before: 1024, 1048576, 1073741824 and 1099511627776
			// bytes. Sizes from the last value up use the terabyte format.
			ByteFormatter.kilobyte = 1024L;
			ByteFormatter.megabyte = ByteFormatter.kilobyte * 1024L;
			ByteFormatter.gigabyte = ByteFormatter.megabyte * 1024L;
			ByteFormatter.terabyte = ByteFormatter.gigabyte * 1024L;
		}
	}
}
