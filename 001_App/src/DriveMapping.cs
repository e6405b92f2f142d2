/*
 * Reads and writes the four settings of one drive mapping and compares them by value. Describe
 * writes the type as its name from DriveTypeNames, and FromXml turns that name back into an index
 * through the same lookup. Equals and GetHashCode use the same four fields, so equal instances
 * give equal hashes.
 */
using System.Xml;

namespace App {
	sealed class DriveMapping
	{
		// 字段
		public int TypeIndex;

		public bool Persistent;

		public bool ReadOnly;

		public bool Hidden;

		// 方法
		public string Describe() {
			string text = StringTable.Get(25236);
			text += string.Format(StringTable.Get(25255), StringTable.Get(25268), Persistent);
			text += string.Format(StringTable.Get(25255), StringTable.Get(25270), ReadOnly);
			text += string.Format(StringTable.Get(25255), StringTable.Get(25159), DriveTypeNames.Instance[TypeIndex]);
			text += string.Format(StringTable.Get(25255), StringTable.Get(25161), Hidden);
			return text + StringTable.Get(25167);
		}

		public static DriveMapping FromXml(string s) {
			// A missing child element makes the indexer return null, so .InnerText throws.
			// bool.Parse throws on any text other than true or false.
			XmlElement root = SecureXmlDocument.Create(s).RootElement;
			return new DriveMapping {
				TypeIndex = DriveTypeNames.Instance[root[StringTable.Get(25183)].InnerText],
				Persistent = bool.Parse(root[StringTable.Get(25185)].InnerText),
				ReadOnly = bool.Parse(root[StringTable.Get(25187)].InnerText),
				Hidden = bool.Parse(root[StringTable.Get(25189)].InnerText)
			};
		}

		public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			}
			if (object.ReferenceEquals(this, obj)) {
				return true;
			}
			// Requires the exact runtime type, so instances of any other type are never equal.
			if (obj.GetType() != base.GetType()) {
				return false;
			}
			return this.SameValues((DriveMapping)obj);
		}

		bool SameValues(DriveMapping other)
		{
			if (TypeIndex != other.TypeIndex) {
				return false;
			}
			if (ReadOnly != other.ReadOnly) {
				return false;
			}
			if (Persistent != other.Persistent) {
				return false;
			}
			return Hidden == other.Hidden;
		}

		public override int GetHashCode() {
			unchecked {
				// Folds the fields in the same order every time by multiplying and then xoring, so
				// equal field values always give the same hash. The unchecked block lets the
				// multiply wrap on overflow instead of throwing.
				int hash = -2128831035;
				hash = hash * 16777619 ^ TypeIndex.GetHashCode();
				hash = hash * 16777619 ^ Persistent.GetHashCode();
				hash = hash * 16777619 ^ ReadOnly.GetHashCode();
				return hash * 16777619 ^ Hidden.GetHashCode();
			}
		}
	}
}
