/*
 * Keeps the last touchpad sample payload as received and exposes it either as bytes or as a fresh
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxvoLia.WelvonixDecoder32_Communication.CMD.Command_Interface
{
    public class WELVONIX_Touchpad_Samples : STM32_Parameter_Base
    {

        private byte[] RawData;



        public List<byte> Values
        {
            get
            {
                if (RawData == null)
                {
                    return new List<byte>();
                }

                // Returns a new list on each call, so edits to it do not reach the stored bytes.
                return RawData.ToList();
            }
        }






        public override byte[] GetBytes()
        {
            if (RawData != null)
            {
                return RawData;
            }

            return new byte[0];
        }


        public override void Parse(byte[] Data)
        {
            if (Data == null)
                return;

            try
            {
                // Keeps the caller's array itself, not a copy. Null input keeps the previous
                // samples.
                RawData = Data;
            }
            catch (System.Exception ex)
            {

            }
        }

    }
}
