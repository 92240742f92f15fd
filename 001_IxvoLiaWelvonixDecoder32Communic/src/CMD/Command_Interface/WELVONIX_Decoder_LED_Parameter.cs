/*
 * Holds a configuration index and an opaque list of LED parameter bytes. Parse replaces the bytes
 * with a received payload, and GetBytes returns them as a new array. The index is kept apart and
 * never serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public class WELVONIX_Decoder_LED_Parameter :STM32_Parameter_Base
    {

        private UInt16 _cfgIndex = 0;



        private List<byte> RawData;




        public UInt16 ConfigurationIndex
        {
            get
            {
                return _cfgIndex;
            }
        }

        public WELVONIX_Decoder_LED_Parameter()
        {
            RawData = new List<byte>();
        }

        public WELVONIX_Decoder_LED_Parameter(UInt16 ConfigurationIndex) : this()
        {
            _cfgIndex = ConfigurationIndex;
        }

        /// <summary>
        /// Copies every byte of Values. A null list throws when enumerated.
        /// </summary>
        public WELVONIX_Decoder_LED_Parameter(UInt16 ConfigurationIndex, List<byte> Values)
            : this()
        {
            _cfgIndex = ConfigurationIndex;
            
            foreach (byte b in Values)
            {
                RawData.Add(b);
            }
        }




        public override byte[] GetBytes()
        {
            return RawData.ToArray();
        }


        /// <summary>
        /// A null array leaves the stored bytes as they were. An empty array clears them.
        /// </summary>
        public override void Parse(byte[] Data)
        {
            if (Data == null)
            {
                return;
            }

            try
            {
                RawData.Clear();

                for (int i = 0; i < Data.Count(); i++)
                {
                    RawData.Add(Data[i]);
                }
            }
            catch (System.Exception ex)
            {

            }
        }



    }
}
