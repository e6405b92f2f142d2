/*
 * Base for settings objects that are kept as a file in a per-user or machine-wide application data
 * folder. The constructor finds the folder, builds the file path and loads the file, sending any
 * exception to ErrorLog instead of throwing. Loading and serializing both act on each public
 * instance field of the subclass whose value is a ConfigNode, found by reflection.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;


abstract class PersistentConfig
{
	/// <summary>
	/// Location 0 picks the user's roaming folder and 1 the all-users folder. The subfolder is
	/// created if absent, and any other value throws NotSupportedException.
	/// </summary>
	static string ResolveDirectory(int location)
	{
		switch (location)
		{
			case 0:
				return Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ResourceLookup.LookupString(16498).Replace(ResourceLookup.LookupString(16507), string.Empty))).FullName;
			case 1:
				return Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ResourceLookup.LookupString(16498).Replace(ResourceLookup.LookupString(16507), string.Empty))).FullName;
			default:
				throw new NotSupportedException(ResourceLookup.LookupString(16505));
		}
	}

	string dataDirectory;
	public string DataDirectory
	{
		get
		{
			return dataDirectory;
		}
		private set
		{
			dataDirectory = value;
		}
	}

	private static readonly string FileKey = ResourceLookup.LookupString(16825);
	string filePath;
	readonly object syncRoot;
	string FilePath
	{
		get
		{
			return filePath;
		}
		set
		{
			filePath = value;
		}
	}

	/// <summary>
	/// Subclass field initializers run before this body, so their ConfigNode fields already exist
	/// when LoadFile fills them. A failure is only reported, so the object is still built.
	/// </summary>
	protected PersistentConfig(int location, string name)
	{
		syncRoot = new object();

		try
		{
			DataDirectory = ResolveDirectory(location);

			FilePath = Path.Combine(DataDirectory, name + ResourceLookup.LookupString(16471));
			LoadFile();
		}
		catch (Exception x)
		{
			ErrorLog.Report(x);
		}
	}

	private ConfigNode[] Nodes
	{
		get
		{
			return GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).Select(GetFieldValue).OfType<ConfigNode>().ToArray();
		}
	}

	private object GetFieldValue(System.Reflection.FieldInfo field)
	{
		return field.GetValue(this);
	}

	public void Load(string xml)
	{
		XmlElement root = SecureXmlDocument.Parse(xml).RootElement;
		// Each node gets the root's first child element with its name, or null if there is none.
		Extensions.ForEach<ConfigNode>(this.Nodes, (node) => { node.LoadXml(root[node.Name]); });
	}

	public string Serialize()
	{
		return ResourceLookup.LookupString(16456) + string.Join(null, this.Nodes.Select((node) => { return node.ToXml(); })) + ResourceLookup.LookupString(16816);
	}

	protected void LoadFile()
	{
		lock (syncRoot)
		{
			// The file content passes through CipherDispatch with the fixed key before parsing; a
			// missing file leaves the defaults.
			if (File.Exists(FilePath)) Load(CipherDispatch.TryDecrypt(File.ReadAllText(FilePath), FileKey, 3));
		}
	}
}
