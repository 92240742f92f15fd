/*
 * Holds a device's I/O map: a fixed 2-row by 16-column key grid, which is handled by KeyMap, plus
 * plain, bi-color and RGB LED groups, each with its own list of dimming-group bytes. ParseKeyMap
 * fills the lists from a flat byte list, and GetIOMapBytes writes them back in the same order, so
 * the two methods must stay mirror images. Key bytes start at offset 0, and the LED sections are
 * packed one after another from offset 256. The counts passed to the constructor fix how many
 * bytes each section takes, and both methods depend on them.
 */
using System;
using System.Collections.Generic;
using IxdaVel.HID;
using IxdaVel.Keyboard;
using IxdaVel.KeyMapping;
using IxdaVel.Lighting;

namespace IxdaVel.IODeviceMapping
{
    public class IODeviceMap
    {
        private const int     _RowCount = 2;
        private const int _ColumnCount = 16;

        private KeyMap                   _KeyGrid;
        /// <summary>
        /// The same list of rows that _KeyGrid exposes through KeyMapKeys; it is captured once, at
        /// the end of the constructor.
        /// </summary>
        private List<List<Keyboard_Key>> _KeyMap;

        private List<LED>        _LEDMap;
        /// <summary>
        /// Group counts and dimming-group counts are fixed at construction and set the length of
        /// each section in the byte layout.
        /// </summary>
        private int           _LEDGroupCount;
        private List<byte>    _LEDDimmingGroups;
        private int           _LEDDimmingGroupCount;

        private List<BiColor_LED>        _BiColorMap;
        private int                      _BiColorLEDGroupCount;
        private List<byte>               _BiColorDimmingGroups;
        private int                      _BiColorLEDDimmingGroupCount;
	
        private List<RGB_LED>        _RGBMap;
        private int                  _RGBLEDGroupCount;
        private List<byte>           _RGBDimmingGroups;
        private int                  _RGBLEDDimmingGroupCount;

        public int RowCount
        {
            get
            {
                return _RowCount;
            }
        }

        public int ColumnCount
        {
            get
            {
                return _ColumnCount;
            }
        }
	
        public List<Keyboard_Key> GetRow(int RowIndex)
        {
            // A RowIndex past the end gives an empty list, but a negative index still throws from
            // the List indexer.
            if (RowIndex >= _KeyMap.Count)
                return new List<Keyboard_Key>();
            // Returns the stored inner list itself, so changes made by callers change this map.
            return _KeyMap[RowIndex];
        }
	
        public Keyboard_Key GetColumn(int RowIndex, int ColumnIndex)
        {
            // Out-of-range positions fall back to a new Keyboard_Key(0) instead of throwing, as
            // long as the indexes are not negative.
            if ((RowIndex >= _KeyMap.Count) || (ColumnIndex >= _KeyMap[RowIndex].Count))
                return new Keyboard_Key(0);
            return _KeyMap[RowIndex][ColumnIndex];
        }
	
	
        /// <summary>
        /// Builds a column top to bottom, skipping any row too short to reach ColumnIndex, so the
        /// result can have fewer than RowCount entries.
        /// </summary>
        public List<Keyboard_Key> GetColumn(int ColumnIndex)
        {
            List<Keyboard_Key> col = new List<Keyboard_Key>();
            for(int i = 0; i < _KeyMap.Count; ++i)
            {
                if (ColumnIndex >= _KeyMap[i].Count)
                    continue;
                col.Add(_KeyMap[i][ColumnIndex]);
            }
            return col;
        }

        public List<RGB_LED> RGB_LED_MAP
		{
			get { return _RGBMap; }
			set { _RGBMap = value; }
		}

		public List<byte> RGB_LED_DimmingGroups
		{
			get { return _RGBDimmingGroups; }
			set { _RGBDimmingGroups = value; }
		}	
		
		public List<BiColor_LED> BiColor_MAP 
		{
			get { return _BiColorMap; }
			set { _BiColorMap = value; }
		}

		public List<byte> BiColor_LED_DimmingGroups
		{
			get { return _BiColorDimmingGroups; }
			set { _BiColorDimmingGroups = value; }
		}
			
		public List<LED> LED_MAP
		{
			get { return _LEDMap; }
			set { _LEDMap = value; }
		}

		public List<byte> LED_DimmingGroups
		{
			get { return _LEDDimmingGroups; }
			set { _LEDDimmingGroups = value; }
		}	

//Constructor
//-------------------------------------------------------------------------------------------------------
        public IODeviceMap(int LevelCount, int LevelOffset,
                            int LED_GroupCount, int LED_DimmingGroupCount,
                            int BiColor_LED_GroupCount, int BiColor_LED_DimmingGroupCount,
                            int RGB_LED_GroupCount,     int RGB_LED_DimmingGroupCount)
		{
            _KeyGrid            = new KeyMap(_RowCount, _ColumnCount, LevelCount, LevelOffset);

            _LEDGroupCount      = LED_GroupCount;
            // The counts are only used as list capacities here, so every LED list stays empty
            // until ParseKeyMap or a setter fills it.
            _LEDMap             = new List<LED>(LED_GroupCount);
            _LEDDimmingGroupCount = LED_DimmingGroupCount;
            _LEDDimmingGroups     = new List<byte>(LED_DimmingGroupCount);

            _BiColorLEDGroupCount = BiColor_LED_GroupCount;
            _BiColorMap           = new List<BiColor_LED>(BiColor_LED_GroupCount);
            _BiColorLEDDimmingGroupCount = BiColor_LED_DimmingGroupCount;
            _BiColorDimmingGroups = new List<byte>(BiColor_LED_DimmingGroupCount);

            _RGBLEDGroupCount = RGB_LED_GroupCount;
            _RGBMap = new List<RGB_LED>(RGB_LED_GroupCount);
            _RGBLEDDimmingGroupCount = RGB_LED_DimmingGroupCount;
            _RGBDimmingGroups = new List<byte>(RGB_LED_DimmingGroupCount);
			
            _KeyMap = _KeyGrid.KeyMapKeys;
        }

