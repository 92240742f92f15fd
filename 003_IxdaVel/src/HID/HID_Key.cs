/*
 * Holds one key's German and US labels and hints, a key type and a one-byte HID code, with empty
 * defaults and a shallow clone.
 */
using System;

namespace IxdaVel.HID {
    /// <summary>
    /// helper class for HID standard.
    /// </summary>
    public class HID_Key : ICloneable {
        public string DE_Key         { get; set; }
        public string US_Key         { get; set; }
        public eKeyType KeyType      { get; set; }
        public string DE_Hint        { get; set; }
        public string US_Hint        { get; set; }
        public byte HID_KeyCode      { get; set; }

        public HID_Key() {
            this.DE_Key = "";
            this.US_Key = "";
            this.KeyType = eKeyType.standard;
            this.DE_Hint = "";
            this.US_Hint = "";
            this.HID_KeyCode = 0;
        }

        /// <summary>
        /// Takes the US key before the German key but the German hint before the US hint, so
        /// callers must keep this order.
        /// </summary>
        public HID_Key(
            string US_Key, 
            string DE_Key, 
            eKeyType KeyType, 
            string DE_Hint, 
            string US_Hint, 
            byte HID_Code
        ) {
            this.DE_Key = DE_Key;
            this.US_Key = US_Key;
            this.KeyType = KeyType;
            this.DE_Hint = DE_Hint;
            this.US_Hint = US_Hint;
            this.HID_KeyCode = HID_Code;
        }

        /// <summary>
        /// MemberwiseClone copies every property, and strings are immutable, so the copy shares no
        /// mutable state.
        /// </summary>
        public object Clone() {
            return this.MemberwiseClone();
        }
    }
}
