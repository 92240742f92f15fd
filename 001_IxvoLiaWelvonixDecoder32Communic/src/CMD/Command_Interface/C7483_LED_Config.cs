/*
 * Holds one colour as a three-byte array, exposed as R, G and B, and exchanges exactly those three
 * bytes.
 */
using System;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public class C7483_LED_Config : STM32_Parameter_Base
    {
        private byte[] RawData;
        public C7483_LED_Config()
        {
            RawData = new byte[3] { 0, 0, 0 }; 
        }

        public C7483_LED_Config(byte[] RGBSettings)
        {
            // Bytes after the third are ignored.
            if (RGBSettings.Length < 3) throw new Exception("Invalid Parameter!"); 
            RawData = new byte[3] { RGBSettings[0], RGBSettings[1], RGBSettings[2] }; 
        }

        public byte R
        {
            get { return RawData[0]; }
            set { RawData[0] = value; }
        }

        public byte G
        {
            get { return RawData[1]; }
            set { RawData[1] = value; }
        }

        public byte B
        {
            get { return RawData[2]; }
            set { RawData[2] = value; }
        }

        public override byte[] GetBytes()
        {
            // Returns the internal array itself, so changing its bytes changes R, G and B.
            return RawData;
        }

        public override void Parse(byte[] Data)
        {
            if (Data == null) return;
            try
            {
               // Fewer than three bytes leave the colour unchanged, with no error.
               if (Data.Length > 2)
               {
                   RawData[0] = Data[0];
                   RawData[1] = Data[1];
                   RawData[2] = Data[2];
               }

            }
            catch (Exception ) { }
        }
    }
}
