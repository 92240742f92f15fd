/*
 * Keeps an LED map as a flat list of four-byte elements, five elements to each LED target. Parse
 * rebuilds the list from raw bytes. GetLEDTarget and SetLEDTarget read or overwrite the five
 * elements of one group in place. GetBytes writes the list back in the same four-byte order, so
 * the output mirrors the parsed map plus any edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public class C7374_LED_Config : STM32_Parameter_Base
    {
        private byte[] RawData;
        /// <summary>
        /// Group g owns indices 5g to 5g+4 of this list.
        /// </summary>
        private List<tC7374_LEDMapElement_Raw> ledConfig;

        public C7374_LED_Config()
        {
            ledConfig = new List<tC7374_LEDMapElement_Raw>();
        }

        /// <summary>
        /// returns 5 MapElements for the requested LEDGroup, if available.
        /// </summary>
        /// <param name="LEDGroup"></param>
        /// <returns></returns>
        public List<tC7374_LEDMapElement_Raw> GetLEDTarget(eLEDTarget LEDGroup)
        {
            List<tC7374_LEDMapElement_Raw> tmpElements = new List<tC7374_LEDMapElement_Raw>();
            if (ledConfig != null)
            {
                // Group 2 reads indices 10 to 14. If the map holds fewer elements, an
                // ArgumentOutOfRangeException escapes, because nothing here catches it.
                tmpElements.Add(ledConfig[((int)LEDGroup * 5)]);
                tmpElements.Add(ledConfig[((int)LEDGroup * 5) + 1]);
                tmpElements.Add(ledConfig[((int)LEDGroup * 5) + 2]);
                tmpElements.Add(ledConfig[((int)LEDGroup * 5) + 3]);
                tmpElements.Add(ledConfig[((int)LEDGroup * 5) + 4]);
            }
            return tmpElements;
        }

        /// <summary>
        /// Needs at least five entries in newSettings and a map long enough for the group. Only the
        /// first five entries are used, and other groups keep their elements.
        /// </summary>
        public void SetLEDTarget(eLEDTarget LEDGroup, List<tC7374_LEDMapElement_Raw> newSettings)
        {
            if (ledConfig != null)
            {
                ledConfig[((int)LEDGroup * 5)] = newSettings[0];
                ledConfig[((int)LEDGroup * 5) + 1] = newSettings[1];
                ledConfig[((int)LEDGroup * 5) + 2] = newSettings[2];
                ledConfig[((int)LEDGroup * 5) + 3] = newSettings[3];
                ledConfig[((int)LEDGroup * 5) + 4] = newSettings[4];
            }
        }

        public override byte[] GetBytes()
        {
            if (ledConfig != null)
            {
                List<byte> retVal = new List<byte>();
                // Field order matches what Parse reads, giving 4 bytes per element: 20 elements
                // become 80 bytes.
                for (int i = 0; i < ledConfig.Count(); i++)
                {
                    retVal.Add(ledConfig[i].Brightness_Start);
                    retVal.Add(ledConfig[i].Brightness_End);
                    retVal.Add(ledConfig[i].Duration_x20ms);
                    retVal.Add(ledConfig[i].Increment);
                }
                return retVal.ToArray();
            }

            return new byte[0];
        }

        public override void Parse(byte[] Data)
        {
            // Null keeps the current map.
            if (Data == null) return;
            try
            {
                int i = 0;
                // Parse replaces the map instead of appending to it. A trailing part of fewer than
                // 4 bytes throws, the empty catch swallows it, and that partial element is dropped.
                ledConfig.Clear();
                while (i < Data.Count())
                {
                    tC7374_LEDMapElement_Raw v = new tC7374_LEDMapElement_Raw();
                    v.Brightness_Start = Data[i++];
                    v.Brightness_End = Data[i++];
                    v.Duration_x20ms = Data[i++];
                    v.Increment = Data[i++];
                    ledConfig.Add(v);
                }

            }
            catch (Exception ) { }
        }
    }
}
