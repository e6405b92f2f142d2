using System;
using System.IO.Pipes;
using System.Linq;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace App
{
    internal class PipeProtocolBase
    {
        protected static readonly string TextPrefix = "9.13.50.110";

        protected static readonly byte FrameByte00 = 0;
        protected static readonly byte FrameByte01 = 1;
        protected static readonly byte FrameByte02 = 2;
        protected static readonly byte FrameByte03 = 5;
        protected static readonly byte FrameByte04 = 6;
        protected static readonly byte FrameByte05 = 7;
        protected static readonly byte FrameByte06 = 8;
        protected static readonly byte FrameByte07 = 9;
        protected static readonly byte FrameByte08 = 10;
        protected static readonly byte FrameByte09 = 11;
        protected static readonly byte FrameByte10 = 12;
        protected static readonly byte FrameByte11 = 13;
        protected static readonly byte FrameByte12 = 100;
        protected static readonly byte FrameByte13 = 101;
        protected static readonly byte FrameByte14 = 112;
        protected static readonly byte FrameByte15 = 113;
        protected static readonly byte FrameByte16 = 114;
        protected static readonly byte FrameByte17 = 115;
        protected static readonly byte FrameByte18 = 116;
        protected static readonly byte FrameByte19 = 117;
        protected static readonly byte FrameByte20 = 118;
        protected static readonly byte FrameByte21 = 119;
        protected static readonly byte FrameByte22 = 120;
        protected static readonly byte FrameByte23 = 121;
        protected static readonly byte FrameByte24 = 122;
        protected static readonly byte FrameByte25 = 123;
        protected static readonly byte FrameByte26 = 124;
        protected static readonly byte FrameByte27 = 127;
        protected static readonly byte FrameByte28 = 128;
        protected static readonly byte FrameByte29 = 129;
        protected static readonly byte FrameByte30 = 130;
        protected static readonly byte FrameByte31 = 131;
        protected static readonly byte FrameByte32 = 132;
        protected static readonly byte FrameByte33 = 133;
        protected static readonly byte FrameByte34 = 134;
        protected static readonly byte FrameByte35 = 135;
        protected static readonly byte FrameByte36 = 136;
        protected static readonly byte FrameByte37 = 137;
        protected static readonly byte FrameByte38 = 138;
        protected static readonly byte FrameByte39 = 139;
        protected static readonly byte FrameByte40 = 140;
        protected static readonly byte FrameByte41 = 141;
        protected static readonly byte FrameByte42 = 142;
        protected static readonly byte FrameByte43 = 143;
        protected static readonly byte FrameByte44 = 144;
        protected static readonly byte FrameByte45 = 145;
        protected static readonly byte FrameByte46 = 146;
        protected static readonly byte FrameByte47 = 147;
        protected static readonly byte FrameByte48 = 148;
        protected static readonly byte FrameByte49 = 151;
        protected static readonly byte FrameByte50 = 152;
        protected static readonly byte FrameByte51 = 153;
        protected static readonly byte FrameByte52 = 154;
        protected static readonly byte FrameByte53 = 155;
        protected static readonly byte FrameByte54 = 156;
        protected static readonly byte FrameByte55 = 255;

        protected static byte[] Frame(byte code, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new byte[] { code };
            }
            byte[] textBytes = new UTF8Encoding().GetBytes(text);
            byte[] frame = new byte[textBytes.Length + 1];
            frame[0] = code;
            Array.Copy(textBytes, 0, frame, 1, textBytes.Length);
            return frame;
        }

        protected static bool TryDecodeFrame(DataReceivedEventArgs args, out byte code, out string text)
        {
            code = FrameByte00;
            text = string.Empty;
            if (args.Payload == null || args.Payload.Length < 1)
            {
                return false;
            }
            code = args.Payload[0];
            text = new UTF8Encoding().GetString(args.Payload.Skip(1).ToArray());
            return true;
        }
    }
}
