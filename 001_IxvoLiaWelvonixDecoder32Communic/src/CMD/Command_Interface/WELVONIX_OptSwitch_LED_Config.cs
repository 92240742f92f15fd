/*
 * Stores five RGB colors as 15 raw bytes, three consecutive bytes per color, and returns them one
 * at a time or all together. The bytes come from the default constructor (all zero), a cloned
 * caller array, or Parse. GetBytes hands back the stored array itself.
 */
using System;
using System.Linq;
using RenbeRen;


namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public class WELVONIX_OptSwitch_LED_Config : STM32_Parameter_Base
    {
        public const int WELVONIX_OptSwitch_RGB_ByteCount = 15;
        public const int ColorCount = 5;


        private byte[] RawData;


        public WELVONIX_OptSwitch_LED_Config()
        {

            RawData = new byte[WELVONIX_OptSwitch_RGB_ByteCount];

            
            for (int i = 0; i < WELVONIX_OptSwitch_RGB_ByteCount; i++)
            {
                RawData[i] = 0;
            }
        }

        public WELVONIX_OptSwitch_LED_Config(byte[] RGBSettings)
        {
            if (RGBSettings.Length < WELVONIX_OptSwitch_RGB_ByteCount)
            {
                throw new Exception("Invalid Parameter!");
            }

            // Clone keeps every byte, so an array longer than 15 stays longer. A null array throws
            // at the length check above.
            RawData = (byte[])RGBSettings.Clone();
        }

        public RGBColor[] GetColor()
        {
            RGBColor[] Values = new RGBColor[ColorCount];

            for (int i = 0; i < ColorCount; i++)
            {
                // Color i uses bytes 3i to 3i+2, so color 2 reads bytes 6, 7 and 8.
                Values[i] = new RGBColor(RawData[i * 3], RawData[i * 3 + 1], RawData[i * 3 + 2]);
            }
            return Values;
        }


        public RGBColor GetColor(int ColorIndex)
        {
            if (ColorIndex < 0 || ColorIndex >= ColorCount)
            {
                throw new ArgumentOutOfRangeException();
            }

            return new RGBColor(RawData[ColorIndex * 3], RawData[ColorIndex * 3 + 1], RawData[ColorIndex * 3 + 2]);
        }



        public override byte[] GetBytes()
        {
            // This is not a copy: writes to the returned array change this object's colors.
            return RawData;
        }


        public override void Parse(byte[] Data)
        {
            if (Data == null)
            { return; }

            // Payloads under 15 bytes are refused. Longer ones are accepted, but only their first
            // 15 bytes are copied.
            if (Data.Count() < WELVONIX_OptSwitch_RGB_ByteCount)
            {
                throw new ArgumentException("Expected " + WELVONIX_OptSwitch_RGB_ByteCount + " Bytes Payload!");
            }


            try
            {
                if (Data.Length >= WELVONIX_OptSwitch_RGB_ByteCount)
                {
                    for (int i = 0; i < WELVONIX_OptSwitch_RGB_ByteCount; i++)
                    {
                        RawData[i] = Data[i];
                    }
                }
            }
            catch (System.Exception ex)
            {
            }
        }



    }
}
