/*
 * Builds a request that carries a device-settings block after a 12-byte header, and checks whether
 * a reply confirms it. Either a C7083 or a C7507 settings object is passed in; GetBytes serialises
 * it, sets the header length and appends the bytes after the header. ValidateResponse then needs a
 * reply at least that long that starts with ICMD and matches the command in its low 12 bits. The
 * reply must also carry frame 1 of 1.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public class CMD_C7083_SetDeviceSettings : STM32_Command_Base
    {
        STM32CommandHeader _header; //command header

        /// <summary>
        /// Each constructor sets just one of these two fields. GetBytes prefers _settings_C7083 if
        /// both are non-null.
        /// </summary>
        C7083_DeviceSettings _settings_C7083;
        C7507_DeviceSettings _settings_C7507;

        private const int _defaultTimeout_ms = 200; // determines default timeout while sending command

        /// <summary>
        /// Stays 0, so the request is frame 0 of 1, while the accepted reply must carry frame 1 of
        /// 1.
        /// </summary>
        ushort _frameNr; //used to send commands in sequence
        ushort _frameCount = 1; //total number of sequences

        public CMD_C7083_SetDeviceSettings(C7083_DeviceSettings Settings)
            : base()
        {
            // GetBytes writes this low byte first, so on a little-endian host the bytes follow the
            // text's order.
            _header.Header = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("ICMD"), 0);
            _header.Command = (ushort)eSTM32Commands.ICMD_SetDeviceSettings;
            // Only a starting value. Until GetBytes runs, ValidateResponse checks against 12.
            _header.Length = 12;
            _settings_C7083 = Settings;
        }

        public CMD_C7083_SetDeviceSettings(C7507_DeviceSettings Settings)
            : base()
        {
            _header.Header = BitConverter.ToUInt32(Encoding.ASCII.GetBytes("ICMD"), 0);
            _header.Command = (ushort)eSTM32Commands.ICMD_SetDeviceSettings;
            _header.Length = 12;
            _settings_C7507 = Settings;
        }

        public override STM32CommandHeader Header
        {
            get { return _header; }
        }

        public ushort FrameNr
        {
            get { return _frameNr; }
        }

        public ushort FrameCount
        {
            get { return _frameCount; }
        }

        public override bool ResponseExpected
        {
            get { return true; }
        }

        public override int ResponseTimeout_ms
        {
            get { return _defaultTimeout_ms; }
        }

        public override byte[] GetBytes()
        {
            List<byte> ret = new List<byte>(64);
            byte[] settingsBytes;

            // The settings are serialised on each call, so edits made to the object after
            // construction are sent. A null argument in the constructor makes this throw.
            if (_settings_C7083 != null) settingsBytes = _settings_C7083.GetBytes();
            else if (_settings_C7507 != null) settingsBytes = _settings_C7507.GetBytes();
            else throw new Exception("Unknown Settings!");

            // Set anew on every call, so a resend keeps the length. For example, with 40 settings
            // bytes it is 12+44=56. Validation of the response also uses this length.
            _header.Length = (ushort)(12 + settingsBytes.Length + 4);

            // Header fields go out low byte first: 4 identifier bytes, then command, length, frame
            // number and frame count, 2 bytes each. The settings bytes follow.
            ret.Add((byte)((_header.Header >> 0) & 255));
            ret.Add((byte)((_header.Header >> 8) & 255));
            ret.Add((byte)((_header.Header >> 16) & 255));
            ret.Add((byte)((_header.Header >> 24) & 255));

            ret.Add((byte)((_header.Command >> 0) & 255));
            ret.Add((byte)((_header.Command >> 8) & 255));

            ret.Add((byte)((_header.Length >> 0) & 255));
            ret.Add((byte)((_header.Length >> 8) & 255));

            ret.Add((byte)((_frameNr >> 0) & 255));
            ret.Add((byte)((_frameNr >> 8) & 255));

            ret.Add((byte)((_frameCount >> 0) & 255));
            ret.Add((byte)((_frameCount >> 8) & 255));

            ret.AddRange(settingsBytes);

            return ret.ToArray();
        }

        public override bool ValidateResponse(byte[] Data)
        {
            try
            {
                // Null data throws inside the try and returns false.
                if (Data.Length < _header.Length) return false;

                int c = 0;

                string HeaderId = Encoding.ASCII.GetString(Data, c, 4); c += 4;
                // Little-endian: the bytes 05 10 give 0x1005.
                ushort command = (ushort)(Data[c] | (Data[c + 1] << 8)); c += 2;
                ushort length = (ushort)(Data[c] | (Data[c + 1] << 8)); c += 2; //always zero in response
                ushort frameNr = (ushort)(Data[c] | (Data[c + 1] << 8)); c += 2;
                ushort frameCount = (ushort)(Data[c] | (Data[c + 1] << 8)); c += 2;

                // A four-character string contains ICMD only when it equals it.
                if (!HeaderId.Contains("ICMD")) return false;
                // Low 12 bits of the command must match, and the reply must read exactly frame 1
                // of 1. Replies with 0 of 1 or 2 of 2 are rejected.
                if (((command & 0xFFF) == _header.Command) && (frameCount == frameNr) && (frameNr == 1)) return true;

            }
            catch (Exception ) { }
            return false;
        }
    }
}