        /// <summary>
        /// ParseKeyMap adds entries with Add, so it expects the empty lists the constructor leaves
        /// behind. IOMapBytes needs at least 256 bytes plus every LED section, or the indexer
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public void ParseKeyMap(List<byte> IOMapBytes, bool ParseKeys)
        {
            int index = 0;
            // When ParseKeys is false, the key grid is left unchanged, but the LED sections are
            // still read from offset 256.
            if (ParseKeys)
            {
                _KeyGrid.ParseKeyMap(IOMapBytes);
            }
            // Worked layout with 4 LEDs, 2 LED dimming groups, 3 bi-color LEDs, 1 bi-color dimming
            // group, 2 RGB LEDs and 1 RGB dimming group: LEDs use 256–259, LED dimming 260–261,
            // bi-color pairs 262–267, bi-color dimming 268, RGB records 269–280, and RGB dimming
            // 281.
            index = 256;
            for (int u = 0; u < _LEDGroupCount; ++u)
            {
                // The loop counter becomes the LED's byte index, so counts above 256 wrap. The
                // byte read here is the one GetIOMapBytes writes back from Intensity.
                LED led = new LED((byte)u ,IOMapBytes[index++]);
                _LEDMap.Add(led);
            }

            for (int u = 0; u < _LEDDimmingGroupCount; ++u)
            {
                _LEDDimmingGroups.Add(IOMapBytes[index++]);
            }

            // Each bi-color LED takes two bytes, color mode first and then intensity.
            for (int u = 0; u < _BiColorLEDGroupCount; ++u)
            {
                BiColor_LED biColor    = new BiColor_LED();
                biColor.Index          = (byte)u;
                biColor.ColorMode      = IOMapBytes[index++];
                biColor.Intensity      = IOMapBytes[index++];
                _BiColorMap.Add(biColor);
            }

            for (int u = 0; u < _BiColorLEDDimmingGroupCount; ++u)
            {
                _BiColorDimmingGroups.Add(IOMapBytes[index++]);
            }

            // Each RGB LED takes six bytes, a color value followed by an intensity for each
            // channel, in R, G, B order.
            for (int u = 0; u < _RGBLEDGroupCount; ++u)
            {
                RGB_LED rgb         = new RGB_LED();
                rgb.Index           = (byte)u;

                rgb.R_ColorValue = IOMapBytes[index++];
                rgb.R_Intensity  = IOMapBytes[index++];

                rgb.G_ColorValue = IOMapBytes[index++];
                rgb.G_Intensity  = IOMapBytes[index++];

                rgb.B_ColorValue = IOMapBytes[index++];
                rgb.B_Intensity  = IOMapBytes[index++];


                _RGBMap.Add(rgb);
            }

            for (int u = 0; u < _RGBLEDDimmingGroupCount; ++u)
            {
                _RGBDimmingGroups.Add(IOMapBytes[index++]);
            }

        }

        /// <summary>
        /// Returns a 1024-byte list with zeros in every unused position. Each LED list must hold at
        /// least its constructor count of entries, or indexing throws.
        /// </summary>
        public List<byte> GetIOMapBytes()
        {
            List<byte> IOMapBytes = new List<byte>();
            int index = 0;

            for (int id = 0; id < 1024; ++id)
                IOMapBytes.Add(0);

            // Key bytes are copied from offset 0. If KeyMap produced more than 256 bytes, the LED
            // writes below would overwrite the extra ones.
            foreach (byte b in _KeyGrid.GetKeyMapBytes())
                IOMapBytes[index++] = b;

            // This offset and the section order below must match ParseKeyMap so that a parse
            // followed by a write gives back the same bytes.
            index = 256;

            for (int c = 0; c < _LEDGroupCount; ++c)
            {
                IOMapBytes[index++] = _LEDMap[c].Intensity;
            }

            for (int c = 0; c < _LEDDimmingGroupCount; ++c)
            {
                IOMapBytes[index++] = _LEDDimmingGroups[c];
            }

            for (int c = 0; c < _BiColorLEDGroupCount; ++c)
            {
                IOMapBytes[index++] = _BiColorMap[c].ColorMode;
                IOMapBytes[index++] = _BiColorMap[c].Intensity;
            }

            for (int c = 0; c < _BiColorLEDDimmingGroupCount; ++c)
            {
                IOMapBytes[index++] = _BiColorDimmingGroups[c];
            }

            for (int c = 0; c < _RGBLEDGroupCount; ++c)
            {
                IOMapBytes[index++] = _RGBMap[c].R_ColorValue;
                IOMapBytes[index++] = _RGBMap[c].R_Intensity;

                IOMapBytes[index++] = _RGBMap[c].G_ColorValue;
                IOMapBytes[index++] = _RGBMap[c].G_Intensity;

                IOMapBytes[index++] = _RGBMap[c].B_ColorValue;
                IOMapBytes[index++] = _RGBMap[c].B_Intensity;
            }

            for (int c = 0; c < _RGBLEDDimmingGroupCount; ++c)
            {
                IOMapBytes[index++] = _RGBDimmingGroups[c];
            }

            return IOMapBytes;
        }

        private static bool IsEmptyChar(byte b)
        {
            return (b == 0);
        }

        /// <summary>
        /// Exposes the same row lists as GetRow, not a copy.
        /// </summary>
        public List<List<Keyboard_Key>> KeyMapKeys
        {
            get { return this._KeyMap; }
        }
    }
}
