/*
 * Opens the given pipe path for reading and writing, then runs a background thread that reads
 * length-prefixed messages and raises DataReceived with each one. Send writes the same framing: a
 * 4-byte length in BitConverter's byte order, then the body. Connect must succeed before Send can
 * work; until then Send returns false. CloseHandles, reached from Dispose or when the read loop
 * ends on its own, clears IsConnected and releases the stream and handle, and the flag tells the
 * reader whether cleanup is still its job.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace App
{
    internal sealed class PipeClient : IDisposable
    {
         /// <summary>
         /// Raised on the reader thread; the next message is not read until every handler returns.
         /// </summary>
         public event EventHandler<DataReceivedEventArgs>     DataReceived;

         private EventHandler        disconnectedHandler;

         private FileStream          pipeStream;

        private SafeFileHandle      pipeHandle;

         private Thread              readerThread;

         /// <summary>
         /// Set only after a valid handle is obtained and cleared first thing in CloseHandles.
         /// </summary>
         public bool                 IsConnected;

         public string               PipeName;

         public void Connect(string pipeName)
        {
            // A second Connect while connected is a no-op, even with a different name.
            if (IsConnected)
            {
                return;
            }
            PipeName = pipeName;
            pipeHandle = FileHandleFactory.CreateFileW(
                PipeName,
                FileHandleFactory.FileAccess.GenericRead | FileHandleFactory.FileAccess.GenericWrite,
                FileShare.None,
                IntPtr.Zero,
                FileMode.Open,
                (FileAttributes)0x40000000, IntPtr.Zero);
            // A failed open returns without throwing and leaves IsConnected false, so callers must
            // check it.
            if (pipeHandle.IsInvalid)
            {
                return;
            }
            IsConnected = true;
            pipeStream = new FileStream(pipeHandle, FileAccess.ReadWrite, 4096, true);
            // Background thread, so a blocked read does not keep the process alive.
            readerThread = new Thread(ReadLoop)
            {
                IsBackground = true
            };
            readerThread.Start();
        }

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
                        int length = pipeStream.Read(buffer, 0, 4);
                        // A read of zero bytes means the other end closed the pipe.
                        if (0 == length)
                        {
                            break;
                        }
                        // The first four bytes give the body length, e.g. 10000 is read as chunks
                        // of 4096, 4096 and 1808.
                        length = BitConverter.ToInt32(buffer, 0);
                        while (received < length)
                        {
                            int count = pipeStream.Read(buffer, 0, Math.Min(length - received, 4096));
                            if (0 == count)
                            {
                                // A pipe ending mid-body lands in the catch below, so the partial
                                // message is dropped and the loop ends.
                                throw new EndOfStreamException();
                            }
                            message.Write(buffer, 0, count);
                            received += count;
                        }
                    }
                    catch { break; }
                    // A length prefix of 0 leaves received at 0, so an empty message also ends the
                    // loop instead of raising an event.
                    if (0 == received)
                    {
                        break;
                    }
                    // Copied to a local so a handler removed after the null check cannot turn the
                    // call into a null dereference.
                    EventHandler<DataReceivedEventArgs> handler = DataReceived;
                    if (null == handler)
                    {
                        continue;
                    }
                    handler(this, new DataReceivedEventArgs(message.ToArray()));
                }
            }
            // Still true only when the loop ended by itself; after CloseHandles from Dispose it is
            // false, so cleanup and the disconnect notice are skipped.
            if (IsConnected)
            {
                CloseHandles();
                EventHandler disconnected = disconnectedHandler;
                if (null == disconnected)
                {
                    return;
                }
                disconnected(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns false instead of throwing on any failure, including a call before Connect
        /// (pipeStream is null) or a null array.
        /// </summary>
        public bool Send(byte[] data)
        {
            try
            {
                pipeStream.Write(BitConverter.GetBytes(data.Length), 0, 4);
                // A zero-length message is just the 4-byte prefix, and no Flush is issued for it.
                if (0 != data.Length)
                {
                    pipeStream.Write(data, 0, data.Length);
                    pipeStream.Flush();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void CloseHandles()
        {
            // Cleared before closing so the reader thread, if it exits afterwards, skips its own
            // cleanup.
            IsConnected = false;
            PipeName = null;
            if (null != pipeStream)
            {
                pipeStream.Close();
                pipeStream = null;
            }
            if (null != pipeHandle)
            {
                pipeHandle.Close();
                pipeHandle = null;
            }
        }

         private void Dispose(bool disposing)
        {
            if (disposing)
            {
                CloseHandles();
            }
        }

         public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
