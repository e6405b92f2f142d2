/*
 * Carries the bytes of one received pipe message to DataReceived subscribers; Payload starts as an
 * empty array.
 */
using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace App
{
    internal sealed class DataReceivedEventArgs : EventArgs
    {
         public byte[] Payload = new byte[0];

         public DataReceivedEventArgs(byte[] payload)
        {
            Payload = payload;
        }
    }
}
