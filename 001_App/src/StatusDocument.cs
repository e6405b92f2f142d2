using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;

namespace App
{
    /// <summary>
    /// Splits a combined XML reply into a ServerStatus and a list of messages.
    /// </summary>
    internal sealed class StatusDocument
    {
         public ServerStatus Status = new ServerStatus();

         public string[] Items = new string[0];

        public static StatusDocument Parse(string xml)
        {
            XmlElement element = ServerStatus.LoadElement(xml);
            var document = new StatusDocument();
            // The BasicInformation child is serialized and parsed again, since FromXml expects it
            // as a root element.
            document.Status = ServerStatus.FromXml(element[ServerStatus.RootTag].OuterXml);
            // Keeps the text of direct children of License named Message, in document order; other
            // children are skipped.
            document.Items = element["License"].ChildNodes.Cast<XmlNode>().Where(node => "Message" == node.Name).Select(node => node.InnerText).ToArray();
            return document;
        }
    }
}
