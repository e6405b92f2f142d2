using System;

namespace App
{
	/// <summary>
	/// Event payload carrying one message string; the value is fixed at construction.
	/// </summary>
	internal sealed class MessageEventArgs2 : EventArgs
	{
		private readonly string message;

		public MessageEventArgs2(string message)
		{
			this.message = message;
		}

		public string Message
		{
			get
			{
				return message;
			}
		}
	}
}
