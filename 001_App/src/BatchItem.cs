using System;
using System.Security;
using System.Text;
using System.Xml;

namespace App
{
    #region BatchItem
    /* Batch item
     */
    /// <summary>
    /// One connection profile; Order is its protocol code. ToXml writes the common fields and the
    /// kind's own Value, and FromXml makes the kind for the code and reads them back. A field that
    /// is null is not written and reads back as null.
    /// </summary>
    abstract class BatchItem
    {
        #region Data members
        public string ProfileId;
        public string Name;
        public string HostAddress;
        public string AlternateAddress;
        public bool IsEnabled = true;
        #endregion


        #region Getter-Setter
        public abstract Int32 Order { get; }

        /// <summary>
        /// The kind's own settings as one text.
        /// </summary>
        protected virtual string Value { get; set; }

        public string Title
        {
            get { return Name; }
            set { Name = value; }
        }

        /// <summary>
        /// The id by which the service knows the profile.
        /// </summary>
        public string Label
        {
            get { return ProfileId; }
        }

        public bool IsActive
        {
            get { return IsEnabled; }
        }
        #endregion


        #region Methods
        public string ToXml()
        {
            StringBuilder xml = new StringBuilder();

            xml.Append(String.Format(@"<Profile Order=""{0}"" xml:space=""preserve"">", Order));
            AppendElement(xml, "Id", ProfileId);
            AppendElement(xml, "Name", Name);
            AppendElement(xml, "HostAddress", HostAddress);
            AppendElement(xml, "AlternateAddress", AlternateAddress);
            AppendElement(xml, "Enabled", IsEnabled.ToString());
            AppendElement(xml, "Value", Value);
            xml.Append("</Profile>");

            return xml.ToString();
        }


        private static void AppendElement(StringBuilder xml, string name, string value)
        {
            if (value != null)
                xml.Append(String.Format("<{0}>{1}</{0}>", name, SecurityElement.Escape(value)));
        }


        public static BatchItem FromXml(string xml)
        {
            XmlElement e = SecureXmlDocument.Create(xml).RootElement;
            BatchItem item = Create(Int32.Parse(e.GetAttribute("Order")));

            item.ProfileId = e["Id"]?.InnerText;
            item.Name = e["Name"]?.InnerText;
            item.HostAddress = e["HostAddress"]?.InnerText;
            item.AlternateAddress = e["AlternateAddress"]?.InnerText;
            item.IsEnabled = Boolean.Parse(e["Enabled"].InnerText);
            item.Value = e["Value"]?.InnerText;

            return item;
        }


        /// <summary>
        /// Makes the kind of profile that the protocol code stands for.
        /// </summary>
        public static BatchItem Create(Int32 code)
        {
            switch (code)
            {
                case 1: return new ProtocolProfile();
                case 4: return new DisabledSettings();
                case 5: return new EmptySettings();
                case 6: return new CacheSettings();
                case 35: return new SharedAccountSettings();
                case 37: return new FallbackSettings();
                case 44: return new AccountSettings();
                default: return new DefaultProfile(code);
            }
        }
        #endregion
    }
    #endregion



    #region DefaultProfile
    /* Default profile
     */
    /// <summary>
    /// A profile whose kind keeps nothing beyond the common fields; its code is the one it was
    /// made for.
    /// </summary>
    class DefaultProfile : BatchItem
    {
        private readonly Int32 code;

        public DefaultProfile()
        {
        }

        public DefaultProfile(Int32 code)
        {
            this.code = code;
        }

        public override Int32 Order
        {
            get { return code; }
        }

        /// <summary>
        /// A required value that is missing makes the profile incomplete.
        /// </summary>
        public virtual bool IsRequired
        {
            get { return true; }
        }

        /// <summary>
        /// Where the value comes from when it is not given.
        /// </summary>
        public virtual string Source
        {
            get { return string.Empty; }
        }

        public virtual string Describe(bool isSecretValueProjection)
        {
            return "HostAddress=" + HostAddress
                + (isSecretValueProjection ? ", AlternateAddress=" + AlternateAddress : string.Empty);
        }

        public virtual string Transform(string value)
        {
            return value;
        }

        public virtual bool IsValid(string value)
        {
            return !IsRequired || !String.IsNullOrEmpty(value);
        }

        protected string CombineSource(string prefix, string source)
        {
            return prefix + source;
        }

        /// <summary>
        /// Puts the value into the template's first placeholder.
        /// </summary>
        protected string TransformWith(string template, string value)
        {
            return String.Format(template, value);
        }
    }
    #endregion



    #region ProtocolProfile
    /* Protocol profile
     */
    sealed class ProtocolSettings
    {
        public string RootPath;
    }


    sealed class ProtocolProfile : EncodedSettingsBase
    {
        public string AccessToken;
        public int AuthMode;
        public int SourceMode;
        public ProtocolSettings Settings;

        public override Int32 Order
        {
            get { return 1; }
        }

        protected override string Serialize()
        {
            StringBuilder xml = new StringBuilder();

            xml.Append(@"<Protocol xml:space=""preserve"">");
            xml.Append(String.Format("<AccessToken>{0}</AccessToken>", SecurityElement.Escape(AccessToken)));
            xml.Append(String.Format("<AuthMode>{0}</AuthMode>", AuthMode));
            xml.Append(String.Format("<SourceMode>{0}</SourceMode>", SourceMode));
            if (Settings != null)
                xml.Append(String.Format("<RootPath>{0}</RootPath>", SecurityElement.Escape(Settings.RootPath)));
            xml.Append("</Protocol>");

            return Convert.ToBase64String(new UTF8Encoding().GetBytes(xml.ToString()));
        }

        protected override void Deserialize(string value)
        {
            if (String.IsNullOrEmpty(value))
                return;

            XmlElement e = SecureXmlDocument.Create(new UTF8Encoding().GetString(Convert.FromBase64String(value))).RootElement;

            AccessToken = e["AccessToken"].InnerText;
            AuthMode = Int32.Parse(e["AuthMode"].InnerText);
            SourceMode = Int32.Parse(e["SourceMode"].InnerText);
            if (e["RootPath"] != null)
                Settings = new ProtocolSettings { RootPath = e["RootPath"].InnerText };
        }
    }
    #endregion



    #region SharedAccountSettings
    /* Shared account settings: the account kind under code 35
     */
    sealed class SharedAccountSettings : AccountSettings
    {
        public override Int32 Order
        {
            get { return 35; }
        }
    }
    #endregion
}
