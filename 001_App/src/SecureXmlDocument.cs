using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace App
{
	/// <summary>
	/// XmlDocument that clears XmlResolver before every load, so external entities and DTD
	/// references are not resolved.
	/// </summary>
	internal sealed class SecureXmlDocument : XmlDocument
	{
		public XmlElement RootElement
		{
			get
			{
				return base.DocumentElement;
			}
		}

		public IEnumerable<XmlNode> RootChildNodes
		{
			get
			{
				// Throws if nothing has been loaded, since RootElement is then null.
				return Enumerable.Cast<XmlNode>(RootElement.ChildNodes);
			}
		}

		private SecureXmlDocument()
		{
		}

		/// <summary>
		/// Only entry point, because the constructor is private.
		/// </summary>
		public static SecureXmlDocument Create(string xml)
		{
			SecureXmlDocument document = new SecureXmlDocument();
			document.LoadXml(xml);
			return document;
		}

		public override void Load(string filename)
		{
			// Set on each call so a resolver assigned after construction cannot take effect during
			// a load.
			XmlResolver = null;
			base.Load(filename);
		}

		public override void Load(Stream inStream)
		{
			XmlResolver = null;
			base.Load(inStream);
		}

		public override void Load(TextReader txtReader)
		{
			XmlResolver = null;
			base.Load(txtReader);
		}

		public override void Load(XmlReader reader)
		{
			XmlResolver = null;
			base.Load(reader);
		}

		public override void LoadXml(string xml)
		{
			XmlResolver = null;
			base.LoadXml(xml);
		}
	}
}
