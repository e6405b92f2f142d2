/*
 * Defines the one-byte message codes and converts between a code plus UTF-8 text and the byte
 * array that PipeClient sends as one message. A frame is the code byte followed by the text's
 * UTF-8 bytes, with no length or terminator of its own, since PipeClient's length prefix already
 * bounds it. Derived classes build frames with Frame and take apart a received
 * DataReceivedEventArgs with TryDecodeFrame.
 */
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

        /// <summary>
        /// Code reported by TryDecodeFrame when the payload is null or empty, the same value as any
        /// frame that truly starts with 0.
        /// </summary>
        protected static readonly byte DefaultCode = 0;
        protected static readonly byte LicenseRequestCode = 1;
        protected static readonly byte LicenseCode = 2;
        protected static readonly byte ActivationKeyCode = 5;
        protected static readonly byte ActivationResultCode = 6;
        protected static readonly byte OnlineActivationCode = 7;
        protected static readonly byte OnlineActivationResultCode = 8;
        protected static readonly byte ExpiryRequestCode = 9;
        protected static readonly byte ExpiryCode = 10;
        protected static readonly byte ReservedCodeEleven = 11;
        protected static readonly byte ReservedCodeTwelve = 12;
        protected static readonly byte FileChangedCode = 13;
        /// <summary>
        /// Codes run 0 to 255 with gaps (3-4, 14-99, 102-111, 125-126, 149-150, 157-254) that have
        /// no constant here.
        /// </summary>
        protected static readonly byte ListDrivesCode = 100;
        protected static readonly byte DrivesCode = 101;
        protected static readonly byte ReservedCode112 = 112;
        protected static readonly byte SignalCode = 113;
        protected static readonly byte ErrorCode = 114;
        protected static readonly byte ReservedCode115 = 115;
        protected static readonly byte ReservedCode116 = 116;
        protected static readonly byte ReservedCode117 = 117;
        protected static readonly byte ProgressCode = 118;
        protected static readonly byte NotificationCode = 119;
        protected static readonly byte UpdateNoticeCode = 120;
        protected static readonly byte ReadSettingsCode = 121;
        protected static readonly byte WriteSettingsCode = 122;
        protected static readonly byte SettingsCode = 123;
        protected static readonly byte TransfersCode = 124;
        protected static readonly byte RootFoldersRequestCode = 127;
        protected static readonly byte RootFoldersCode = 128;
        protected static readonly byte FoldersRequestCode = 129;
        protected static readonly byte FoldersCode = 130;
        protected static readonly byte MountRequestCode = 131;
        protected static readonly byte MountResultCode = 132;
        protected static readonly byte UnmountRequestCode = 133;
        protected static readonly byte UnmountResultCode = 134;
        protected static readonly byte CreateFolderRequestCode = 135;
        protected static readonly byte FolderCreatedCode = 136;
        protected static readonly byte OpenItemCode = 137;
        protected static readonly byte CloseItemCode = 138;
        protected static readonly byte SearchCode = 139;
        protected static readonly byte FilterCode = 140;
        protected static readonly byte LabelCode = 141;
        protected static readonly byte TagCode = 142;
        protected static readonly byte RulesCode = 143;
        protected static readonly byte RulesRequestCode = 144;
        protected static readonly byte WriteRulesCode = 145;
        protected static readonly byte UpdateNoticeRequestCode = 146;
        protected static readonly byte ReservedCode147 = 147;
        protected static readonly byte ReservedCode148 = 148;
        protected static readonly byte TextHandlerCode = 151;
        protected static readonly byte ErrorReportCode = 152;
        protected static readonly byte PayloadCode = 153;
        protected static readonly byte ListEntriesCode = 154;
        protected static readonly byte WriteEntriesCode = 155;
        protected static readonly byte EntriesCode = 156;
        protected static readonly byte ReservedCode255 = 255;

        /// <summary>
        /// For example code 2 with "ab" gives {2, 0x61, 0x62}; a null or empty text gives just
        /// {code}, which decodes back to an empty string.
        /// </summary>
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
            code = DefaultCode;
            text = string.Empty;
            // Only a missing or empty payload fails; any non-empty payload decodes, whatever its
            // first byte.
            if (args.Payload == null || args.Payload.Length < 1)
            {
                return false;
            }
            code = args.Payload[0];
            // Everything after the code byte is text; invalid UTF-8 sequences are replaced rather
            // than rejected by this UTF8Encoding.
            text = new UTF8Encoding().GetString(args.Payload.Skip(1).ToArray());
            return true;
        }
    }
}
