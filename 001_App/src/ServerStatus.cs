/*
 * Reads a status record from XML whose root element holds Updated, Status, UpdatedVersion and
 * UpdateChangeList children, storing them as Enabled, StatusCode, Name and Description.
 */
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;

namespace App
{
    internal sealed class ServerStatus
    {
         public bool Enabled;

         public bool IsRunning
        {
            // True only for status code 5; the default of -1 keeps it false until parsed.
            get { return 5 == StatusCode; }
        }

         public static string RootTag
        {
            get { return "BasicInformation"; }
        }

        public static ServerStatus FromXml(string xml)
        {
            XmlElement element = ServerStatus.LoadElement(xml);
            // A missing child element makes the indexer return null and throws; bool.Parse and
            // int.Parse throw on text they cannot read.
            return new ServerStatus
            {
                Enabled = bool.Parse(element["Updated"].InnerText),
                StatusCode = int.Parse(element["Status"].InnerText),
                Name = element["UpdatedVersion"].InnerText,
                Description = element["UpdateChangeList"].InnerText
            };
        }

        /// <summary>
        /// Returns the root element; StatusDocument also uses it.
        /// </summary>
        internal static XmlElement LoadElement(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }

         public int StatusCode = -1;
         public string Name = string.Empty;

         public string Description = string.Empty;
    }
}
