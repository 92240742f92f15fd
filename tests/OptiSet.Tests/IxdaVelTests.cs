/*
 * Checks the HID key code table's conversions and IODeviceMap's parsing and writing. ConvertToKey
 * is tested from HID codes, singly and in lists, and from Windows Keys values. The map test parses
 * a 1024-byte block of key and LED bytes and requires the same bytes back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using IxdaVel.HID;
using IxdaVel.IODeviceMapping;
using Xunit;

namespace OptiSet.Tests
{
    public class HidKeyCodesTests
    {
        [Fact]
        public void HidCodeToKey_GivesUsAndGermanCaps_SkipsUnknownCodesInLists()
        {
            var table = HID_KeyCodes.Instance;
            HID_Key space = table.ConvertToKey((byte)0x2C);
            Assert.Equal("Space", space.US_Key);
            Assert.Equal("Leer", space.DE_Key);

            // 0x74 is not in the table and is left out, so three codes give two keys.
            List<HID_Key> keys = table.ConvertToKey(new List<byte> { 0x04, 0x74, 0x2D });
            Assert.Equal(new[] { "A", "-_" }, keys.Select(k => k.US_Key));
            Assert.Equal(new[] { "A", "ß" }, keys.Select(k => k.DE_Key));

            // An unknown single code gives an empty key, not the blank key of 0x00.
            Assert.Equal("", table.ConvertToKey((byte)0x74).US_Key);
        }

        [Fact]
        public void WindowsKeyToHidKey_FirstPairWinsOnRepeatedKey()
        {
            var table = HID_KeyCodes.Instance;
            Assert.Equal(0x04, table.ConvertToKey(Keys.A).HID_KeyCode);
            Assert.Equal(0x28, table.ConvertToKey(Keys.Return).HID_KeyCode);
            Assert.Equal(0xE0, table.ConvertToKey(Keys.ControlKey).HID_KeyCode);
            // Keys.None gives the blank key, " ", while an unmapped key such as VolumeUp gives "".
            Assert.Equal(" ", table.ConvertToKey(Keys.None).US_Key);
            Assert.Equal("", table.ConvertToKey(Keys.VolumeUp).US_Key);
        }
    }

    public class KeyAndIOMapTests
    {
        // Levels of two slots: a letter, then a modifier or (every third level) an empty slot.
        static byte[] KeyBytes(int count, int total)
        {
            var bytes = new byte[total];
            for (int i = 0; i < count; i += 2)
            {
                bytes[i] = (byte)(0x04 + (i / 2) % 26);
                bytes[i + 1] = (i / 2) % 3 == 0 ? (byte)0 : (byte)(0xE0 + (i / 2) % 8);
            }
            return bytes;
        }

        [Fact]
        public void IOMapBytes_ParseAndWriteBack_WithMoreLedGroupsThanDimmingGroups()
        {
            byte[] bytes = KeyBytes(256, 1024);
            // 3 LEDs, 1 dimming group, 2 two-colour LEDs, 1 group, 1 RGB LED, 2 groups.
            for (int k = 0; k < 17; ++k)
                bytes[256 + k] = (byte)(100 + k);

            var map = new IODeviceMap(4, 2, 3, 1, 2, 1, 1, 2);
            map.ParseKeyMap(bytes.ToList(), true);

            Assert.Equal(new byte[] { 103 }, map.LED_DimmingGroups);
            Assert.Equal(104, map.BiColor_MAP[0].ColorMode);
            Assert.Equal(114, map.RGB_LED_MAP[0].B_Intensity);
            Assert.Equal(new byte[] { 115, 116 }, map.RGB_LED_DimmingGroups);
            Assert.Equal(bytes[156], map.GetColumn(1, 3).HID_Keys[2][0].HID_KeyCode);
            // Writing back must give all 1024 bytes unchanged, including the zero tail after the
            // LED bytes.
            Assert.Equal(bytes, map.GetIOMapBytes());
        }
    }
}
