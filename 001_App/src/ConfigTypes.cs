using System;
using System.Text;
using System.Xml;
using System.Security;

namespace App
{
    #region Base
    /* Base
     */
    abstract class EncodedSettingsBase : DefaultProfile
    {
        #region Getter-Setter
        /// <summary>
        /// The stored value is computed from the fields on every read, and assigning it overwrites
        /// only the fields whose elements are present.
        /// </summary>
        protected override string Value
        {
            get { return Serialize(); }
            set { Deserialize(value); }
        }
        #endregion

        #region Abstract getter-setter
        /// <summary>
        /// Implementations must return text that Deserialize accepts; the encoded subclasses emit
        /// Base64 of UTF-8 XML.
        /// </summary>
        protected abstract string Serialize();
        /// <summary>
        /// Null or empty input must leave the current fields untouched rather than throw.
        /// </summary>
        protected abstract void Deserialize(string value);
        #endregion
    }
    #endregion




    #region AccountSettings
    /* Account settings
     */
    class AccountSettings : EncodedSettingsBase
    {
        #region Keys
        readonly static string frameKey;
        readonly static string usernameKey;
        readonly static string passwordKey;
        readonly static string tokenKey;
        #endregion


        #region Data members
        public string Username;
        public string Password;
        public string Token;
        #endregion


        #region Getter-Setter
        public override Int32 Order
        {
            get
            {
                return 44;
            }
        }
        #endregion



        #region Methods
        override public string Describe(bool isSecretValueProjection)
        {
            // The password and token are printed only for a secret projection.
            return "User=" + Username 
                + (isSecretValueProjection ? ", UserPassword=" + Password 
                + ", UserDisplayName=" + Token : string.Empty);
        }


        override protected string Serialize()
        {
            StringBuilder xml = new StringBuilder();

            // xml:space="preserve" keeps leading and trailing whitespace of each value when the
            // text is read back.
            xml.Append(String.Format(@"<{0} xml:space=""preserve"">", frameKey));
            // Escape protects &, <, > and quotes inside values; a null field yields an empty
            // element, which reads back as "" rather than null.
            xml.Append(String.Format("<{0}>{1}</{0}>", usernameKey, SecurityElement.Escape(Username)));
            xml.Append(String.Format("<{0}>{1}</{0}>", passwordKey, SecurityElement.Escape(Password)));
            xml.Append(String.Format("<{0}>{1}</{0}>", tokenKey, SecurityElement.Escape(Token)));
            xml.Append(String.Format("</{0}>", frameKey));

            // Encoding as Base64 of UTF-8 bytes, e.g. "<UI ..." becomes "PFVJ...", keeps the
            // stored value free of XML and line breaks.
            return Convert.ToBase64String(new UTF8Encoding().GetBytes(xml.ToString()));
        }


        override protected void Deserialize(string value)
        {
            // An empty stored value means nothing was saved, so the defaults stay.
            if (String.IsNullOrEmpty(value))
                return;

            // Invalid Base64 throws FormatException here, before any field is changed.
            string xml = new UTF8Encoding().GetString(System.Convert.FromBase64String(value));
            XmlElement e = SecureXmlDocument.Create(xml).RootElement;

            // A missing element leaves that field as it was, so older values with fewer elements
            // still load.
            if (e[usernameKey] != null)
                Username = e[usernameKey].InnerText;

            if (e[passwordKey] != null)
                Password = e[passwordKey].InnerText;

            if (e[tokenKey] != null)
                Token = e[tokenKey].InnerText;
        }
        #endregion



        #region Constructors
        static AccountSettings()
        {
            frameKey = "UI";
            usernameKey = "User";
            passwordKey = "Password";
            // The token element name comes from the string table and must stay equal on both write
            // and read or the token will not load back.
            tokenKey = StringTable.Get(22785);
        }
        #endregion
    }
    #endregion



    #region CacheSettings
    /* Cache settings
     */
    class CacheSettings : EncodedSettingsBase
    {
        #region Keys
        readonly static string frameKey;
        readonly static string logFilePathKey;
        readonly static string cacheFolderPathKey;
        #endregion


        #region Data members
        private DateTime lastChangedDateTime = DateTime.MinValue;

        private string logFilePathOverride;
        public string CacheFolderPathOverride;
        #endregion


        #region Getter-Setter
        public override Int32 Order
        {
            get
            {
                return 6;
            }
        }


