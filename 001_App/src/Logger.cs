using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace App
{
	/// <summary>
	/// Buffers entries in memory. A background thread flushes them about once a second to a per-day
	/// file.
	/// </summary>
	internal static class Logger
	{
		private static EventHandler<EntriesEventArgs> entriesFlushed;

		/// <summary>
		/// Raised on the flush thread with each batch of entries, before they are written.
		/// </summary>
		public static event EventHandler<EntriesEventArgs> EntriesFlushed
		{
			add { entriesFlushed += value; }
			remove { entriesFlushed -= value; }
		}

		private static readonly object writeLock;

		private static readonly List<PageEntry> pending;

		public static DirectoryInfo LogDirectory
		{
			get
			{
				return Directory.CreateDirectory(Path.Combine(AppSettings.Instance.StorageDirectory, "Logs"));
			}
		}

		private static string ProcessName
		{
			get
			{
				return Path.GetFileName(Process.GetCurrentProcess().ProcessName);
			}
		}

		private static string GetLogFilePath(DateTime date)
		{
			// Month and day are not zero-padded, for example app-2024_3_7.txt.
			return Path.Combine(LogDirectory.FullName, $"{ProcessName}-{date.Year}_{date.Month}_{date.Day}.txt");
		}

		/// <summary>
		/// Order matters: the lists exist before cleanup, and the flush thread runs before the
		/// version entry is queued.
		/// </summary>
		static Logger()
		{
			entriesFlushed = null;
			writeLock = new object();
			pending = new List<PageEntry>();
			DeleteOldLogs();
			StartFlushThread();
			LogVersion();
		}

		private static void DeleteOldLogs()
		{
			if (!AppSettings.Instance.ProxyHost.BoolValue)
			{
				return;
			}
			try
			{
				// At least 1 day, so a zero or negative setting cannot delete today's files.
				int maxAgeDays = Math.Max(1, AppSettings.Instance.ProxyPort.IntValue);
				// Duration makes the age absolute, so files with a future timestamp are also
				// deleted once old enough.
				Enumerable.Where(LogDirectory.GetFiles(), (FileInfo f) => (DateTime.Now - f.LastWriteTime).Duration().TotalDays > maxAgeDays).ForEach(delegate(FileInfo f)
				{
					f.Delete();
				});
			}
			catch (Exception ex)
			{
				EventLogger.LogException(ex);
			}
		}

		private static void StartFlushThread()
		{
			try
			{
				new Thread(FlushLoop)
				{
					IsBackground = true
				}.Start();
			}
			catch (Exception ex)
			{
				EventLogger.LogException(ex);
			}
		}

		private static void LogVersion()
		{
			try
			{
				LogInfo("Version: " + AppInfo.ProductId);
			}
			catch (Exception ex)
			{
				EventLogger.LogException(ex);
			}
		}

		private static void FlushLoop()
		{
			while (true)
			{
				Thread.Sleep(1000);
				try
				{
					lock (pending)
					{
						// continue still releases the lock, because it leaves the lock block.
						if (pending.Count <= 0)
						{
							continue;
						}
						EventHandler<EntriesEventArgs> handler = entriesFlushed;
						if (handler != null)
						{
							// Subscribers see entries even when file writing is disabled.
							handler(null, new EntriesEventArgs(pending.ToArray()));
						}
						WriteEntries();
						// Cleared even if the write failed, so failed entries are dropped rather
						// than retried.
						pending.Clear();
					}
				}
				catch (Exception ex)
				{
					FileCrashReporter.Instance.Report(ex);
				}
			}
		}

		private static void WriteEntries()
		{
			try
			{
				if (!AppSettings.Instance.IdleTimeout.BoolValue)
				{
					return;
				}
				lock (writeLock)
				{
					string file = GetLogFilePath(DateTime.Now);
					File.AppendAllText(file, string.Join(null, Enumerable.Select(pending, (PageEntry e) => string.Format(StringTable.cak(26117), e))));
				}
			}
			catch
			{
			}
		}

		private static void Enqueue(PageEntry entry)
		{
			EnqueueAll(new PageEntry[1] { entry });
		}

		public static void EnqueueAll(PageEntry[] entries)
		{
			lock (pending)
			{
				// Pool 1 drops Id 1 entries. Pool 2 keeps only Id 2 and 3 (warnings and errors).
				// Any other value keeps everything.
				if (1 == AppSettings.Instance.Pool)
				{
					pending.AddRange(Enumerable.Where(entries, (PageEntry j) => !(1 == j.Id)));
				}
				else if (2 == AppSettings.Instance.Pool)
				{
					pending.AddRange(Enumerable.Where(entries, (PageEntry j) => 2 == j.Id || 3 == j.Id));
				}
				else
				{
					pending.AddRange(entries);
				}
			}
		}

		public static void LogInfo(string message)
		{
			Enqueue(new PageEntry(0, message));
		}

		public static void LogWarning(string message)
		{
			Enqueue(new PageEntry(2, message));
		}

		/// <summary>
		/// Also goes to the event log. A failure there does not stop the entry from being queued.
		/// </summary>
		public static void LogError(string message)
		{
			try
			{
				EventLogger.WriteEventLog(message);
			}
			catch
			{
			}
			Enqueue(new PageEntry(3, message));
		}
	}
}
