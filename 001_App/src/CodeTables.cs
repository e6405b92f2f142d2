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
    sealed class CodeTableA
    {
        public int ErrorCode;
        public string ErrorMessage = string.Empty;

        public static CodeTableA FromXml(string xml)
        {
            XmlElement e = SecureXmlDocument.Create(xml).RootElement;
            return new CodeTableA
            {
                ErrorCode = int.Parse(e["ErrorCode"].InnerText),
                ErrorMessage = e["ErrorMessage"].InnerText
            };
        }
    }


    /// <summary>
    /// A header rule: ju is its name, jv its description and jt the header and value it sets.
    /// </summary>
    sealed class HeaderSetting
    {
        public bool Enabled = true;
        public string ju;
        public string jv;
        public KeyValuePair<string, string> jt = new KeyValuePair<string, string>(string.Empty, string.Empty);

        public string ToXml()
        {
            return String.Format("<Header><Name>{0}</Name><Description>{1}</Description><Key>{2}</Key><Value>{3}</Value><Enabled>{4}</Enabled></Header>",
                SecurityElement.Escape(ju), SecurityElement.Escape(jv), SecurityElement.Escape(jt.Key), SecurityElement.Escape(jt.Value), Enabled);
        }

        public static HeaderSetting FromXml(XmlNode node)
        {
            return new HeaderSetting
            {
                ju = node["Name"].InnerText,
                jv = node["Description"].InnerText,
                jt = new KeyValuePair<string, string>(node["Key"].InnerText, node["Value"].InnerText),
                Enabled = bool.Parse(node["Enabled"].InnerText)
            };
        }
    }


    /// <summary>
    /// The service's header rules, one child element each.
    /// </summary>
    sealed class CodeTableC : EventArgs
    {
        public HeaderSetting[] jw = new HeaderSetting[0];

        public static CodeTableC FromXml(string xml)
        {
            return new CodeTableC { jw = SecureXmlDocument.Create(xml).RootChildNodes.OfType<XmlElement>().Select(HeaderSetting.FromXml).ToArray() };
        }

        public static string ToXml(HeaderSetting[] settings)
        {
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
        public readonly DateTime Time = DateTime.Now;

        public PageEntry(int id, string message)
        {
            Id = id;
            Message = message;
        }

        public override string ToString()
        {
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