        public string LogFilePath
        {
            get
            {
                // Lookup order: explicit value, then the cache variable, then the general
                // variable; the result is null if none of them is set.
                if (!String.IsNullOrEmpty(logFilePathOverride))
                    return logFilePathOverride;

                string path = Environment.GetEnvironmentVariable("TNT_DRIVE_CACHE_LOGFILEPATH");
                if (!String.IsNullOrEmpty(path))
                    return path;

                return Environment.GetEnvironmentVariable("TNT_DRIVE_LOGFILEPATH");
            }

            set
            {
                logFilePathOverride = value;
                // Any assignment, including one made by Deserialize, stamps the change time.
                lastChangedDateTime = DateTime.Now;
            }
        }



        public string CacheFolderPath
        {
            get
            {
                if (!String.IsNullOrEmpty(CacheFolderPathOverride))
                    return CacheFolderPathOverride;

                if (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("TNT_DRIVE_CACHE_VIRTUALCACHEFOLDERPATH")))
                    return Environment.GetEnvironmentVariable("TNT_DRIVE_CACHE_VIRTUALCACHEFOLDERPATH");

                // Returned unexpanded; the caller must expand %APPDATA% before using it as a path.
                return @"%APPDATA%\TntDrive";
            }

            set
            {
                CacheFolderPathOverride = value;
                lastChangedDateTime = DateTime.Now;
            }
        }
        #endregion




        override public string Describe(bool isSecretValueProjection)
        {
            return "LogFilePath=" + LogFilePath + ", CacheFolderPath=" + CacheFolderPath;
        }

        override protected string Serialize()
        {
            StringBuilder xml = new StringBuilder();

            xml.Append(String.Format(@"<{0} xml:space=""preserve"">", frameKey));
            // Both paths are written as resolved, so environment values at save time become
            // fixed overrides after the next load.
            xml.Append(String.Format("<{0}>{1}</{0}>", logFilePathKey, SecurityElement.Escape(LogFilePath)));
            xml.Append(String.Format("<{0}>{1}</{0}>", cacheFolderPathKey, SecurityElement.Escape(CacheFolderPath)));
            xml.Append(String.Format("</{0}>", frameKey));

            return Convert.ToBase64String(new UTF8Encoding().GetBytes(xml.ToString()));
        }


        override protected void Deserialize(string value)
        {
            if (String.IsNullOrEmpty(value))
                return;

            string xml = new UTF8Encoding().GetString(System.Convert.FromBase64String(value));
            XmlElement e = SecureXmlDocument.Create(xml).RootElement;

            // Loading goes through the setters, which also update the change time.
            if (e[logFilePathKey] != null)
                LogFilePath = e[logFilePathKey].InnerText;

            if (e[cacheFolderPathKey] != null)
                CacheFolderPath = e[cacheFolderPathKey].InnerText;
        }


        #region Constructors
        static CacheSettings()
        {
            frameKey = "ParaCache";
            logFilePathKey = "LogFilePath";
            cacheFolderPathKey = "CacheFolderPath";
        }
        #endregion
    }
    #endregion



    #region FallbackSettings
    /* Fallback settings
     */
    sealed class FallbackSettings : CacheSettings
    {
        #region Getter-Setter
        public override Int32 Order
        {
            get
            {
                return 37;
            }
        }


        /// <summary>
        /// This variant is optional, so a missing value is not treated as an error.
        /// </summary>
        public override bool IsRequired
        {
            get
            {
                return false;
            }
        }


        public string CombinedSource
        {
            get
            {
                return CombineSource(StringTable.Get(29133), Source);
            }
        }


        public override string Source
        {
            get
            {
                return StringTable.Get(29137);
            }
        }
        #endregion


        #region Methods
        public override string Transform(string value)
        {
            return TransformWith(StringTable.Get(29151), value);
        }


        /// <summary>
        /// Any value is accepted for this source.
        /// </summary>
        public override bool IsValid(string value)
        {
            return true;
        }
        #endregion
    }
    #endregion



    #region EmptySettings
    /* Empty settings
     */
    class EmptySettings : EncodedSettingsBase
    {
        public override Int32 Order
        {
            get
            {
                return 5;
            }
        }


        protected override string Serialize()
        {
            // Nothing is persisted for this type, and any stored value is ignored on load.
            return string.Empty;
        }


        protected override void Deserialize(string value)
        {
        }
    }
    #endregion



    #region DisabledSettings
    /* Disabled settings
     */
    class DisabledSettings : EncodedSettingsBase
    {
        public override Int32 Order
        {
            get
            {
                return 4;
            }
        }


        protected override string Serialize()
        {
            return string.Empty;
        }


        protected override void Deserialize(string value)
        {
        }
    }
    #endregion
}
