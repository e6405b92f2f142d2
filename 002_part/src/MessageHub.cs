/*
 * Connects a client to a fixed local named pipe, keeps that connection alive from a background
 * thread, and converts between framed byte messages and static callbacks. Each frame on the pipe
 * is a 4-byte length prefix followed by a payload whose first byte is a command code from
 * ProtocolBase and whose remaining bytes are UTF-8 text, often XML. PipeClient owns the handle and
 * a reader thread that raises MessageReceived once per frame. MessageHub dispatches on the code to
 * the matching static handler, and its public methods send requests through one shared PipeClient.
 * SettingsEntry and ParsedDocument turn XML payloads into objects, and DriveLetterPicker lists
 * unused drive letters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Microsoft.Win32.SafeHandles;

/// <summary>
/// Every member is static, so there is one connection per process. Handlers run on PipeClient's
/// reader thread, not on the caller's thread, and always receive null as sender.
/// </summary>
internal sealed class MessageHub : ProtocolBase
{
	internal delegate void TextCallback(string text);

	/// <summary>
	/// These are public delegate fields rather than events, so outside code can add handlers with
	/// += or replace all of them with a plain assignment. Each field is read once through ?. per
	/// dispatch, so a null field is simply skipped.
	/// </summary>
	public static EventHandler<EventArgs> Opened;

	public static EventHandler<ErrorEventArgs> ErrorLogged;

	public static EventHandler<MappedDrivesArgs> DrivesListed;

	public static EventHandler SignalReceived;

	public static EventHandler<StatusEventArgs> UpdateNoticeReceived;

	public static EventHandler<ProgressEventArgs> ProgressReceived;

	public static EventHandler<NotificationEventArgs> NotificationReceived;

	public static EventHandler<SourceEventArgs> FileOpened;

	public static EventHandler<SourceEventArgs> FileClosed;

	public static EventHandler<SourceEventArgs> FileRenamed;

	public static EventHandler<SourceEventArgs> FileDeleted;

	public static EventHandler<SourceEventArgs> FileChanged;

	public static EventHandler<AppConfigEventArgs> SettingsRead;

	public static EventHandler<ItemEventArgs> RootFoldersListed;

	public static EventHandler<ItemEventArgs> FoldersListed;

	public static EventHandler<RecordEventArgs> Mounted;

	public static EventHandler<PageEventArgs> Unmounted;

	public static EventHandler<PageEventArgs> FolderCreated;

	public static EventHandler<ItemGroupEventArgs> TransfersListed;

	public static EventHandler<RouteEventArgs> HeaderRulesListed;

	public static TextCallback TextHandler;

	public static PayloadEventHandler PayloadHandler;

	public static EventHandler<BatchRequest> EntriesListed;

	/// <summary>
	/// Created lazily by Connect and then reused for every reconnect. It stays null until the
	/// polling thread's first pass, so a Send before that throws inside its try and only logs an
	/// error.
	/// </summary>
	private static PipeClient pipe;

	/// <summary>
	/// False both before the first Connect and after the reader thread has closed the pipe.
	/// </summary>
	public static bool IsConnected => pipe?.IsOpen ?? false;

	/// <summary>
	/// Starts a background thread that calls Connect every 100 ms forever. Once connected, each
	/// pass sees IsOpen and does nothing; after a disconnect, the next pass reopens. Calling this
	/// twice starts two pollers sharing the same static pipe.
	/// </summary>
	public static void StartPolling()
	{
		new Thread(() =>
		{
			while (true)
			{
				Connect();
				Thread.Sleep(100);
			}
		})
		{
			IsBackground = true
		}.Start();
	}

	private static void Connect()
	{
		try
		{
			// The handler is attached only when the client is first created, so reconnecting
			// through the same object never subscribes OnMessageReceived twice.
			if (pipe == null)
			{
				pipe = new PipeClient();
				pipe.MessageReceived += OnMessageReceived;
			}
			if (!pipe.IsOpen)
			{
				// If the pipe cannot be opened, Open leaves IsOpen false without throwing. Opened
				// is therefore raised only on a pass that actually connects, once per successful
				// connection.
				pipe.Open(PipePath);
				if (pipe.IsOpen)
				{
					Opened?.Invoke(null, EventArgs.Empty);
				}
			}
		}
		catch (Exception arg)
		{
			// Exceptions are reported through ErrorLogged, and the polling loop keeps retrying.
			LogError($"Failed to connect: {arg}");
		}
	}

	/// <summary>
	/// Runs on the reader thread once per frame, comparing the code against ProtocolBase values in
	/// order. For example, a frame starting with 101 raises DrivesListed with the text parsed as
	/// MappedDrivesArgs, and one starting with 113 raises SignalReceived and ignores any text.
	/// Parse failures and exceptions thrown by subscribers are both caught below, so one bad frame
	/// does not stop the reader.
	/// </summary>
	private static void OnMessageReceived(object sender, RawMessageEventArgs args)
	{
		try
		{
			if (!TryParseMessage(args, out var command, out var data))
			{
				LogError("Invalid message received");
			}
			else if (command == DrivesCode)
			{
				DrivesListed?.Invoke(null, MappedDrivesArgs.FromXml(data));
			}
			else if (command == LicenseCode)
			{
				// LicenseCode, ActivationResultCode, OnlineActivationResultCode and ExpiryCode
				// frames are routed to the File* events, each wrapping the raw text in
				// SourceEventArgs.
				FileOpened?.Invoke(null, new SourceEventArgs(data));
			}
			else if (command == ActivationResultCode)
			{
				FileClosed?.Invoke(null, new SourceEventArgs(data));
			}
			else if (command == OnlineActivationResultCode)
			{
				FileRenamed?.Invoke(null, new SourceEventArgs(data));
			}
			else if (command == ExpiryCode)
			{
				FileDeleted?.Invoke(null, new SourceEventArgs(data));
			}
			else if (command == FileChangedCode)
			{
				FileChanged?.Invoke(null, new SourceEventArgs(data));
			}
			else if (command == SignalCode)
			{
				SignalReceived?.Invoke(null, EventArgs.Empty);
			}
			else if (command == SettingsCode)
			{
				SettingsRead?.Invoke(null, new AppConfigEventArgs(data));
			}
			else if (command == UpdateNoticeCode)
			{
				UpdateNoticeReceived?.Invoke(null, new StatusEventArgs(data));
			}
			else if (command == ProgressCode)
			{
				ProgressReceived?.Invoke(null, new ProgressEventArgs(data));
			}
			else if (command == NotificationCode)
			{
				NotificationReceived?.Invoke(null, new NotificationEventArgs(data));
			}
			else if (command == ErrorCode)
			{
				// Error frames from the other side raise the same ErrorLogged event as local
				// failures.
				ErrorLogged?.Invoke(null, ErrorEventArgs.FromText(data));
			}
			else if (command == RootFoldersCode)
			{
				// Root and folder listings both use ParsedDocument. A payload missing the expected
				// elements throws and lands in the catch below.
				RootFoldersListed?.Invoke(null, new ItemEventArgs
				{
					Item = ParsedDocument.ParseDocument(data)
				});
			}
			else if (command == FoldersCode)
			{
				FoldersListed?.Invoke(null, new ItemEventArgs
				{
					Item = ParsedDocument.ParseDocument(data)
				});
			}
			else if (command == MountResultCode)
			{
				Mounted?.Invoke(null, new RecordEventArgs
				{
					Record = EndpointInfo.FromXml(data)
				});
			}
			else if (command == UnmountResultCode)
			{
				// Unmount results and folder-created results both carry a single SettingsEntry
				// document.
				Unmounted?.Invoke(null, new PageEventArgs
				{
					Page = SettingsEntry.ParseSettings(data)
				});
			}
			else if (command == FolderCreatedCode)
			{
				FolderCreated?.Invoke(null, new PageEventArgs
				{
					Page = SettingsEntry.ParseSettings(data)
				});
			}
			else if (command == TransfersCode)
			{
				TransfersListed?.Invoke(null, ItemGroupEventArgs.FromXml(data));
			}
			else if (command == RulesCode)
			{
				HeaderRulesListed?.Invoke(null, RouteEventArgs.Load(data));
			}
			else if (command == TextHandlerCode)
			{
				// The raw text is passed on unchanged, with no parsing.
				TextHandler?.Invoke(data);
			}
			else if (command == PayloadCode)
			{
				PayloadHandler?.Invoke(null, new PayloadEventArgs(data));
			}
			else if (command == EntriesCode)
			{
				EntriesListed?.Invoke(null, BatchRequest.FromXml(data));
			}
			else
			{
				// The unknown code is logged as its decimal byte value.
				LogError($"Invalid message type received: {args.Data[0]}");
			}
		}
		catch (Exception arg)
		{
			LogError($"Failed to process message from cli: {arg}");
		}
	}

	/// <summary>
	/// Wraps local failure text in an ErrorInfo with CommandResult.Error, so subscribers see it in
	/// the same form as error frames received from the pipe.
	/// </summary>
	private static void LogError(string message)
	{
		ErrorLogged?.Invoke(null, new ErrorEventArgs(new ErrorInfo(CommandResult.Error, message)));
	}

	/// <summary>
	/// Frames the code and text with BuildMessage; null or empty data sends the code byte alone.
	/// TrySend reports write failures by returning false, which is not checked here, so only
	/// exceptions such as a null pipe reach the error event.
	/// </summary>
	private static void Send(byte code, string data = null)
	{
		try
		{
			pipe.TrySend(BuildMessage(code, data));
		}
		catch (Exception arg)
		{
			LogError($"Failed to send: {arg}");
		}
	}

	public static void ListDrives()
	{
		Send(ListDrivesCode, null);
	}

	public static void ShowDefault()
	{
		// DialogService receives a fixed numeric id. ShowMessage passes its text as the single
		// element of the argument array.
		DialogService.Show(2216249u, null, null, null);
	}

	public static void ShowMessage(string message)
	{
		DialogService.Show(2217625u, null, null, new object[1] { message });
	}

	public static void ShowWarning()
	{
		DialogService.Show(2217289u, null, null, null);
	}

	public static void ReadSettings()
	{
		Send(ReadSettingsCode, null);
	}

	public static void WriteSettings(AppConfig config)
	{
		Send(WriteSettingsCode, config.Serialize());
	}

	public static void SendOpenItem(MappedDrive drive)
	{
		// Open and close requests send the same ToReport text for the drive and differ only in the
		// code byte.
		Send(OpenItemCode, drive.ToReport());
	}

	public static void SendCloseItem(MappedDrive drive)
	{
		Send(CloseItemCode, drive.ToReport());
	}

	public static void SendSearch(string text)
	{
		Send(SearchCode, text);
	}

	public static void SendFilter(string text)
	{
		Send(FilterCode, text);
	}

	public static void SendLabel(string text)
	{
		Send(LabelCode, text);
	}

	public static void SendTag(string text)
	{
		Send(TagCode, text);
	}

	public static void ListEntries()
	{
		Send(ListEntriesCode, null);
	}

	public static void WriteEntries(BatchItem[] items)
	{
		// The same BatchRequest type is used to parse incoming EntriesCode frames for
		// EntriesListed.
		Send(WriteEntriesCode, new BatchRequest(items).ToXml());
	}
}

internal sealed class DriveLetterPicker
{
	/// <summary>
	/// Returns the letters A: to Z: that are neither used by a present drive nor listed in
	/// excluded, in alphabetical order; a null excluded counts as empty.
	/// </summary>
	public static string[] GetAvailableDrives(IEnumerable<string> excluded)
	{
		// DriveInfo names look like "C:\", so trimming backslashes gives "C:", matching the
		// candidate form. Contains compares ordinally and case-sensitively, so excluded entries
		// must be an upper-case letter followed by a colon.
		IEnumerable<string> drives = System.IO.DriveInfo.GetDrives().Select((System.IO.DriveInfo drive) => drive.Name.Trim('\\'));
		IEnumerable<string> reserved = excluded ?? new string[0];
		// Example: with drives C:\ and D:\ present and excluded = ["Z:"], the result is A:, B: and
		// E: through Y:, which is 23 letters.
		return (from drive in Enumerable.Range(0, 26).Select((int i) => (char)(65 + i) + ":")
			where !drives.Contains(drive) && !reserved.Contains(drive)
			select drive).ToArray();
	}
}

/// <summary>
/// Holds the pipe path, the one-byte command codes shared by both directions, and the framing
/// helpers. The codes are static readonly fields set in the static constructor rather than
/// constants, so MessageHub compares them with equality instead of switching on them.
/// </summary>
internal class ProtocolBase
{
	/// <summary>
	/// A named pipe path in the \\.\pipe\ form on the local machine, which PipeClient opens as a
	/// file.
	/// </summary>
	protected static readonly string PipePath;

	protected static readonly byte DefaultCode;

	protected static readonly byte LicenseRequestCode;

	protected static readonly byte LicenseCode;

	protected static readonly byte ActivationKeyCode;

	protected static readonly byte ActivationResultCode;

	protected static readonly byte OnlineActivationCode;

	protected static readonly byte OnlineActivationResultCode;

	protected static readonly byte ExpiryRequestCode;

	protected static readonly byte ExpiryCode;

	protected static readonly byte ReservedCodeEleven;

	protected static readonly byte ReservedCodeTwelve;

	protected static readonly byte FileChangedCode;

	protected static readonly byte ListDrivesCode;

	protected static readonly byte DrivesCode;

	protected static readonly byte ReservedCode112;

	protected static readonly byte SignalCode;

	protected static readonly byte ErrorCode;

	protected static readonly byte ReservedCode115;

	protected static readonly byte ReservedCode116;

	protected static readonly byte ReservedCode117;

	protected static readonly byte ProgressCode;

	protected static readonly byte NotificationCode;

	protected static readonly byte UpdateNoticeCode;

	protected static readonly byte ReadSettingsCode;

	protected static readonly byte WriteSettingsCode;

	protected static readonly byte SettingsCode;

	protected static readonly byte TransfersCode;

	protected static readonly byte RootFoldersRequestCode;

	protected static readonly byte RootFoldersCode;

	protected static readonly byte FoldersRequestCode;

	protected static readonly byte FoldersCode;

	protected static readonly byte MountRequestCode;

	protected static readonly byte MountResultCode;

	protected static readonly byte UnmountRequestCode;

	protected static readonly byte UnmountResultCode;

	protected static readonly byte CreateFolderRequestCode;

	protected static readonly byte FolderCreatedCode;

	protected static readonly byte OpenItemCode;

	protected static readonly byte CloseItemCode;

	protected static readonly byte SearchCode;

	protected static readonly byte FilterCode;

	protected static readonly byte LabelCode;

	protected static readonly byte TagCode;

	protected static readonly byte RulesCode;

	protected static readonly byte RulesRequestCode;

	protected static readonly byte WriteRulesCode;

	protected static readonly byte UpdateNoticeRequestCode;

	protected static readonly byte ReservedCode147;

	protected static readonly byte ReservedCode148;

	protected static readonly byte TextHandlerCode;

	protected static readonly byte ErrorReportCode;

	protected static readonly byte PayloadCode;

	protected static readonly byte ListEntriesCode;

	protected static readonly byte WriteEntriesCode;

	protected static readonly byte EntriesCode;

	protected static readonly byte ReservedCode255;

	/// <summary>
	/// Builds the payload without the length prefix, which TrySend adds. Example: code 139 with
	/// "ab" gives [139, 0x61, 0x62]; null or "" gives just [139], which the receiver parses as
	/// empty text.
	/// </summary>
	protected static byte[] BuildMessage(byte code, string data)
	{
		if (string.IsNullOrEmpty(data))
		{
			return new byte[1] { code };
		}
		byte[] textBytes = new UTF8Encoding().GetBytes(data);
		byte[] frame = new byte[textBytes.Length + 1];
		frame[0] = code;
		Array.Copy(textBytes, 0, frame, 1, textBytes.Length);
		return frame;
	}

	/// <summary>
	/// Reverses BuildMessage: the first byte becomes the code and the rest is decoded as UTF-8, so
	/// [101, 0x3C, 0x61, 0x2F, 0x3E] yields 101 and "&lt;a/&gt;". A null or empty array returns
	/// false with DefaultCode and empty text. Invalid UTF-8 becomes replacement characters instead
	/// of throwing, because this UTF8Encoding is created without error checking.
	/// </summary>
	protected static bool TryParseMessage(RawMessageEventArgs message, out byte code, out string data)
	{
		code = DefaultCode;
		data = string.Empty;
		if (message.Data == null || message.Data.Length < 1)
		{
			return false;
		}
		code = message.Data[0];
		data = new UTF8Encoding().GetString(message.Data.Skip(1).ToArray());
		return true;
	}

	/// <summary>
	/// Every value set here is distinct, so each incoming code matches at most one branch in
	/// MessageHub.
	/// </summary>
	static ProtocolBase()
	{
		PipePath = @"\\.\pipe\38904DA3-232E-47F0-B0C3-E8710F9C8FC4";
		DefaultCode = 0;
		LicenseRequestCode = 1;
		LicenseCode = 2;
		ActivationKeyCode = 5;
		ActivationResultCode = 6;
		OnlineActivationCode = 7;
		OnlineActivationResultCode = 8;
		ExpiryRequestCode = 9;
		ExpiryCode = 10;
		ReservedCodeEleven = 11;
		ReservedCodeTwelve = 12;
		FileChangedCode = 13;
		ListDrivesCode = 100;
		DrivesCode = 101;
		ReservedCode112 = 112;
		SignalCode = 113;
		ErrorCode = 114;
		ReservedCode115 = 115;
		ReservedCode116 = 116;
		ReservedCode117 = 117;
		ProgressCode = 118;
		NotificationCode = 119;
		UpdateNoticeCode = 120;
		ReadSettingsCode = 121;
		WriteSettingsCode = 122;
		SettingsCode = 123;
		TransfersCode = 124;
		RootFoldersRequestCode = 127;
		RootFoldersCode = 128;
		FoldersRequestCode = 129;
		FoldersCode = 130;
		MountRequestCode = 131;
		MountResultCode = 132;
		UnmountRequestCode = 133;
		UnmountResultCode = 134;
		CreateFolderRequestCode = 135;
		FolderCreatedCode = 136;
		OpenItemCode = 137;
		CloseItemCode = 138;
		SearchCode = 139;
		FilterCode = 140;
		LabelCode = 141;
		TagCode = 142;
		RulesCode = 143;
		RulesRequestCode = 144;
		WriteRulesCode = 145;
		UpdateNoticeRequestCode = 146;
		ReservedCode147 = 147;
		ReservedCode148 = 148;
		TextHandlerCode = 151;
		ErrorReportCode = 152;
		PayloadCode = 153;
		ListEntriesCode = 154;
		WriteEntriesCode = 155;
		EntriesCode = 156;
		ReservedCode255 = byte.MaxValue;
	}
}

/// <summary>
/// Data starts as an empty array, but the constructor overwrites it with whatever is passed,
/// including null, which TryParseMessage treats as invalid.
/// </summary>
internal sealed class RawMessageEventArgs : EventArgs
{
	public byte[] Data = new byte[0];

	public RawMessageEventArgs(byte[] data)
	{
		Data = data;
	}
}

/// <summary>
/// Holds one connection at a time. Open starts a reader thread, and Close, which runs when that
/// thread ends, resets the state so Open can be called again on the same object.
/// </summary>
internal sealed class PipeClient : IDisposable
{
	private EventHandler disconnected;

	private FileStream stream;

	private SafeFileHandle handle;

	private Thread readerThread;

	/// <summary>
	/// Set only after a valid handle is obtained and cleared by Close. MessageHub polls it to
	/// decide when to reopen.
	/// </summary>
	public bool IsOpen;

	public string pipePath;

	public event EventHandler<RawMessageEventArgs> MessageReceived;

	public void Open(string path)
	{
		if (IsOpen)
		{
			return;
		}
		pipePath = path;
		// The access mask is the Win32 generic read plus generic write pair, and the attribute
		// value is the overlapped flag, matching the FileStream below created with isAsync: true.
		// The pipe is opened with no sharing.
		handle = FileHandleFactory.CreateFileW(pipePath, 3221225472u, FileShare.None, IntPtr.Zero, FileMode.Open, (FileAttributes)1073741824, IntPtr.Zero);
		// A failed open shows up as an invalid handle rather than an exception. The method then
		// returns with IsOpen still false, and the poller tries again later.
		if (handle.IsInvalid)
		{
			return;
		}
		IsOpen = true;
		stream = new FileStream(handle, FileAccess.ReadWrite, 4096, isAsync: true);
		readerThread = new Thread(ReadLoop)
		{
			IsBackground = true
		};
		readerThread.Start();
	}

	/// <summary>
	/// Reads frames until the pipe ends or a read fails: first a 4-byte length, then exactly that
	/// many bytes in chunks of at most 4096, collected in a MemoryStream. Each frame is handed to
	/// MessageReceived synchronously, so a slow subscriber delays reading the next frame.
	/// </summary>
	private void ReadLoop()
	{
		byte[] buffer = new byte[4096];
		while (true)
		{
			int received = 0;
			using (MemoryStream message = new MemoryStream())
			{
				try
				{
					int length = stream.Read(buffer, 0, 4);
					// Zero bytes on the length read means the other end has closed the pipe.
					if (length == 0)
					{
						break;
					}
					// The prefix is read in the machine's byte order, the same order BitConverter
					// uses in TrySend; bytes 05 00 00 00 on a little-endian machine announce a
					// 5-byte payload.
					length = BitConverter.ToInt32(buffer, 0);
					do
					{
						// Requesting no more than the remaining count keeps a read from running
						// into the next frame; for a 5000-byte frame, the reads ask for 4096 and
						// then 904.
						int count = stream.Read(buffer, 0, Math.Min(length - received, 4096));
						// The pipe closed before the announced bytes arrived.
						if (count == 0)
						{
							throw new EndOfStreamException();
						}
						message.Write(buffer, 0, count);
						received += count;
					}
					while (received < length);
				}
				catch
				{
					// Any read error, including the EndOfStreamException above, ends the loop
					// instead of crashing the thread.
					break;
				}
				if (received == 0)
				{
					break;
				}
				MessageReceived?.Invoke(this, new RawMessageEventArgs(message.ToArray()));
			}
		}
		// Close clears IsOpen, which lets MessageHub's polling thread notice the loss and reopen
		// the pipe.
		if (IsOpen)
		{
			Close();
			disconnected?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Writes the length, then the payload, then flushes, matching what ReadLoop expects. Any
	/// exception, including a null stream after Close, is swallowed and reported as false.
	/// </summary>
	public bool TrySend(byte[] data)
	{
		try
		{
			stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
			stream.Write(data, 0, data.Length);
			stream.Flush();
			return true;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Each resource is set to null after closing, so a second call finds nothing left to close.
	/// </summary>
	private void Close()
	{
		IsOpen = false;
		pipePath = null;
		if (stream != null)
		{
			stream.Close();
			stream = null;
		}
		if (handle != null)
		{
			handle.Close();
			handle = null;
		}
	}

	protected void Dispose(bool disposing)
	{
		if (disposing)
		{
			// Once the stream is closed, the reader thread's next read throws, so it leaves its
			// loop, finds IsOpen false, and skips a second Close.
			Close();
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}

/// <summary>
/// Four values parsed from one XML element whose children have fixed names. The defaults (false, -1
/// and empty strings) apply only to instances built without ParseSettings.
/// </summary>
internal sealed class SettingsEntry
{
	public bool IsEnabled;

	public int RetryCount = -1;

	public string Name = string.Empty;

	public string Value = string.Empty;

	/// <summary>
	/// The name of the element that wraps a SettingsEntry inside a larger document; ParsedDocument
	/// looks it up by this name.
	/// </summary>
	public static string RootElementName => "00688EC3-4DCF-4642-99E9-9BC0A4FD04DB";

	/// <summary>
	/// Looks up each field by child element name under the root. A missing child makes the indexer
	/// return null and causes a NullReferenceException. bool.Parse accepts "true" or "false" in any
	/// case, and int.Parse throws FormatException on other text; MessageHub turns these exceptions
	/// into error events.
	/// </summary>
	public static SettingsEntry ParseSettings(string xml)
	{
		XmlElement documentElement = LoadXmlElement(xml);
		return new SettingsEntry
		{
			IsEnabled = bool.Parse(documentElement["44710B45-410D-412A-99A2-BA883041FE8D"].InnerText),
			RetryCount = int.Parse(documentElement["BA07C19E-C29F-400B-BF87-29AEE9F9B2F3"].InnerText),
			Name = documentElement["42ED3252-B89B-44BE-BC90-DA79D142A584"].InnerText,
			Value = documentElement["2628E421-9EBE-4D6A-B6C1-9EAE0B826C5F"].InnerText
		};
	}

	/// <summary>
	/// Sets XmlResolver to null so no external resources are fetched during loading. Malformed text
	/// throws XmlException.
	/// </summary>
	internal static XmlElement LoadXmlElement(string xml)
	{
		XmlDocument xmlDocument = new XmlDocument();
		xmlDocument.XmlResolver = null;
		xmlDocument.LoadXml(xml);
		return xmlDocument.DocumentElement;
	}
}

internal sealed class ParsedDocument
{
	public SettingsEntry Settings = new SettingsEntry();

	public string[] Items = new string[0];

	/// <summary>
	/// The OuterXml of the settings element is parsed again by ParseSettings as a standalone
	/// document. Items keeps only the list's children with the fixed item name, in document order,
	/// taking each one's InnerText; other nodes such as whitespace or comments are skipped.
	/// </summary>
	public static ParsedDocument ParseDocument(string xml)
	{
		XmlElement documentElement = SettingsEntry.LoadXmlElement(xml);
		return new ParsedDocument
		{
			Settings = SettingsEntry.ParseSettings(documentElement[SettingsEntry.RootElementName].OuterXml),
			Items = (from XmlNode node in documentElement["52DF0017-9815-436F-894E-E0AB593ABE86"].ChildNodes.Cast<XmlNode>()
				where "AD5FF411-023E-4589-8C4A-2B6991575356" == node.Name
				select node.InnerText).ToArray()
		};
	}
}
