using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Xml;

namespace App
{
    /// <summary>
    /// Settings kept as an XML file in the program's data folder: location 0 is the user's
    /// roaming folder, 1 the machine's. Every public SettingItem field of the derived class is
    /// created here, named after its field, and then filled from the file if there is one.
    /// </summary>
    internal abstract class SettingsStore
    {
        private readonly string filePath;

        public string StorageDirectory { get; }

        /// <summary>
        /// A file that cannot be read is reported and left aside, so the settings keep their
        /// empty values.
        /// </summary>
        protected SettingsStore(int location, string name)
        {
            foreach (FieldInfo field in ItemFields)
                field.SetValue(this, new SettingItem(field.Name));
            StorageDirectory = Path.Combine(Environment.GetFolderPath(0 == location ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.CommonApplicationData), AppInfo.DataDirectory);
            filePath = Path.Combine(StorageDirectory, name + ".xml");
            try
            {
                if (File.Exists(filePath))
                    LoadXml(File.ReadAllText(filePath));
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex);
            }
        }

        private IEnumerable<FieldInfo> ItemFields
        {
            get { return GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).Where(member => member.FieldType == typeof(SettingItem)); }
        }

        private IEnumerable<SettingItem> Items
        {
            get { return ItemFields.Select(member => (SettingItem)member.GetValue(this)); }
        }

        /// <summary>
        /// Each setting takes the text of the root's child of its name; a missing child unsets it.
        /// </summary>
        protected void LoadXml(string xml)
        {
            XmlElement root = SecureXmlDocument.Create(xml).RootElement;
            foreach (SettingItem item in Items)
                item.StringValue = root[item.Name]?.InnerText;
        }

        public string ToXml()
        {
            return "<Settings>" + string.Concat(Items.Select(item => item.ToXml())) + "</Settings>";
        }

        public void Save()
        {
            Directory.CreateDirectory(StorageDirectory);
            File.WriteAllText(filePath, ToXml());
        }
    }

    /// <summary>
    /// One named setting, held as invariant text. An unset setting reads as null, 0 or false.
    /// </summary>
    internal sealed class SettingItem
    {
        public readonly string Name;

        public SettingItem(string name)
        {
            Name = name;
        }

        public string StringValue { get; set; }

        public bool BoolValue
        {
            get { return !string.IsNullOrEmpty(StringValue) && bool.Parse(StringValue); }
            set { StringValue = value.ToString(); }
        }

        public int IntValue
        {
            get { return string.IsNullOrEmpty(StringValue) ? 0 : int.Parse(StringValue, CultureInfo.InvariantCulture); }
            set { StringValue = value.ToString(CultureInfo.InvariantCulture); }
        }

        public long LongValue
        {
            get { return string.IsNullOrEmpty(StringValue) ? 0 : long.Parse(StringValue, CultureInfo.InvariantCulture); }
            set { StringValue = value.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// An unset setting writes nothing.
        /// </summary>
        public string ToXml()
        {
            return null == StringValue ? null : string.Format("<{0}>{1}</{0}>", Name, SecurityElement.Escape(StringValue));
        }
    }

    /// <summary>
    /// The service's settings: read from the machine's settings file, edited as a copy in the
    /// settings window and sent to the service as ToXml.
    /// </summary>
    internal sealed class AppSettings : SettingsStore
    {
        private static readonly Lazy<AppSettings> lazyInstance = new Lazy<AppSettings>(() => new AppSettings());

        public SettingItem ProxyHost;
        public SettingItem ProxyPort;
        public SettingItem IdleTimeout;
        public SettingItem PoolTimeout;
        public SettingItem LogEnabled;
        public SettingItem FileFormat;
        public SettingItem Encoding;
        public SettingItem Culture;
        public SettingItem Title;
        public SettingItem Author;
        public SettingItem CacheSize;
        public SettingItem LogPath;
        public SettingItem SessionEnabled;
        public SettingItem SessionTimeout;
        public SettingItem CompressionLevel;
        public SettingItem CacheEnabled;
        public SettingItem Comment;
        public SettingItem LogLevel;
        public SettingItem CompressionEnabled;
        public SettingItem Prefix;
        public SettingItem Timeout;
        public SettingItem RetryCount;
        public SettingItem RetryDelay;
        public SettingItem ShowNotifications;
        public SettingItem Region;
        public SettingItem PoolSection;
        public SettingItem BufferSection;
        public SettingItem MinThreadsSection;
        public SettingItem MaxThreadsSection;
        public SettingItem EffectiveMinThreadsSection;
        public SettingItem EffectiveMaxThreadsSection;
        public SettingItem EffectiveFallbackThreadsSection;

        public static AppSettings Instance => lazyInstance.Value;

        private AppSettings()
            : base(1, "settings")
        {
        }

        public static AppSettings Load(string xml)
        {
            AppSettings settings = new AppSettings();
            settings.LoadXml(xml);
            return settings;
        }

        public int Pool
        {
            get => PoolSection.IntValue;
            set => PoolSection.IntValue = value;
        }

        public int Buffer
        {
            get => BufferSection.IntValue;
            set => BufferSection.IntValue = value;
        }

        public int MinThreads
        {
            get => MinThreadsSection.IntValue;
            set => MinThreadsSection.IntValue = value;
        }

        public int MaxThreads
        {
            get => MaxThreadsSection.IntValue;
            set => MaxThreadsSection.IntValue = value;
        }

        public int EffectiveMinThreads
        {
            get => EffectiveMinThreadsSection.IntValue;
            set => EffectiveMinThreadsSection.IntValue = value;
        }

        public int EffectiveMaxThreads
        {
            get => EffectiveMaxThreadsSection.IntValue;
            set => EffectiveMaxThreadsSection.IntValue = value;
        }

        public int EffectiveFallbackThreads
        {
            get => EffectiveFallbackThreadsSection.IntValue;
            set => EffectiveFallbackThreadsSection.IntValue = value;
        }
    }
}
