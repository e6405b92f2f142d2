using System;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;


namespace App {


    #region AppInfo
    /* AppInfo
     */
    sealed class AppInfo {
        /* Data members
         */
        public static string[] KnownNames = new string[] { StringTable.Get(29006) };

        public static string DefaultName = StringTable.Get(29031);


        /* Getter-Setter
         */
        public static string DataDirectory {
            get {
                // The folder name depends on whether the process runs as a service, so the same
                // build writes to different places.
                if (!RuntimeMode.IsService())
                    return StringTable.Get(29077);

                return StringTable.Get(29081);
            }
        }


        public static string ProductId {
            get { return StringTable.Get(29107); }
        }
    }
    #endregion



    #region Messages
    /* Messages
     */
    static class Messages {
        /* Methods
         */
        private static string Compose(string name, string suffix) {
            // Every name is built as prefix + name + separator + DataDirectory + suffix, so names
            // differ between service and interactive runs.
            return StringTable.Get(29085) + name + StringTable.Get(28992) + AppInfo.DataDirectory + suffix;
        }


        private static string Compose(string name) {
            // A null suffix adds nothing when concatenated.
            return Compose(name, null);
        }


        /* Names
         */
        public static string BaseMessage {
            get { return Compose(StringTable.Get(29021)); }
        }

        public static string LoadFailure {
            get { return Compose(StringTable.Get(31235)); }
        }

        public static string DefaultMessage {
            // An empty name still yields a valid identifier made of only the prefix, separator and
            // directory parts.
            get { return Compose(""); }
        }

        public static string AccessDenied {
            get { return Compose(StringTable.Get(31250)); }
        }


        internal static class Headers {
            public static string Header {
                get { return Messages.Compose(StringTable.Get(28938)); }
            }
        }


        internal static class ItemFormats {
            public static string FormatTarget(string target) {
                // The target is appended after a fixed suffix marker, so each target gets its own
                // identifier.
                return Messages.Compose(StringTable.Get(30428), StringTable.Get(30344) + target);
            }

            public static string Summary {
                get { return Messages.Compose(StringTable.Get(30348)); }
            }

            public static string FormatItem(string item) {
                return Messages.Compose(StringTable.Get(30364), StringTable.Get(30385) + item);
            }
        }


        internal static class Notices {
            public static string Notice {
                get { return Messages.Compose(StringTable.Get(30396)); }
            }


            internal static class Details {
                public static string Detail {
                    get { return Messages.Compose(StringTable.Get(30296), StringTable.Get(30695)); }
                }

                public static string Hint {
                    get { return Messages.Compose(StringTable.Get(30614), StringTable.Get(29865)); }
                }

                public static string Footer {
                    get { return Messages.Compose(StringTable.Get(29980), StringTable.Get(30008)); }
                }
            }
        }


        internal static class Titles {
            public static string Title {
                get { return Messages.Compose(StringTable.Get(30324)); }
            }

            public static string Subtitle {
                // Derived names extend the base string; changing Title changes Subtitle with it.
                get { return Title + StringTable.Get(30226); }
            }
        }


        internal static class Headings {
            public static string Heading {
                get { return Messages.Compose(StringTable.Get(30247)); }
            }
        }


        internal static class Labels {
            public static string Label {
                get { return Messages.Compose(StringTable.Get(30713)); }
            }

            public static string Extended {
                get { return Label + StringTable.Get(30611); }
            }

            public static string Trailing {
                get { return Label + StringTable.Get(30652); }
            }
        }


        internal static class Captions {
            public static string Caption {
                get { return Messages.Compose(StringTable.Get(30673)); }
            }

            public static string Extended {
                get { return Caption + StringTable.Get(31558); }
            }


            internal static class Notifications {
                public static string Extension {
                    // Shares the same value as Captions.Extended rather than a separate
                    // identifier.
                    get { return Messages.Captions.Extended; }
                }

                public static string Step {
                    get { return Messages.Compose(StringTable.Get(30530)); }
                }

                public static string Option {
                    get { return Messages.Compose(StringTable.Get(30556)); }
                }

                public static string Error {
                    get { return Messages.Compose(StringTable.Get(30590)); }
                }

                public static string Notice {
                    get { return Messages.Compose(StringTable.Get(30494)); }
                }

                public static string Warning {
                    get { return Messages.Compose(StringTable.Get(30520)); }
                }

                public static string Success {
                    get { return Messages.Compose(StringTable.Get(29939)); }
                }

                public static string Failure {
                    get { return Messages.Compose(StringTable.Get(32112)); }
                }

                public static string Question {
                    get { return Messages.Compose(StringTable.Get(32051)); }
                }

                public static string Footnote {
                    get { return Messages.Compose(StringTable.Get(25326)); }
                }
            }
        }
    }
    #endregion



    #region WildcardMatcher
    /* WildcardMatcher
     */
    sealed class WildcardMatcher {
        /* Data members
         */
        readonly Regex _pathRegex;


        /* Constructors
         */
        public WildcardMatcher(string pathPattern) {
            // The pattern is built once here; every match uses this compiled form.
            _pathRegex = new Regex(ToRegexPattern(pathPattern));
        }


