using System.Collections.Generic;
using IxdaVel.HID;

namespace IxdaVel.Keyboard
{
    /// <summary>
    /// One key of a key grid: its HID keys, one list per level.
    /// </summary>
    public class Keyboard_Key
    {
        public List<List<HID_Key>> HID_Keys { get; set; }

        public Keyboard_Key(int LevelCount)
        {
            HID_Keys = new List<List<HID_Key>>(LevelCount);
            for (int l = 0; l < LevelCount; ++l)
                HID_Keys.Add(new List<HID_Key>());
        }

        public void Add(int Level, List<HID_Key> Keys)
        {
            HID_Keys[Level].AddRange(Keys);
        }
    }
}
