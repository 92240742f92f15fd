/*
 * Builds two keyboard lookup tables a single time and converts incoming bytes or Windows Forms
 * keys into HID_Key descriptions. The private constructor first fills HIDKeyMap, which maps one
 * byte per key to its en-US and de-DE cap texts, a key type and German and English descriptions.
 * It then fills WinHIDLookupTable, which pairs HID bytes with System.Windows.Forms.Keys values.
 * Callers reach the one shared object through Instance, which creates it on first access. The
 * three ConvertToKey overloads only read these tables: a byte or a byte list goes straight into
 * HIDKeyMap, while a Windows key is first turned into a HID byte through the paired table and then
 * resolved in HIDKeyMap. Unknown input yields a default HID_Key or is left out of the list, and
 * any exception is logged and answered with an empty result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IxdaVel.Util;


namespace IxdaVel.HID
{
    /// <summary>
    /// HID keyboard decoder class
    /// </summary>
    public class HID_KeyCodes
    {
        /// <summary>
        /// Holds the shared object for Instance; it stays null until the first read of Instance,
        /// which builds both tables.
        /// </summary>
        private static HID_KeyCodes singeltonInstance = null;

        /// <summary>
        /// Maps a key byte to its description. The keys 0x00 and 0x04–0x65 follow the HID keyboard
        /// usage numbers, while the upper bytes are given to consumer-control slots, gamepad
        /// inputs, device functions, mouse buttons and layer keys. Bytes that are never added get
        /// no entry, so a lookup for them fails. These are 0x01–0x03, 0x66, 0x74–0x86, 0xF9 and
        /// 0xFA.
        /// </summary>
        public Dictionary<byte, HID_Key> HIDKeyMap;
        /// <summary>
        /// Pairs a HID byte with the Windows Forms Keys value for the same physical key.
        /// ConvertToKey(Keys) reads it from the Keys side, so a Windows key can only be converted
        /// if it appears here and its byte also exists in HIDKeyMap.
        /// </summary>
        public BiDirectionalDictionary<byte, Keys> WinHIDLookupTable;

        /// <summary>
        /// Initialize the HID key conversion table
        /// </summary>
        private void Init_HID_Keymap()
        {
            /// add key list, see HID oem doc at https://www.usb.org/sites/default/files/documents/hut1_12v2.pdf , page 57
            /// ( HID-Code Byte, new Tastenkappe (en-US), new Tastenkappe (de-DE), new Tastentyp, new Beschreibung (de-DE), new Beschreibung (en-US), new internalByte)
            /// 

            HIDKeyMap = new Dictionary<byte, HID_Key>();
            // Dictionary.Add throws ArgumentException on a repeated key, so adding a byte twice
            // anywhere in this list makes the constructor, and with it the first Instance access,
            // fail. Every entry passes its own dictionary key again as the last HID_Key argument,
            // and new entries keep that pairing. Byte 0x00 is a blank placeholder whose caps and
            // descriptions are single spaces.
            HIDKeyMap.Add(0x00, new HID_Key(" ", " ", eKeyType.standard, " ", " ", 0x00));
            // The letters run without gaps from 0x04, so a letter's byte is 0x04 plus its position
            // in the alphabet. For example, Z is the 25th step: 0x04 + 25 = 0x1D.
            HIDKeyMap.Add(0x04, new HID_Key("A", "A", eKeyType.standard, " ", " ", 0x04));
            HIDKeyMap.Add(0x05, new HID_Key("B", "B", eKeyType.standard, " ", " ", 0x05));
            HIDKeyMap.Add(0x06, new HID_Key("C", "C", eKeyType.standard, " ", " ", 0x06));
            HIDKeyMap.Add(0x07, new HID_Key("D", "D", eKeyType.standard, " ", " ", 0x07));
            HIDKeyMap.Add(0x08, new HID_Key("E", "E", eKeyType.standard, " ", " ", 0x08));
            HIDKeyMap.Add(0x09, new HID_Key("F", "F", eKeyType.standard, " ", " ", 0x09));
            HIDKeyMap.Add(0x0A, new HID_Key("G", "G", eKeyType.standard, " ", " ", 0x0A));
            HIDKeyMap.Add(0x0B, new HID_Key("H", "H", eKeyType.standard, " ", " ", 0x0B));
            HIDKeyMap.Add(0x0C, new HID_Key("I", "I", eKeyType.standard, " ", " ", 0x0C));
            HIDKeyMap.Add(0x0D, new HID_Key("J", "J", eKeyType.standard, " ", " ", 0x0D));
            HIDKeyMap.Add(0x0E, new HID_Key("K", "K", eKeyType.standard, " ", " ", 0x0E));
            HIDKeyMap.Add(0x0F, new HID_Key("L", "L", eKeyType.standard, " ", " ", 0x0F));
            HIDKeyMap.Add(0x10, new HID_Key("M", "M", eKeyType.standard, " ", " ", 0x10));
            HIDKeyMap.Add(0x11, new HID_Key("N", "N", eKeyType.standard, " ", " ", 0x11));
            HIDKeyMap.Add(0x12, new HID_Key("O", "O", eKeyType.standard, " ", " ", 0x12));
            HIDKeyMap.Add(0x13, new HID_Key("P", "P", eKeyType.standard, " ", " ", 0x13));
            HIDKeyMap.Add(0x14, new HID_Key("Q", "Q", eKeyType.standard, " ", " ", 0x14));
            HIDKeyMap.Add(0x15, new HID_Key("R", "R", eKeyType.standard, " ", " ", 0x15));
            HIDKeyMap.Add(0x16, new HID_Key("S", "S", eKeyType.standard, " ", " ", 0x16));
            HIDKeyMap.Add(0x17, new HID_Key("T", "T", eKeyType.standard, " ", " ", 0x17));
            HIDKeyMap.Add(0x18, new HID_Key("U", "U", eKeyType.standard, " ", " ", 0x18));
            HIDKeyMap.Add(0x19, new HID_Key("V", "V", eKeyType.standard, " ", " ", 0x19));
            HIDKeyMap.Add(0x1A, new HID_Key("W", "W", eKeyType.standard, " ", " ", 0x1A));
            HIDKeyMap.Add(0x1B, new HID_Key("X", "X", eKeyType.standard, " ", " ", 0x1B));
            HIDKeyMap.Add(0x1C, new HID_Key("Y", "Y", eKeyType.standard, " ", " ", 0x1C));
            HIDKeyMap.Add(0x1D, new HID_Key("Z", "Z", eKeyType.standard, " ", " ", 0x1D));
            // The digit row starts at 1 and puts 0 last. 1–9 occupy 0x1E–0x26 and 0 takes 0x27, so
            // a digit d from 1 to 9 sits at 0x1D + d; for example, 5 gives 0x22.
            HIDKeyMap.Add(0x1E, new HID_Key("1", "1", eKeyType.standard, " ", " ", 0x1E));
            HIDKeyMap.Add(0x1F, new HID_Key("2", "2", eKeyType.standard, " ", " ", 0x1F));
            HIDKeyMap.Add(0x20, new HID_Key("3", "3", eKeyType.standard, " ", " ", 0x20));
            HIDKeyMap.Add(0x21, new HID_Key("4", "4", eKeyType.standard, " ", " ", 0x21));
            HIDKeyMap.Add(0x22, new HID_Key("5", "5", eKeyType.standard, " ", " ", 0x22));
            HIDKeyMap.Add(0x23, new HID_Key("6", "6", eKeyType.standard, " ", " ", 0x23));
            HIDKeyMap.Add(0x24, new HID_Key("7", "7", eKeyType.standard, " ", " ", 0x24));
            HIDKeyMap.Add(0x25, new HID_Key("8", "8", eKeyType.standard, " ", " ", 0x25));
            HIDKeyMap.Add(0x26, new HID_Key("9", "9", eKeyType.standard, " ", " ", 0x26));
            HIDKeyMap.Add(0x27, new HID_Key("0", "0", eKeyType.standard, " ", " ", 0x27));
            // Enter, Esc, Backspace and Tab at 0x28–0x2B have the same cap in both languages. Only
            // Backspace carries a description; the others keep the single-space placeholder.
            HIDKeyMap.Add(0x28, new HID_Key("Enter", "Enter", eKeyType.standard, " ", " ", 0x28));
            HIDKeyMap.Add(0x29, new HID_Key("Esc", "Esc", eKeyType.standard, " ", " ", 0x29));
            HIDKeyMap.Add(0x2A, new HID_Key("Back←", "Back←", eKeyType.standard, "Backspace", "Backspace", 0x2A));
            HIDKeyMap.Add(0x2B, new HID_Key("Tab", "Tab", eKeyType.standard, " ", " ", 0x2B));
            // From here on, the en-US and de-DE caps can differ for the same byte. The byte
            // identifies a key position, and each column names what that position shows on the
            // respective layout. For example, 0x2C is Space in en-US and Leer in de-DE.
            HIDKeyMap.Add(0x2C, new HID_Key("Space", "Leer", eKeyType.standard, " ", " ", 0x2C));
            // On the punctuation block 0x2D–0x38 the two columns diverge. For example, the
            // position that shows -_ on a US board (0x2D) shows ß on a German one.
            HIDKeyMap.Add(0x2D, new HID_Key("-_", "ß", eKeyType.standard, " ", " ", 0x2D));
            HIDKeyMap.Add(0x2E, new HID_Key("=+", "´", eKeyType.standard, " ", " ", 0x2E));
            HIDKeyMap.Add(0x2F, new HID_Key("[{", "Ü", eKeyType.standard, " ", " ", 0x2F));
            HIDKeyMap.Add(0x30, new HID_Key("]}", "+", eKeyType.standard, " ", " ", 0x30));
            // Both 0x31 and 0x32 end up as the # character on a German setting, which is why their
            // descriptions warn about the language setting. The en-US cap of 0x32 and the de-DE
            // cap of 0x31 are prefixed with the other region's name to tell the two entries apart.
            HIDKeyMap.Add(0x31, new HID_Key("\\|", "US:#", eKeyType.standard, "Generiert Taste # (DE-EU) bzw. \\ (US) abhängig von der verwendeten Ländereinstellung!\nHID Scancode für Taste #(EU)=0x32", "Generates key # (EU) or \\ (US) depending on the used language settings!", 0x31));
            HIDKeyMap.Add(0x32, new HID_Key("EU:#", "#", eKeyType.standard, "Generiert Taste #, abhängig von der Ländereinstellung!", "Generates key #, depending on the used language settings!", 0x32));
            HIDKeyMap.Add(0x33, new HID_Key(";:", "Ö", eKeyType.standard, " ", " ", 0x33));
            HIDKeyMap.Add(0x34, new HID_Key("' \"", "Ä", eKeyType.standard, " ", " ", 0x34));
            HIDKeyMap.Add(0x35, new HID_Key("`~", "°^", eKeyType.standard, " ", " ", 0x35));
            HIDKeyMap.Add(0x36, new HID_Key(",<", ",;", eKeyType.standard, " ", " ", 0x36));
            HIDKeyMap.Add(0x37, new HID_Key(".>", ".:", eKeyType.standard, " ", " ", 0x37));
            HIDKeyMap.Add(0x38, new HID_Key("/?", "-_", eKeyType.standard, " ", " ", 0x38));
            HIDKeyMap.Add(0x39, new HID_Key("Caps", "Caps", eKeyType.standard, " ", " ", 0x39));
            // The single-digit function keys F1–F9 carry a trailing space in both caps, so "F1 "
            // has the same three-character length as "F10".
            HIDKeyMap.Add(0x3A, new HID_Key("F1 ", "F1 ", eKeyType.standard, " ", " ", 0x3A));
            HIDKeyMap.Add(0x3B, new HID_Key("F2 ", "F2 ", eKeyType.standard, " ", " ", 0x3B));
            HIDKeyMap.Add(0x3C, new HID_Key("F3 ", "F3 ", eKeyType.standard, " ", " ", 0x3C));
            HIDKeyMap.Add(0x3D, new HID_Key("F4 ", "F4 ", eKeyType.standard, " ", " ", 0x3D));
            HIDKeyMap.Add(0x3E, new HID_Key("F5 ", "F5 ", eKeyType.standard, " ", " ", 0x3E));
            HIDKeyMap.Add(0x3F, new HID_Key("F6 ", "F6 ", eKeyType.standard, " ", " ", 0x3F));
            HIDKeyMap.Add(0x40, new HID_Key("F7 ", "F7 ", eKeyType.standard, " ", " ", 0x40));
            HIDKeyMap.Add(0x41, new HID_Key("F8 ", "F8 ", eKeyType.standard, " ", " ", 0x41));
            HIDKeyMap.Add(0x42, new HID_Key("F9 ", "F9 ", eKeyType.standard, " ", " ", 0x42));
            HIDKeyMap.Add(0x43, new HID_Key("F10", "F10", eKeyType.standard, " ", " ", 0x43));
            HIDKeyMap.Add(0x44, new HID_Key("F11", "F11", eKeyType.standard, " ", " ", 0x44));
            HIDKeyMap.Add(0x45, new HID_Key("F12", "F12", eKeyType.standard, " ", " ", 0x45));
            // Print, Scroll, Ins, Home, PgUp, Del, End and PgDn have German cap names in the
            // second column. Any code that displays caps by language picks these up from here.
            HIDKeyMap.Add(0x46, new HID_Key("Print", "Druck", eKeyType.standard, " ", " ", 0x46));
            HIDKeyMap.Add(0x47, new HID_Key("Scroll", "Rollen", eKeyType.standard, " ", " ", 0x47));
            HIDKeyMap.Add(0x48, new HID_Key("Pause", "Pause", eKeyType.standard, " ", " ", 0x48));
            HIDKeyMap.Add(0x49, new HID_Key("Ins", "Einfg", eKeyType.standard, " ", " ", 0x49));
            HIDKeyMap.Add(0x4A, new HID_Key("Home", "Pos1", eKeyType.standard, " ", " ", 0x4A));
            HIDKeyMap.Add(0x4B, new HID_Key("PgUp↑", "Bild↑", eKeyType.standard, " ", " ", 0x4B));
            HIDKeyMap.Add(0x4C, new HID_Key("Del", "Entf", eKeyType.standard, " ", " ", 0x4C));
            HIDKeyMap.Add(0x4D, new HID_Key("End", "Ende", eKeyType.standard, " ", " ", 0x4D));
            HIDKeyMap.Add(0x4E, new HID_Key("PgDn↓", "Bild↓", eKeyType.standard, " ", " ", 0x4E));
            // The four arrows at 0x4F–0x52 share the same arrow glyph in both columns. Their
            // descriptions carry the direction as words, German first and English second, in the
            // order that the constructor comment names.
            HIDKeyMap.Add(0x4F, new HID_Key("→", "→", eKeyType.standard, "Rechts", "Right", 0x4F));
            HIDKeyMap.Add(0x50, new HID_Key("←", "←", eKeyType.standard, "Links", "Left", 0x50));
            HIDKeyMap.Add(0x51, new HID_Key("↓", "↓", eKeyType.standard, "Runter", "Down", 0x51));
            HIDKeyMap.Add(0x52, new HID_Key("↑", "↑", eKeyType.standard, "Hoch", "Up", 0x52));
            // Num Lock at 0x53 is typed standard, while the keypad block that follows is typed
            // keypad. The type is what separates keypad keys from main-block keys that have the
            // same cap, such as Enter at 0x28 and 0x58, or the digits 0x1E–0x27 and 0x59–0x62.
            HIDKeyMap.Add(0x53, new HID_Key("Num ", "Num ", eKeyType.standard, " ", " ", 0x53));
            // The keypad block runs from 0x54 to 0x63. The digits start at 1 on 0x59 and put 0
            // last on 0x62, as the main row does.
            HIDKeyMap.Add(0x54, new HID_Key("/", "/", eKeyType.keypad, " ", " ", 0x54));
            HIDKeyMap.Add(0x55, new HID_Key("*", "*", eKeyType.keypad, " ", " ", 0x55));
            HIDKeyMap.Add(0x56, new HID_Key("-", "-", eKeyType.keypad, " ", " ", 0x56));
            HIDKeyMap.Add(0x57, new HID_Key("+", "+", eKeyType.keypad, " ", " ", 0x57));
            HIDKeyMap.Add(0x58, new HID_Key("Enter", "Enter", eKeyType.keypad, " ", " ", 0x58));
            HIDKeyMap.Add(0x59, new HID_Key("1", "1", eKeyType.keypad, " ", " ", 0x59));
            HIDKeyMap.Add(0x5A, new HID_Key("2", "2", eKeyType.keypad, " ", " ", 0x5A));
            HIDKeyMap.Add(0x5B, new HID_Key("3", "3", eKeyType.keypad, " ", " ", 0x5B));
            HIDKeyMap.Add(0x5C, new HID_Key("4", "4", eKeyType.keypad, " ", " ", 0x5C));
            HIDKeyMap.Add(0x5D, new HID_Key("5", "5", eKeyType.keypad, " ", " ", 0x5D));
            HIDKeyMap.Add(0x5E, new HID_Key("6", "6", eKeyType.keypad, " ", " ", 0x5E));
            HIDKeyMap.Add(0x5F, new HID_Key("7", "7", eKeyType.keypad, " ", " ", 0x5F));
            HIDKeyMap.Add(0x60, new HID_Key("8", "8", eKeyType.keypad, " ", " ", 0x60));
            HIDKeyMap.Add(0x61, new HID_Key("9", "9", eKeyType.keypad, " ", " ", 0x61));
            HIDKeyMap.Add(0x62, new HID_Key("0", "0", eKeyType.keypad, " ", " ", 0x62));
            // The keypad decimal key shows a dot on the US cap and a comma on the German cap,
            // which follows the decimal separator of each layout.
            HIDKeyMap.Add(0x63, new HID_Key(".", ",", eKeyType.keypad, " ", " ", 0x63));
            // 0x64 is the extra key next to left Shift. Its de-DE cap <> is the character pair
            // that key shows on a German board, and its descriptions warn that the result depends
            // on the language setting.
            HIDKeyMap.Add(0x64, new HID_Key("EU:<", "<>", eKeyType.standard, "Generiert Taste < (DE-EU) bzw. \\ (US) abhängig von der verwendeten Ländereinstellung!", "Generates key < (EU) or \\ (US) depending on the used language settings!\n", 0x64));
            // 0x65 is the Application key. The next byte, 0x66, is never added, so
            // ConvertToKey(0x66) returns a default HID_Key.
            HIDKeyMap.Add(0x65, new HID_Key("App", "App", eKeyType.standard, " ", " ", 0x65));
            // Keypad = at 0x67 exists only in this map and has no partner in WinHIDLookupTable. It
            // can be reached from a byte but not from a Windows key.
            HIDKeyMap.Add(0x67, new HID_Key("=", "=", eKeyType.keypad, " ", " ", 0x67));
            // F13–F24 occupy 0x68–0x73 in order, so Fn sits at 0x5B + n; for example, F13 gives
            // 0x68. All are typed standard.
            HIDKeyMap.Add(0x68, new HID_Key("F13", "F13", eKeyType.standard, " ", " ", 0x68));
            HIDKeyMap.Add(0x69, new HID_Key("F14", "F14", eKeyType.standard, " ", " ", 0x69));
            HIDKeyMap.Add(0x6A, new HID_Key("F15", "F15", eKeyType.standard, " ", " ", 0x6A));
            HIDKeyMap.Add(0x6B, new HID_Key("F16", "F16", eKeyType.standard, " ", " ", 0x6B));
            HIDKeyMap.Add(0x6C, new HID_Key("F17", "F17", eKeyType.standard, " ", " ", 0x6C));
            HIDKeyMap.Add(0x6D, new HID_Key("F18", "F18", eKeyType.standard, " ", " ", 0x6D));
            HIDKeyMap.Add(0x6E, new HID_Key("F19", "F19", eKeyType.standard, " ", " ", 0x6E));
            HIDKeyMap.Add(0x6F, new HID_Key("F20", "F20", eKeyType.standard, " ", " ", 0x6F));
            HIDKeyMap.Add(0x70, new HID_Key("F21", "F21", eKeyType.standard, " ", " ", 0x70));
            HIDKeyMap.Add(0x71, new HID_Key("F22", "F22", eKeyType.standard, " ", " ", 0x71));
            HIDKeyMap.Add(0x72, new HID_Key("F23", "F23", eKeyType.standard, " ", " ", 0x72));
            HIDKeyMap.Add(0x73, new HID_Key("F24", "F24", eKeyType.standard, " ", " ", 0x73));
            // Bytes 0x74–0x86 are skipped. The international and language keys from 0x87 on have
            // no Windows partner in WinHIDLookupTable, so they can only be resolved from a byte.
            // Here the first column holds the Japanese cap glyphs and the second column the
            // romanised names.
            HIDKeyMap.Add(0x87, new HID_Key("ろ", "Ro", eKeyType.standard, " ", " ", 0x87));
            HIDKeyMap.Add(0x88, new HID_Key("ロ字", "Katakana/Hiragana)", eKeyType.standard, " ", " ", 0x88));
            HIDKeyMap.Add(0x89, new HID_Key("¥", "Yen", eKeyType.standard, " ", " ", 0x89));
            HIDKeyMap.Add(0x8A, new HID_Key("全前", "Henkan", eKeyType.standard, " ", " ", 0x8A));
            HIDKeyMap.Add(0x8B, new HID_Key("無変", "Muhenkan", eKeyType.standard, " ", " ", 0x8B));
            // Int 6–9 and Lang 1–9 carry only generic names in both columns. Their caps follow the
            // number directly: Int n sits at 0x86 + n and Lang n at 0x8F + n.
            HIDKeyMap.Add(0x8C, new HID_Key("Int 6", "Int 6", eKeyType.standard, " ", " ", 0x8C));
            HIDKeyMap.Add(0x8D, new HID_Key("Int 7", "Int 7", eKeyType.standard, " ", " ", 0x8D));
            HIDKeyMap.Add(0x8E, new HID_Key("Int 8", "Int 8", eKeyType.standard, " ", " ", 0x8E));
            HIDKeyMap.Add(0x8F, new HID_Key("Int 9", "Int 9", eKeyType.standard, " ", " ", 0x8F));
            HIDKeyMap.Add(0x90, new HID_Key("Lang 1", "Lang 1", eKeyType.standard, " ", " ", 0x90));
            HIDKeyMap.Add(0x91, new HID_Key("Lang 2", "Lang 2", eKeyType.standard, " ", " ", 0x91));
            HIDKeyMap.Add(0x92, new HID_Key("Lang 3", "Lang 3", eKeyType.standard, " ", " ", 0x92));
            HIDKeyMap.Add(0x93, new HID_Key("Lang 4", "Lang 4", eKeyType.standard, " ", " ", 0x93));
            HIDKeyMap.Add(0x94, new HID_Key("Lang 5", "Lang 5", eKeyType.standard, " ", " ", 0x94));
            HIDKeyMap.Add(0x95, new HID_Key("Lang 6", "Lang 6", eKeyType.standard, " ", " ", 0x95));
            HIDKeyMap.Add(0x96, new HID_Key("Lang 7", "Lang 7", eKeyType.standard, " ", " ", 0x96));
            HIDKeyMap.Add(0x97, new HID_Key("Lang 8", "Lang 8", eKeyType.standard, " ", " ", 0x97));
            HIDKeyMap.Add(0x98, new HID_Key("Lang 9", "Lang 9", eKeyType.standard, " ", " ", 0x98));
            /// HID Consumer Control
            HIDKeyMap.Add(0x99, new HID_Key("CC00", "CC00", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!\nStandardbelegung = Volume+ (0xE9)", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary! Default = Volume+ (0xE9)", 0x99));
            // The consumer-control slots CC00–CC31 fill 0x99–0xB8, which is 32 entries; the slot
            // number is the byte minus 0x99. Only CC00–CC05 name a default function in their
            // descriptions, and all of them are typed special.
            HIDKeyMap.Add(0x9A, new HID_Key("CC01", "CC01", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!\nStandardbelegung = Volume- (0xEA)", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary! Default = Volume- (0xEA)", 0x9A));
            HIDKeyMap.Add(0x9B, new HID_Key("CC02", "CC02", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!\nStandardbelegung = Mute (0xE2)", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary! Default = Mute (0xE2)", 0x9B));
            HIDKeyMap.Add(0x9C, new HID_Key("CC03", "CC03", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!\nStandardbelegung = Email Client (0x18A)", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary! Default = Email Client (0x18A)", 0x9C));
            HIDKeyMap.Add(0x9D, new HID_Key("CC04", "CC04", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!\nStandardbelegung = Calculator (0x192)", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary! Default = Calculator (0x192)", 0x9D));
            HIDKeyMap.Add(0x9E, new HID_Key("CC05", "CC05", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!\nStandardbelegung = Browser (0x194)", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary! Default = Browser (0x194)", 0x9E));
            HIDKeyMap.Add(0x9F, new HID_Key("CC06", "CC06", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0x9F));
            HIDKeyMap.Add(0xA0, new HID_Key("CC07", "CC07", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xA0));
            HIDKeyMap.Add(0xA1, new HID_Key("CC08", "CC08", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xA1));
            HIDKeyMap.Add(0xA2, new HID_Key("CC09", "CC09", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xA2));
            HIDKeyMap.Add(0xA3, new HID_Key("CC10", "CC10", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xA3));
            HIDKeyMap.Add(0xA4, new HID_Key("CC11", "CC11", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xA4));
            HIDKeyMap.Add(0xA5, new HID_Key("CC12", "CC12", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xA5));
            HIDKeyMap.Add(0xA6, new HID_Key("CC13", "CC13", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xA6));
            HIDKeyMap.Add(0xA7, new HID_Key("CC14", "CC14", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xA7));
            HIDKeyMap.Add(0xA8, new HID_Key("CC15", "CC15", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xA8));
            HIDKeyMap.Add(0xA9, new HID_Key("CC16", "CC16", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xA9));
            HIDKeyMap.Add(0xAA, new HID_Key("CC17", "CC17", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xAA));
            HIDKeyMap.Add(0xAB, new HID_Key("CC18", "CC18", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xAB));
            HIDKeyMap.Add(0xAC, new HID_Key("CC19", "CC19", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xAC));
            HIDKeyMap.Add(0xAD, new HID_Key("CC20", "CC20", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xAD));
            HIDKeyMap.Add(0xAE, new HID_Key("CC21", "CC21", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xAE));
            HIDKeyMap.Add(0xAF, new HID_Key("CC22", "CC22", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xAF));
            HIDKeyMap.Add(0xB0, new HID_Key("CC23", "CC23", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xB0));
            HIDKeyMap.Add(0xB1, new HID_Key("CC24", "CC24", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xB1));
            HIDKeyMap.Add(0xB2, new HID_Key("CC25", "CC25", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xB2));
            HIDKeyMap.Add(0xB3, new HID_Key("CC26", "CC26", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xB3));
            HIDKeyMap.Add(0xB4, new HID_Key("CC27", "CC27", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xB4));
            HIDKeyMap.Add(0xB5, new HID_Key("CC28", "CC28", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xB5));
            HIDKeyMap.Add(0xB6, new HID_Key("CC29", "CC29", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xB6));
            HIDKeyMap.Add(0xB7, new HID_Key("CC30", "CC30", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xB7));
            HIDKeyMap.Add(0xB8, new HID_Key("CC31", "CC31", eKeyType.special, "HID Consumer Control (Hotkey).\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID Consumer Control (Hotkey).\nNeed to adjust device config if necessary!", 0xB8));
            /// HID Gamepad
            HIDKeyMap.Add(0xB9, new HID_Key("DPad↑", "DPad↑", eKeyType.special, "HID Gamecontroller/Joystick.\nNur für Welvonix IO Decoder!", "HID Gamecontroller/Joystick.\nWelvonix IO Decoder only!", 0xB9));
            // The four D-pad directions fill 0xB9–0xBC ahead of the gamepad buttons. They are
            // typed special, and their descriptions restrict them to one decoder device.
            HIDKeyMap.Add(0xBA, new HID_Key("DPad↓", "DPad↓", eKeyType.special, "HID Gamecontroller/Joystick.\nNur für Welvonix IO Decoder!", "HID Gamecontroller/Joystick.\nWelvonix IO Decoder only!", 0xBA));
            HIDKeyMap.Add(0xBB, new HID_Key("DPad←", "DPad←", eKeyType.special, "HID Gamecontroller/Joystick.\nNur für Welvonix IO Decoder!", "HID Gamecontroller/Joystick.\nWelvonix IO Decoder only!", 0xBB));
            HIDKeyMap.Add(0xBC, new HID_Key("DPad→", "DPad→", eKeyType.special, "HID Gamecontroller/Joystick.\nNur für Welvonix IO Decoder!", "HID Gamecontroller/Joystick.\nWelvonix IO Decoder only!", 0xBC));
            // The gamepad buttons fill 0xBD–0xDC, which is 32 entries. The button number equals
            // the byte minus 0xBD; for example, 0xC7 − 0xBD = 10, which gives GC10.
            HIDKeyMap.Add(0xBD, new HID_Key("GC00", "GC00", eKeyType.special, "HID Gamecontroller Button 00.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 00.\nWelvonix IO Decoder only!", 0xBD));
            HIDKeyMap.Add(0xBE, new HID_Key("GC01", "GC01", eKeyType.special, "HID Gamecontroller Button 01.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 01.\nWelvonix IO Decoder only!", 0xBE));
            HIDKeyMap.Add(0xBF, new HID_Key("GC02", "GC02", eKeyType.special, "HID Gamecontroller Button 02.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 02.\nWelvonix IO Decoder only!", 0xBF));
            HIDKeyMap.Add(0xC0, new HID_Key("GC03", "GC03", eKeyType.special, "HID Gamecontroller Button 03.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 03.\nWelvonix IO Decoder only!", 0xC0));
            HIDKeyMap.Add(0xC1, new HID_Key("GC04", "GC04", eKeyType.special, "HID Gamecontroller Button 04.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 04.\nWelvonix IO Decoder only!", 0xC1));
            HIDKeyMap.Add(0xC2, new HID_Key("GC05", "GC05", eKeyType.special, "HID Gamecontroller Button 05.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 05.\nWelvonix IO Decoder only!", 0xC2));
            HIDKeyMap.Add(0xC3, new HID_Key("GC06", "GC06", eKeyType.special, "HID Gamecontroller Button 06.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 06.\nWelvonix IO Decoder only!", 0xC3));
            HIDKeyMap.Add(0xC4, new HID_Key("GC07", "GC07", eKeyType.special, "HID Gamecontroller Button 07.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 07.\nWelvonix IO Decoder only!", 0xC4));
            HIDKeyMap.Add(0xC5, new HID_Key("GC08", "GC08", eKeyType.special, "HID Gamecontroller Button 08.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 08.\nWelvonix IO Decoder only!", 0xC5));
            HIDKeyMap.Add(0xC6, new HID_Key("GC09", "GC09", eKeyType.special, "HID Gamecontroller Button 09.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 09.\nWelvonix IO Decoder only!", 0xC6));
            HIDKeyMap.Add(0xC7, new HID_Key("GC10", "GC10", eKeyType.special, "HID Gamecontroller Button 10.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 10.\nWelvonix IO Decoder only!", 0xC7));
            HIDKeyMap.Add(0xC8, new HID_Key("GC11", "GC11", eKeyType.special, "HID Gamecontroller Button 11.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 11.\nWelvonix IO Decoder only!", 0xC8));
            HIDKeyMap.Add(0xC9, new HID_Key("GC12", "GC12", eKeyType.special, "HID Gamecontroller Button 12.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 12.\nWelvonix IO Decoder only!", 0xC9));
            HIDKeyMap.Add(0xCA, new HID_Key("GC13", "GC13", eKeyType.special, "HID Gamecontroller Button 13.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 13.\nWelvonix IO Decoder only!", 0xCA));
            HIDKeyMap.Add(0xCB, new HID_Key("GC14", "GC14", eKeyType.special, "HID Gamecontroller Button 14.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 14.\nWelvonix IO Decoder only!", 0xCB));
            HIDKeyMap.Add(0xCC, new HID_Key("GC15", "GC15", eKeyType.special, "HID Gamecontroller Button 15.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 15.\nWelvonix IO Decoder only!", 0xCC));
            HIDKeyMap.Add(0xCD, new HID_Key("GC16", "GC16", eKeyType.special, "HID Gamecontroller Button 16.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 16.\nWelvonix IO Decoder only!", 0xCD));
            HIDKeyMap.Add(0xCE, new HID_Key("GC17", "GC17", eKeyType.special, "HID Gamecontroller Button 17.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 17.\nWelvonix IO Decoder only!", 0xCE));
            HIDKeyMap.Add(0xCF, new HID_Key("GC18", "GC18", eKeyType.special, "HID Gamecontroller Button 18.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 18.\nWelvonix IO Decoder only!", 0xCF));
            HIDKeyMap.Add(0xD0, new HID_Key("GC19", "GC19", eKeyType.special, "HID Gamecontroller Button 19.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 19.\nWelvonix IO Decoder only!", 0xD0));
            HIDKeyMap.Add(0xD1, new HID_Key("GC20", "GC20", eKeyType.special, "HID Gamecontroller Button 20.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 20.\nWelvonix IO Decoder only!", 0xD1));
            HIDKeyMap.Add(0xD2, new HID_Key("GC21", "GC21", eKeyType.special, "HID Gamecontroller Button 21.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 21.\nWelvonix IO Decoder only!", 0xD2));
            HIDKeyMap.Add(0xD3, new HID_Key("GC22", "GC22", eKeyType.special, "HID Gamecontroller Button 22.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 22.\nWelvonix IO Decoder only!", 0xD3));
            HIDKeyMap.Add(0xD4, new HID_Key("GC23", "GC23", eKeyType.special, "HID Gamecontroller Button 23.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 23.\nWelvonix IO Decoder only!", 0xD4));
            HIDKeyMap.Add(0xD5, new HID_Key("GC24", "GC24", eKeyType.special, "HID Gamecontroller Button 24.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 24.\nWelvonix IO Decoder only!", 0xD5));
            HIDKeyMap.Add(0xD6, new HID_Key("GC25", "GC25", eKeyType.special, "HID Gamecontroller Button 25.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 25.\nWelvonix IO Decoder only!", 0xD6));
            HIDKeyMap.Add(0xD7, new HID_Key("GC26", "GC26", eKeyType.special, "HID Gamecontroller Button 26.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 26.\nWelvonix IO Decoder only!", 0xD7));
            HIDKeyMap.Add(0xD8, new HID_Key("GC27", "GC27", eKeyType.special, "HID Gamecontroller Button 27.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 27.\nWelvonix IO Decoder only!", 0xD8));
            HIDKeyMap.Add(0xD9, new HID_Key("GC28", "GC28", eKeyType.special, "HID Gamecontroller Button 28.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 28.\nWelvonix IO Decoder only!", 0xD9));
            HIDKeyMap.Add(0xDA, new HID_Key("GC29", "GC29", eKeyType.special, "HID Gamecontroller Button 29.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 29.\nWelvonix IO Decoder only!", 0xDA));
            HIDKeyMap.Add(0xDB, new HID_Key("GC30", "GC30", eKeyType.special, "HID Gamecontroller Button 30.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 30.\nWelvonix IO Decoder only!", 0xDB));
            HIDKeyMap.Add(0xDC, new HID_Key("GC31", "GC31", eKeyType.special, "HID Gamecontroller Button 31.\nNur für Welvonix IO Decoder!", "HID Gamecontroller Button 31.\nWelvonix IO Decoder only!", 0xDC));
            /// HID System Control
            HIDKeyMap.Add(0xDD, new HID_Key("Power", "Power", eKeyType.special, "HID System Control (Hotkey): System Power Down.\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID System Control (Hotkey): System Power Down.\n.Need to adjust device config if necessary!", 0xDD));
            // The system-control hotkeys Power, Sleep and Wake Up occupy 0xDD–0xDF directly before
            // the modifiers. Their descriptions note that the device configuration may need
            // adjusting.
            HIDKeyMap.Add(0xDE, new HID_Key("Sleep", "Sleep", eKeyType.special, "HID System Control (Hotkey): System Sleep Mode.\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID System Control (Hotkey): System Sleep Mode.\n.Need to adjust device config if necessary!", 0xDE));
            HIDKeyMap.Add(0xDF, new HID_Key("Wake Up", "Wake Up", eKeyType.special, "HID System Control (Hotkey): System Wake Up.\nBenötigt ggf. Anpassung der Gerätekonfiguration!", "HID System Control (Hotkey): System Wake Up.\n.Need to adjust device config if necessary!", 0xDF));
            /// Modifier
            HIDKeyMap.Add(0xE0, new HID_Key("Ctrl", "Strg", eKeyType.left, " ", " ", 0xE0));
            // The eight modifiers fill 0xE0–0xE7: Ctrl, Shift, Alt and Win on the left side first,
            // then the same four on the right. Both halves use identical caps, so the key type
            // left or right is the only field that tells the side.
            HIDKeyMap.Add(0xE1, new HID_Key("Shift", "Shift", eKeyType.left, " ", " ", 0xE1));
            HIDKeyMap.Add(0xE2, new HID_Key("Alt", "Alt", eKeyType.left, " ", " ", 0xE2));
            HIDKeyMap.Add(0xE3, new HID_Key("Win", "Win", eKeyType.left, " ", " ", 0xE3));
            HIDKeyMap.Add(0xE4, new HID_Key("Ctrl", "Strg", eKeyType.right, " ", " ", 0xE4));
            HIDKeyMap.Add(0xE5, new HID_Key("Shift", "Shift", eKeyType.right, " ", " ", 0xE5));
            HIDKeyMap.Add(0xE6, new HID_Key("Alt", "Alt", eKeyType.right, " ", " ", 0xE6));
            HIDKeyMap.Add(0xE7, new HID_Key("Win", "Win", eKeyType.right, " ", " ", 0xE7));
            /// Welvonix Special Keys
            /// Start at 0xE8
            HIDKeyMap.Add(0xE8, new HID_Key("BackLight", "BackLight", eKeyType.special, "Hintergrundbeleuchtung aktivieren/deaktivieren", "Enable/disable backlight", 0xE8));
            // The device functions fill 0xE8–0xF8. Backlight dimming, sensitivity, volume and
            // force feedback each come as a group of three: increase, decrease and step to the
            // next level. A battery query, standby and reconnect follow. 0xF9 and 0xFA stay
            // unassigned.
            HIDKeyMap.Add(0xE9, new HID_Key("Lock", "Lock", eKeyType.special, "Tastatursperre aktivieren/deaktivieren", "Enable/disable keyboard locking", 0xE9));
            HIDKeyMap.Add(0xEA, new HID_Key("Dim-", "Dim-", eKeyType.special, "Dimmung der Hintergrundbeleuchtung verringern", "Decrease backlight dimming", 0xEA));
            HIDKeyMap.Add(0xEB, new HID_Key("Dim+", "Dim+", eKeyType.special, "Dimmung der Hintergrundbeleuchtung vergrößern", "Increase backlight dimming", 0xEB));
            HIDKeyMap.Add(0xEC, new HID_Key("Dim↨", "Dim↨", eKeyType.special, "Nächste Dimmungsstufe der Hintergrundbeleuchtung einstellen", "Select next backlight dimming step", 0xEC));
            HIDKeyMap.Add(0xED, new HID_Key("Sen+", "Sen+", eKeyType.special, "Empfinglichkeit vergrößern", "Increase sensitivity", 0xED));
            HIDKeyMap.Add(0xEE, new HID_Key("Sen-", "Sen-", eKeyType.special, "Empfindlichkeit verringern", "Decrease sensitivity", 0xEE));
            HIDKeyMap.Add(0xEF, new HID_Key("Sen↨", "Sen↨", eKeyType.special, "Nächste Empfindlichkeitsstufe einstellen", "Select next sensitivity step", 0xEF));
            HIDKeyMap.Add(0xF0, new HID_Key("Vol+", "Vol+", eKeyType.special, "Lautstärke erhöhen", "Increase volume", 0xF0));
            HIDKeyMap.Add(0xF1, new HID_Key("Vol-", "Vol-", eKeyType.special, "Lautstärke verringern", "Decrease volume", 0xF1));
            HIDKeyMap.Add(0xF2, new HID_Key("Vol↨", "Vol↨", eKeyType.special, "Nächste Lautstärkestufe einstellen", "Select next volume step", 0xF2));
            HIDKeyMap.Add(0xF3, new HID_Key("For+", "For+", eKeyType.special, "Force-Feedback erhöhen", "Increase force feedback", 0xF3));
            HIDKeyMap.Add(0xF4, new HID_Key("For-", "For-", eKeyType.special, "Force-Feedback verringern", "Decrease force feedback", 0xF4));
            HIDKeyMap.Add(0xF5, new HID_Key("For↨", "For↨", eKeyType.special, "Nächste Force-Feedbackstufe einstellen", "Select next force feedback step", 0xF5));
            HIDKeyMap.Add(0xF6, new HID_Key("BAT", "BAT", eKeyType.special, "Akkuladezustand anzeigen", "Get battery state", 0xF6));
            HIDKeyMap.Add(0xF7, new HID_Key("SBY", "SBY", eKeyType.special, "Standby aktivieren", "Set standby mode", 0xF7));
            HIDKeyMap.Add(0xF8, new HID_Key("CON", "CON", eKeyType.special, "Verbindung starten", "Reconnect", 0xF8));
            /// Start at 0xFB
            HIDKeyMap.Add(0xFB, new HID_Key("MB M", "MB M", eKeyType.special, "Maustaste: Mitte", "Mouse Button: Middle", 0xFB));
            HIDKeyMap.Add(0xFC, new HID_Key("MB R", "MB R", eKeyType.special, "Maustaste: Rechts", "Mouse Button: Right", 0xFC));
            HIDKeyMap.Add(0xFD, new HID_Key("MB L", "MB L", eKeyType.special, "Maustaste: Links", "Mouse Button: Left", 0xFD));
            /// Start at 0xFE
            HIDKeyMap.Add(0xFE, new HID_Key("FN2", "FN2", eKeyType.special, "Aktiviere Tasten Ebene 2.\nTaste muss ebenfalls in Ebene 2 definiert sein!", "Activate keymap layer 2.\nThis key must also be defined in keymap layer 2!", 0xFE));
            HIDKeyMap.Add(0xFF, new HID_Key("FN1", "FN1", eKeyType.special, "Aktiviere Tasten Ebene 1.\nTaste muss ebenfalls in Ebene 1 definiert sein!", "Activate keymap layer 1.\nThis key must also be defined in keymap layer 1!", 0xFF));
        }

        /// <summary>
        /// Initialize converting table for HID and MS Windows keys
        /// </summary>
        private void Init_Win_HID_LookupTable()
        {
            // Each entry pairs a HID byte, added as the first value, with a Windows Keys value,
            // added as the second. ConvertToKey(Keys) searches by the second value through
            // TryGetValueByKey2, so this table is read from the Windows side.
            WinHIDLookupTable = new BiDirectionalDictionary<byte, Keys>(null, null);

            // The bytes 0x00–0x03 all pair with Keys.None. In the HID keyboard page, 0x01–0x03 are
            // error codes rather than keys, and they have no HIDKeyMap entry either, so none of
            // them leads to a described key.
            WinHIDLookupTable.Add(0x00, Keys.None);
            WinHIDLookupTable.Add(0x01, Keys.None);
            WinHIDLookupTable.Add(0x02, Keys.None);
            WinHIDLookupTable.Add(0x03, Keys.None);
            // Letters and digits pair in the same order as in HIDKeyMap. For example, 0x04 pairs
            // with Keys.A, and 0x27 pairs with Keys.D0, the main-row zero.
            WinHIDLookupTable.Add(0x04, Keys.A);
            WinHIDLookupTable.Add(0x05, Keys.B);
            WinHIDLookupTable.Add(0x06, Keys.C);
            WinHIDLookupTable.Add(0x07, Keys.D);
            WinHIDLookupTable.Add(0x08, Keys.E);
            WinHIDLookupTable.Add(0x09, Keys.F);
            WinHIDLookupTable.Add(0x0A, Keys.G);
            WinHIDLookupTable.Add(0x0B, Keys.H);
            WinHIDLookupTable.Add(0x0C, Keys.I);
            WinHIDLookupTable.Add(0x0D, Keys.J);
            WinHIDLookupTable.Add(0x0E, Keys.K);
            WinHIDLookupTable.Add(0x0F, Keys.L);
            WinHIDLookupTable.Add(0x10, Keys.M);
            WinHIDLookupTable.Add(0x11, Keys.N);
            WinHIDLookupTable.Add(0x12, Keys.O);
            WinHIDLookupTable.Add(0x13, Keys.P);
            WinHIDLookupTable.Add(0x14, Keys.Q);
            WinHIDLookupTable.Add(0x15, Keys.R);
            WinHIDLookupTable.Add(0x16, Keys.S);
            WinHIDLookupTable.Add(0x17, Keys.T);
            WinHIDLookupTable.Add(0x18, Keys.U);
            WinHIDLookupTable.Add(0x19, Keys.V);
            WinHIDLookupTable.Add(0x1A, Keys.W);
            WinHIDLookupTable.Add(0x1B, Keys.X);
            WinHIDLookupTable.Add(0x1C, Keys.Y);
            WinHIDLookupTable.Add(0x1D, Keys.Z);
            WinHIDLookupTable.Add(0x1E, Keys.D1);
            WinHIDLookupTable.Add(0x1F, Keys.D2);
            WinHIDLookupTable.Add(0x20, Keys.D3);
            WinHIDLookupTable.Add(0x21, Keys.D4);
            WinHIDLookupTable.Add(0x22, Keys.D5);
            WinHIDLookupTable.Add(0x23, Keys.D6);
            WinHIDLookupTable.Add(0x24, Keys.D7);
            WinHIDLookupTable.Add(0x25, Keys.D8);
            WinHIDLookupTable.Add(0x26, Keys.D9);
            WinHIDLookupTable.Add(0x27, Keys.D0);
            WinHIDLookupTable.Add(0x28, Keys.Return);
            WinHIDLookupTable.Add(0x29, Keys.Escape);
            WinHIDLookupTable.Add(0x2A, Keys.Back);
            WinHIDLookupTable.Add(0x2B, Keys.Tab);
            WinHIDLookupTable.Add(0x2C, Keys.Space);
            // The punctuation pairs follow the de-DE caps in HIDKeyMap, not the US caps. For
            // example, 0x2D, shown as ß there, pairs with OemOpenBrackets, the virtual key that a
            // German Windows layout gives that cap; likewise 0x2F (Ü) pairs with OemSemicolon.
            WinHIDLookupTable.Add(0x2D, Keys.OemOpenBrackets);
            WinHIDLookupTable.Add(0x2E, Keys.OemCloseBrackets);
            WinHIDLookupTable.Add(0x2F, Keys.OemSemicolon);
            WinHIDLookupTable.Add(0x30, Keys.Oemplus);
            // 0x31 and 0x32 both pair with OemQuestion, matching their shared # meaning in
            // HIDKeyMap. From this table alone, Keys.OemQuestion does not tell the two positions
            // apart.
            WinHIDLookupTable.Add(0x31, Keys.OemQuestion);
            WinHIDLookupTable.Add(0x32, Keys.OemQuestion);
            WinHIDLookupTable.Add(0x33, Keys.Oemtilde);
            WinHIDLookupTable.Add(0x34, Keys.OemQuotes);
            WinHIDLookupTable.Add(0x35, Keys.OemPipe);
            WinHIDLookupTable.Add(0x36, Keys.Oemcomma);
            WinHIDLookupTable.Add(0x37, Keys.OemPeriod);
            WinHIDLookupTable.Add(0x38, Keys.OemMinus);
            WinHIDLookupTable.Add(0x39, Keys.Capital);
            WinHIDLookupTable.Add(0x3A, Keys.F1);
            WinHIDLookupTable.Add(0x3B, Keys.F2);
            WinHIDLookupTable.Add(0x3C, Keys.F3);
            WinHIDLookupTable.Add(0x3D, Keys.F4);
            WinHIDLookupTable.Add(0x3E, Keys.F5);
            WinHIDLookupTable.Add(0x3F, Keys.F6);
            WinHIDLookupTable.Add(0x40, Keys.F7);
            WinHIDLookupTable.Add(0x41, Keys.F8);
            WinHIDLookupTable.Add(0x42, Keys.F9);
            WinHIDLookupTable.Add(0x43, Keys.F10);
            WinHIDLookupTable.Add(0x44, Keys.F11);
            WinHIDLookupTable.Add(0x45, Keys.F12);
            // The navigation block uses the Windows names: Snapshot for Print, Prior for Page Up
            // and Next for Page Down, matching the HIDKeyMap entries 0x46, 0x4B and 0x4E.
            WinHIDLookupTable.Add(0x46, Keys.Snapshot);
            WinHIDLookupTable.Add(0x47, Keys.Scroll);
            WinHIDLookupTable.Add(0x48, Keys.Pause);
            WinHIDLookupTable.Add(0x49, Keys.Insert);
            WinHIDLookupTable.Add(0x4A, Keys.Home);
            WinHIDLookupTable.Add(0x4B, Keys.Prior);
            WinHIDLookupTable.Add(0x4C, Keys.Delete);
            WinHIDLookupTable.Add(0x4D, Keys.End);
            WinHIDLookupTable.Add(0x4E, Keys.Next);
            WinHIDLookupTable.Add(0x4F, Keys.Right);
            WinHIDLookupTable.Add(0x50, Keys.Left);
            WinHIDLookupTable.Add(0x51, Keys.Down);
            WinHIDLookupTable.Add(0x52, Keys.Up);
            WinHIDLookupTable.Add(0x53, Keys.NumLock);
            // The keypad operators and digits pair with the dedicated NumPad and arithmetic Keys
            // values, so they stay separate from the main-row D0–D9 and OemMinus.
            WinHIDLookupTable.Add(0x54, Keys.Divide);
            WinHIDLookupTable.Add(0x55, Keys.Multiply);
            WinHIDLookupTable.Add(0x56, Keys.Subtract);
            WinHIDLookupTable.Add(0x57, Keys.Add);
            // Keypad Enter at 0x58 pairs with Keys.Return, the same value as the main Enter at
            // 0x28, because Windows Forms has no separate keypad-Enter value.
            WinHIDLookupTable.Add(0x58, Keys.Return);
            WinHIDLookupTable.Add(0x59, Keys.NumPad1);
            WinHIDLookupTable.Add(0x5A, Keys.NumPad2);
            WinHIDLookupTable.Add(0x5B, Keys.NumPad3);
            WinHIDLookupTable.Add(0x5C, Keys.NumPad4);
            WinHIDLookupTable.Add(0x5D, Keys.NumPad5);
            WinHIDLookupTable.Add(0x5E, Keys.NumPad6);
            WinHIDLookupTable.Add(0x5F, Keys.NumPad7);
            WinHIDLookupTable.Add(0x60, Keys.NumPad8);
            WinHIDLookupTable.Add(0x61, Keys.NumPad9);
            WinHIDLookupTable.Add(0x62, Keys.NumPad0);
            WinHIDLookupTable.Add(0x63, Keys.Decimal);
            // 0x64 pairs with OemBackslash and 0x65 with Apps. After 0x65 the table jumps to F13,
            // so 0x66, 0x67 and the international bytes have no Windows partner.
            WinHIDLookupTable.Add(0x64, Keys.OemBackslash);
            WinHIDLookupTable.Add(0x65, Keys.Apps);
            WinHIDLookupTable.Add(0x68, Keys.F13);
            WinHIDLookupTable.Add(0x69, Keys.F14);
            WinHIDLookupTable.Add(0x6A, Keys.F15);
            WinHIDLookupTable.Add(0x6B, Keys.F16);
            WinHIDLookupTable.Add(0x6C, Keys.F17);
            WinHIDLookupTable.Add(0x6D, Keys.F18);
            WinHIDLookupTable.Add(0x6E, Keys.F19);
            WinHIDLookupTable.Add(0x6F, Keys.F20);
            WinHIDLookupTable.Add(0x70, Keys.F21);
            WinHIDLookupTable.Add(0x71, Keys.F22);
            WinHIDLookupTable.Add(0x72, Keys.F23);
            WinHIDLookupTable.Add(0x73, Keys.F24);
            // Left and right Ctrl, Shift and Alt pair with the side-neutral ControlKey, ShiftKey
            // and Menu (Menu is the Windows name for Alt). Only the Win keys use side-specific
            // values, LWin and RWin. Windows Forms key values carrying a side, such as LShiftKey,
            // are not in this table, so converting them yields a default HID_Key.
            WinHIDLookupTable.Add(0xE0, Keys.ControlKey);
            WinHIDLookupTable.Add(0xE1, Keys.ShiftKey);
            WinHIDLookupTable.Add(0xE2, Keys.Menu);
            WinHIDLookupTable.Add(0xE3, Keys.LWin);
            WinHIDLookupTable.Add(0xE4, Keys.ControlKey);
            WinHIDLookupTable.Add(0xE5, Keys.ShiftKey);
            WinHIDLookupTable.Add(0xE6, Keys.Menu);
            WinHIDLookupTable.Add(0xE7, Keys.RWin);
        }

        /// <summary>
        /// Creates a new HID Keyboard Object
        /// </summary>
        public static HID_KeyCodes Instance
        {
            // Gives access to the shared object. The first read builds both tables; later reads
            // return the same object without rebuilding.
            get
            {
                // The object is created only while the field is still null. Once it is set,
                // Init_HID_Keymap and Init_Win_HID_LookupTable never run again.
                if (singeltonInstance == null)
                {
                    singeltonInstance = new HID_KeyCodes();
                }
                return singeltonInstance;
            }
        }
        
        /// <summary>
        /// CONSTRUCTOR - Initialize the keymap
        /// </summary>
        private HID_KeyCodes()
        {
            // Both tables must be filled before any ConvertToKey call. The Keys overload reads
            // WinHIDLookupTable and then HIDKeyMap, and both init methods assign their field anew
            // on each call.
            Init_HID_Keymap();
            Init_Win_HID_LookupTable();
        }


        /// <summary>
        /// Conversion of a transmitted HID-Byte representation to own internal representation
        /// </summary>
        /// <param name="KeyMapBytes">List of LocKeyBytes to convert to internal usage key representation (key byte!)</param>
        /// <returns>Key object</returns>
        public List<HID_Key> ConvertToKey(List<byte> KeyMapBytes)
        {
            /// Convert HID KeyCode Byte to internal used key byte
            List<HID_Key> ret = new List<HID_Key>();
            // Turns each byte into its HIDKeyMap entry, keeping input order and repeats. Bytes
            // without an entry are dropped, so the result can be shorter than the input. For
            // example, [0x04, 0x66, 0x05] gives the keys A and B, because 0x66 has no entry.
            try
            {
                // A null KeyMapBytes makes foreach throw a NullReferenceException, which the catch
                // below turns into a logged empty list. An empty input list returns an empty list
                // without logging.
                foreach (byte item in KeyMapBytes)
                {
                    HID_Key key;
                    // TryGetValue never throws for a byte key, so an unknown byte is skipped
                    // silently rather than causing an exception.
                    if(HIDKeyMap.TryGetValue(item, out key) == true)
                    {
                        ret.Add(key);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with this class's full type name as its source.
                Reporting.ExceptionReport.LogException(this.GetType().FullName.ToString(), false, ex);
                // On failure, a new empty list replaces any keys already collected, so the caller
                // never gets a partial conversion.
                return new List<HID_Key>();
            }
            return ret;
        }

        /// <summary>
        /// Conversion of a transmitted HID-Byte representation to own internal representation
        /// </summary>
        /// <param name="KeyMapByte">LocKeyByte to convert to internal used key representation (key byte!)</param>
        /// <returns>Key object</returns>
        public HID_Key ConvertToKey(byte KeyMapByte)
        {
            /// Convert HID KeyCode Byte to internal used key byte
            try
            {
                // Looks up one byte and returns its HIDKeyMap entry. Every byte from 0 to 255 is a
                // valid key for the dictionary, so only a byte without an entry, such as 0x66 or
                // 0xF9, takes the default path.
                HID_Key key;
                if (HIDKeyMap.TryGetValue(KeyMapByte, out key) == true)
                {
                    return key;
                }
                // A byte without an entry returns a new HID_Key built with its parameterless
                // constructor. Callers cannot tell it apart from a real key by reference, only by
                // its contents.
                return new HID_Key();
            }
            catch (Exception ex)
            {
                // The byte lookup itself cannot throw, so this handler only logs and returns a
                // default HID_Key if something unexpected fails inside the try block.
                Reporting.ExceptionReport.LogException(this.GetType().FullName.ToString(), false, ex);
                return new HID_Key();
            }
        }

        /// <summary>
        /// Conversion of a windows forms key to internal representation
        /// Use the bidirectional Win to HID key representation lookup table for this
        /// </summary>
        /// <param name="WindowsKey">Windows Key enum</param>
        /// <returns>Key object</returns>
        public HID_Key ConvertToKey(Keys WindowsKey)
        {
            try
            {
                // Two-step conversion: Keys to HID byte through WinHIDLookupTable, then HID byte
                // to description through HIDKeyMap. For example, Keys.NumPad1 gives 0x59, and 0x59
                // gives the keypad "1" entry.
                byte HID_Code = 0x00;

                // The lookup compares the whole Keys value. A value that also carries modifier
                // flags, such as Keys.A combined with Keys.Shift, is a different number from
                // Keys.A and finds no pair, so the method returns a default HID_Key.
                if (WinHIDLookupTable.TryGetValueByKey2(WindowsKey, out HID_Code) == true)
                {
                    HID_Key key;
                    // The second lookup can still fail for a paired byte without a HIDKeyMap
                    // entry, which is the case for 0x01–0x03 (paired with Keys.None). That case
                    // also falls through to the default result.
                    if (HIDKeyMap.TryGetValue(HID_Code, out key) == true)
                    {
                        return key;
                    }
                }
                // Reached both when the Windows key has no pair and when its paired byte is
                // missing from HIDKeyMap. Both cases give the same default HID_Key, so callers
                // cannot tell them apart.
                return new HID_Key();
            }
            catch (Exception ex)
            {
                // As in the other overloads, the failure is logged under this class's full type
                // name, and a default HID_Key is returned instead of passing the exception on.
                Reporting.ExceptionReport.LogException(this.GetType().FullName.ToString(), false, ex);
                return new HID_Key();
            }
        }
    }
}
