using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;

namespace App
{
    /// <summary>
    /// The service's answer to a drive request: 0 for success, or an error code and its message.
    /// </summary>
    sealed class DriveRequestResult
    {
        public int ErrorCode;
        public string ErrorMessage = string.Empty;

        /// <summary>
        /// Both ErrorCode and ErrorMessage child elements must be present, because reading
        /// InnerText on a missing element throws. ErrorCode must also parse as an int.
        /// </summary>
        public static DriveRequestResult FromXml(string xml)
        {
            XmlElement e = SecureXmlDocument.Create(xml).RootElement;
            return new DriveRequestResult
            {
                ErrorCode = int.Parse(e["ErrorCode"].InnerText),
                ErrorMessage = e["ErrorMessage"].InnerText
            };
        }
    }


    /// <summary>
    /// A header rule: its name, its description and the header and value it sets.
    /// </summary>
    sealed class HeaderSetting
    {
        public bool Enabled = true;
        public string Name;
        public string Description;
        public KeyValuePair<string, string> Header = new KeyValuePair<string, string>(string.Empty, string.Empty);

        /// <summary>
        /// Every text field is escaped so that markup characters in a name, key or value cannot
        /// break the element. Enabled is written as True or False, which bool.Parse in FromXml
        /// reads back.
        /// </summary>
        public string ToXml()
        {
            return String.Format("<Header><Name>{0}</Name><Description>{1}</Description><Key>{2}</Key><Value>{3}</Value><Enabled>{4}</Enabled></Header>",
                SecurityElement.Escape(Name), SecurityElement.Escape(Description), SecurityElement.Escape(Header.Key), SecurityElement.Escape(Header.Value), Enabled);
        }

        /// <summary>
        /// Expects the child layout that ToXml writes. A missing child element or an Enabled text
        /// that is not a boolean throws.
        /// </summary>
        public static HeaderSetting FromXml(XmlNode node)
        {
            return new HeaderSetting
            {
                Name = node["Name"].InnerText,
                Description = node["Description"].InnerText,
                Header = new KeyValuePair<string, string>(node["Key"].InnerText, node["Value"].InnerText),
                Enabled = bool.Parse(node["Enabled"].InnerText)
            };
        }
    }


    /// <summary>
    /// The service's header rules, one child element each.
    /// </summary>
    sealed class HeaderRules : EventArgs
    {
        public HeaderSetting[] Rules = new HeaderSetting[0];

        /// <summary>
        /// Only element children become rules, so whitespace text and comment nodes between them
        /// are skipped.
        /// </summary>
        public static HeaderRules FromXml(string xml)
        {
            return new HeaderRules { Rules = SecureXmlDocument.Create(xml).RootChildNodes.OfType<XmlElement>().Select(HeaderSetting.FromXml).ToArray() };
        }

        public static string ToXml(HeaderSetting[] settings)
        {
            // An empty array gives an empty Headers element.
            return "<Headers>" + string.Concat(settings.Select(setting => setting.ToXml())) + "</Headers>";
        }
    }


    /// <summary>
    /// One log line; Id is its level: 0 information, 2 warning, 3 error.
    /// </summary>
    sealed class PageEntry
    {
        public readonly int Id;
        public readonly string Message;
        /// <summary>
        /// Time is taken when the entry is built, not when it is shown.
        /// </summary>
        public readonly DateTime Time = DateTime.Now;

        public PageEntry(int id, string message)
        {
            Id = id;
            Message = message;
        }

        public override string ToString()
        {
            // Local time to the second with no zone, then the level and the message, separated by
            // single spaces.
            return Time.ToString("yyyy-MM-dd HH:mm:ss") + " " + Id + " " + Message;
        }
    }


    sealed class EntriesEventArgs : EventArgs
    {
        public readonly PageEntry[] Entries;

        public EntriesEventArgs(PageEntry[] entries)
        {
            Entries = entries;
        }
    }
}