        /* Methods
         */
        static string ToRegexPattern(string input) {
            string pattern;
            // Escaping first makes every metacharacter literal, and the replacements then turn
            // only the wildcard tokens back into regex syntax.
            pattern = Regex.Escape(input);
            pattern = pattern.Replace(StringTable.Get(20831), StringTable.Get(22146));
            pattern = pattern.Replace(StringTable.Get(22031), StringTable.Get(22032));
            // The anchors wrapped around the pattern fix where a match may start and end in the
            // path.
            return StringTable.Get(20818) + pattern + StringTable.Get(22481);
        }
    }
    #endregion



    #region UpdateManifest
    /* UpdateManifest
     */
    sealed class UpdateManifest {
        /* Data members
         */
        public string Name = string.Empty;
        public string Url = string.Empty;
        public string Checksum = string.Empty;
        public string Version = string.Empty;


        /* Methods
         */
        public string ToXml() {
            StringBuilder xml = new StringBuilder();

            xml.Append(StringTable.Get(29844));
            // Values are escaped, so names and URLs with & or < still give well-formed XML.
            xml.AppendFormat(StringTable.Get(29848), StringTable.Get(29882), SecurityElement.Escape(Name));
            xml.AppendFormat(StringTable.Get(29848), StringTable.Get(29884), SecurityElement.Escape(Url));
            xml.AppendFormat(StringTable.Get(29848), StringTable.Get(29886), SecurityElement.Escape(Checksum));
            xml.AppendFormat(StringTable.Get(29848), StringTable.Get(29760), SecurityElement.Escape(Version));
            xml.Append(StringTable.Get(29762));

            return xml.ToString();
        }


        public static UpdateManifest FromXml(string xml) {
            XmlElement e = SecureXmlDocument.Create(xml).RootElement;

            // A missing element makes the indexer return null and InnerText throw
            // NullReferenceException; every field is required.
            return new UpdateManifest() {
                Name = e[StringTable.Get(29769)].InnerText,
                Url = e[StringTable.Get(29771)].InnerText,
                Checksum = e[StringTable.Get(29773)].InnerText,
                Version = e[StringTable.Get(29775)].InnerText
            };
        }
    }
    #endregion



    #region ManifestEventArgs
    /* ManifestEventArgs
     */
    sealed class ManifestEventArgs : EventArgs {
        public UpdateManifest Manifest;


        public ManifestEventArgs(string briefXML) {
            // The XML is parsed in the constructor, so malformed input throws while the event args
            // are being built.
            Manifest = UpdateManifest.FromXml(briefXML);
        }
    }
    #endregion



    #region EventArgs s
    /* MessageEventArgs
     */
    sealed class MessageEventArgs : EventArgs {
        public string Message;


        public MessageEventArgs(string message) {
            Message = message;
        }
    }


    /* FlagEventArgs
     */
    sealed class FlagEventArgs : EventArgs {
        public bool Enabled;


        public FlagEventArgs(string value) {
            // Only "true" or "false", case-insensitive and ignoring surrounding whitespace, is
            // accepted; anything else throws FormatException and null throws
            // ArgumentNullException.
            Enabled = bool.Parse(value);
        }
    }
    #endregion



    #region SessionEventArgs
    /* SessionEventArgs
    */
    sealed class SessionEventArgs : EventArgs {
        /// <summary>
        /// Created non-null, so handlers can fill or read it without a null check.
        /// </summary>
        public ServerStatus Data = new ServerStatus();


        public SessionEventArgs()
            : base() {
        }
    }
    #endregion



    #region ProgressEventArgs
    /* ProgressEventArgs
     */
    sealed class ProgressEventArgs : EventArgs {
        public StatusDocument Details = new StatusDocument();


        public ProgressEventArgs()
            : base() {
        }
    }
    #endregion



    #region ErrorEventArgs
    /* ErrorEventArgs
     */
    sealed class ErrorEventArgs : EventArgs {
        public DriveRequestResult Diagnostics = new DriveRequestResult();
    }
    #endregion



    #region EntryDescriptor
    /* EntryDescriptor
     */
    sealed class EntryDescriptor {
        /* Data members
         */
        public int Index = -1;
        public uint Priority;
        public uint Revision;
        public bool IsHidden;
        public string Name = string.Empty;
        public string Path = string.Empty;
        public string Arguments = string.Empty;
        /// <summary>
        /// Starts as an empty array rather than null, so callers can enumerate without a check.
        /// </summary>
        public string[] Tags = new string[0];
        public bool IsActive;


        /* Methods
         */
        public static EntryDescriptor Parse(string xml) {
            XmlElement e = SecureXmlDocument.Create(xml).RootElement;

            // Every element is required, as in the other replies; Tags holds one Tag element per
            // tag.
            return new EntryDescriptor() {
                Index = int.Parse(e["Index"].InnerText),
                Priority = uint.Parse(e["Priority"].InnerText),
                Revision = uint.Parse(e["Revision"].InnerText),
                IsHidden = bool.Parse(e["Hidden"].InnerText),
                IsActive = bool.Parse(e["Active"].InnerText),
                Name = e["Name"].InnerText,
                Path = e["Path"].InnerText,
                Arguments = e["Arguments"].InnerText,
                Tags = e["Tags"].ChildNodes.Cast<XmlNode>().Select(node => node.InnerText).ToArray()
            };
        }
    }
    #endregion



    #region EntryEventArgs
    /* EntryEventArgs
     */
    sealed class EntryEventArgs : EventArgs {
        public EntryDescriptor Entry;


        public EntryEventArgs(string briefXML) {
            Entry = EntryDescriptor.Parse(briefXML);
        }
    }
    #endregion
}
