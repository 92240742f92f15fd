using System;
using System.Collections.Generic;
using IxdaVel.HID;
using IxdaVel.Keyboard;

namespace IxdaVel.KeyMapping
{
    /// <summary>
    /// Holds a key grid of RowCount rows by ColumnCount columns, each key with its codes per level,
    /// and converts it to and from the raw byte map.
    /// </summary>
    public class KeyMap
    {
        private int             _RowCount;
        private int          _ColumnCount;
        private int           _LevelCount;
        private int          _LevelOffset;
        private int         _ColumnOffset;
        private int            _RowOffset;

        private List<List<Keyboard_Key>> _KeyMap;

        private HID_KeyCodes _keyTable = HID_KeyCodes.Instance;

        public KeyMap(int RowCount, int ColumnCount, int LevelCount, int LevelOffset)
        {
            _RowCount           = RowCount;
            _ColumnCount        = ColumnCount;
            _LevelCount         = LevelCount;
            _LevelOffset        = LevelOffset;
            // One column holds every level back to back, and one row holds all columns. In
            // IODeviceMap's grid of sixteen columns, with LevelCount 4 and LevelOffset 2, ColumnOffset
            // is 8 and RowOffset is 128, so the two rows fill bytes 0 to 255.
            _ColumnOffset       = _LevelCount * _LevelOffset;
            _RowOffset          = _ColumnCount * _ColumnOffset;

            _KeyMap = new List<List<Keyboard_Key>>();
        }

        /// <summary>
        /// Reads the byte map into keys. Keys are added to the existing lists, so a second call adds
        /// more rows instead of replacing them.
        /// </summary>
        public void ParseKeyMap(List<byte> KeyMapBytes)
        {
            int index = 0;
            for(int r = 0; r < _RowCount; ++r)
            {
                _KeyMap.Add(new List<Keyboard_Key>());
                for(int c = 0; c < _ColumnCount; ++c)
                {
                    var keyboardKey = new Keyboard_Key(_LevelCount);
                    for(int l = 0; l < _LevelCount; ++l)
                    {
                        // Byte offset of a key level: r*RowOffset + c*ColumnOffset +
                        // l*LevelOffset. With 16 columns, LevelCount 4 and LevelOffset 2, row 1, column 3,
                        // level 2 starts at 128 + 24 + 4 = 156.
                        index = (r * _RowOffset) + (c * _ColumnOffset) + (l * _LevelOffset);
                        var subArray = KeyMapBytes.GetRange(index, _LevelOffset);
                        // Zero marks an unused slot in a level, so it is dropped before
                        // conversion. A level of all zeros yields an empty code list.
                        subArray.RemoveAll(delegate(byte b) {return b == 0;});
                        var keysToAdd = _keyTable.ConvertToKey(subArray);
                        keyboardKey.Add(l, keysToAdd);
                    }
                    _KeyMap[r].Add(keyboardKey);
                }
            }
        }

        /// <summary>
        /// Builds the byte map in the same layout that ParseKeyMap reads.
        /// </summary>
        public IEnumerable<byte> GetKeyMapBytes()
        {
            List<byte> KeyMapBytes = new List<byte>();
            int index = 0;

            // With no parsed keys, the map stays all zeros.
            for (int id = 0; id < _RowCount * _RowOffset; ++id)
                KeyMapBytes.Add(0);

            if (_KeyMap != null && _KeyMap.Count > 0)
            {

                for (int r = 0; r < _RowCount; ++r)
                {

                    for (int c = 0; c < _ColumnCount; ++c)
                    {
                        for (int l = 0; l < _LevelCount; ++l)
                        {

                            for (int i = 0; i < _LevelOffset; ++i)
                            {
                                // Levels with fewer codes than LevelOffset are padded with zeros,
                                // which ParseKeyMap strips again on read.
                                if (i < _KeyMap[r][c].HID_Keys[l].Count)
                                    KeyMapBytes[index] = _KeyMap[r][c].HID_Keys[l][i].HID_KeyCode;
                                else
                                    KeyMapBytes[index] = 0x00;

                                index++;
                            }
                        }
                    }
                }
            }

            return KeyMapBytes;
        }

        public List<List<Keyboard_Key>> KeyMapKeys
        {
            get { return this._KeyMap; }
        }
    }
}
