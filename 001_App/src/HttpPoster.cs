using System.IO;
using System.Net;
using System.Text;

namespace App
{
	internal static class HttpPoster
	{
		public static void Post(string content)
		{
			// The endpoint comes from Messages.AccessDenied and the method from the string table.
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(Messages.AccessDenied);
			httpWebRequest.Method = StringTable.cak(24990);
			byte[] array = new UTF8Encoding().GetBytes(content);
			// Buffering is off and chunking is off, so ContentLength must equal the byte count
			// before the stream is opened.
			httpWebRequest.AllowWriteStreamBuffering = false;
			httpWebRequest.SendChunked = false;
			httpWebRequest.ContentLength = array.Length;
			using (Stream stream = httpWebRequest.GetRequestStream())
			{
				stream.Write(array, 0, array.Length);
			}
			using (WebResponse response = httpWebRequest.GetResponse())
			{
				using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
				{
					// The body is read only to drain the response before disposal; its content is
					// ignored.
					streamReader.ReadToEnd();
				}
			}
		}
	}
}
