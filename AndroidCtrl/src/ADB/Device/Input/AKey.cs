/*
 * Numeric key codes that can be sent to a device as key events. Members are declared in
 * alphabetical order of name rather than by value. Each member has an explicit code, so
 * declaration order has no effect on values, and a new key can go anywhere as long as its code is
 * set explicitly. Codes go above 255, up to 0x011D, so they do not fit in a byte; the underlying
 * type is the default int.
 */
using System.Diagnostics.CodeAnalysis;

namespace AndroidCtrl.ADB.Device.Input
{
    // https://developer.android.com/reference/android/view/KeyEvent.html
    public enum AKey
    {
        /// <summary>
        /// Digit keys run consecutively from 0x07 (7) here to 0x10 (16) at Key9, so digit d maps to
        /// 7 + d.
        /// </summary>
        Key0 = 0x07,

        Key1 = 0x08,

        Key2 = 0x09,

        Key3 = 0x0A,

        /// <summary>
        /// Listed among the digits only because of its name; its code 0xCE (206) has nothing to do
        /// with the digit range.
        /// </summary>
        Key3DMode = 0xCE,

        Key4 = 0x0B,

        Key5 = 0x0C,

        Key6 = 0x0D,

        Key7 = 0x0E,

        Key8 = 0x0F,

        Key9 = 0x10,

        /// <summary>
        /// Letter keys run consecutively from 0x1D (29) for A to 0x36 (54) for Z, so the nth
        /// letter, counted from zero, maps to 29 + n; for example KeyC is 29 + 2 = 31 = 0x1F.
        /// </summary>
        KeyA = 0x1D,

        /// <summary>
        /// 0x011C is 284, one of the codes that do not fit in a byte.
        /// </summary>
        KeyAllApps = 0x011C,

        KeyAltLeft = 0x39,

        KeyAltRight = 0x3A,

        KeyApostrophe = 0x4B,

        KeyAppSwitch = 0xBB,

        KeyAssist = 0xDB,

        KeyAt = 0x4D,

        KeyAVRInput = 0xB6,

        KeyAVRPower = 0xB5,

        KeyB = 0x1E,

        KeyBack = 0x04,

        KeyBackslash = 0x49,

        KeyBookmark = 0xAE,

        KeyBreak = 0x79,

        KeyBrightnessDown = 0xDC,

        KeyBrightnessUp = 0xDD,

        /// <summary>
        /// Numbered buttons span 0xBC (188) to 0xCB (203), so button n maps to 187 + n;
        /// alphabetical order puts KeyButton10 to KeyButton16 before KeyButton2.
        /// </summary>
        KeyButton1 = 0xBC,

        KeyButton10 = 0xC5,

        KeyButton11 = 0xC6,

        KeyButton12 = 0xC7,

        KeyButton13 = 0xC8,

        KeyButton14 = 0xC9,

        KeyButton15 = 0xCA,

        KeyButton16 = 0xCB,

        KeyButton2 = 0xBD,

        KeyButton3 = 0xBE,

        KeyButton4 = 0xBF,

        KeyButton5 = 0xC0,

        KeyButton6 = 0xC1,

        KeyButton7 = 0xC2,

        KeyButton8 = 0xC3,

        KeyButton9 = 0xC4,

        /// <summary>
        /// Lettered and named buttons form their own block, from 0x60 (96) for A up to 0x6E (110)
        /// for Mode, separate from the numbered buttons.
        /// </summary>
        KeyButtonA = 0x60,

        KeyButtonB = 0x61,

        KeyButtonC = 0x62,

        KeyButtonL1 = 0x66,

        KeyButtonL2 = 0x68,

        KeyButtonMode = 0x6E,

        KeyButtonR1 = 0x67,

        KeyButtonR2 = 0x69,

        KeyButtonSelect = 0x6D,

        KeyButtonStart = 0x6C,

        KeyButtonThumbL = 0x6A,

        KeyButtonThumbR = 0x6B,

        KeyButtonX = 0x63,

        KeyButtonY = 0x64,

        KeyButtonZ = 0x65,

        KeyC = 0x1F,

        KeyCalculator = 0xD2,

        KeyCalendar = 0xD0,

        KeyCall = 0x05,

        KeyCamera = 0x1B,

        KeyCapsLock = 0x73,

        KeyCaptions = 0xAF,

        KeyChannelDown = 0xA7,

        KeyChannelUp = 0xA6,

        KeyClear = 0x1C,

        KeyComma = 0x37,

        KeyContacts = 0xCF,

        /// <summary>
        /// Cut, Copy and Paste have consecutive codes 0x115, 0x116 and 0x117 (277 to 279), even
        /// though their names place them far apart.
        /// </summary>
        KeyCopy = 0x116,

        KeyCtrlLeft = 0x71,

        KeyCtrlRight = 0x72,

        KeyCut = 0x115,

        KeyD = 0x20,

        KeyDel = 0x43,

        KeyDPadCenter = 0x17,

        KeyDPadDown = 0x14,

        /// <summary>
        /// The four diagonal pad directions occupy 0x10C to 0x10F (268 to 271), away from the four
        /// straight directions at 0x13 to 0x16.
        /// </summary>
        KeyDPadDownLeft = 0x10D,

        KeyDPadDownRight = 0x10F,

        KeyDPadLeft = 0x15,

        KeyDPadRight = 0x16,

        KeyDPadUp = 0x13,

        KeyDPadUpLeft = 0x10C,

        KeyDPadUpRight = 0x10E,

        KeyDVR = 0xAD,

        KeyE = 0x21,

        KeyEisu = 0xD4,

        KeyEndCall = 0x06,

        KeyEnter = 0x42,

        KeyEnvelope = 0x41,

        KeyEquals = 0x46,

        KeyEscape = 0x6F,

        KeyExplorer = 0x40,

        KeyF = 0x22,

        /// <summary>
        /// Function keys run from 0x83 (131) for F1 to 0x8E (142) for F12, so Fn maps to 130 + n;
        /// name order places F10 to F12 before F2.
        /// </summary>
        KeyF1 = 0x83,

        KeyF10 = 0x8C,

        KeyF11 = 0x8D,

        KeyF12 = 0x8E,

        KeyF2 = 0x84,

        KeyF3 = 0x85,

        KeyF4 = 0x86,

        KeyF5 = 0x87,

        KeyF6 = 0x88,

        KeyF7 = 0x89,

        KeyF8 = 0x8A,

        KeyF9 = 0x8B,

        KeyFocus = 0x50,

        KeyForward = 0x7D,

        KeyForwardDel = 0x70,

        KeyFunction = 0x77,

        KeyG = 0x23,

        KeyGrave = 0x44,

        KeyGuide = 0xAC,

        KeyH = 0x24,

        KeyHeadsetHook = 0x4F,

        KeyHelp = 0x103,

        KeyHenkan = 0xD6,

        KeyHome = 0x03,

        KeyI = 0x25,

        KeyInfo = 0xA5,

        KeyInsert = 0x7C,

        KeyJ = 0x26,

        KeyK = 0x27,

        KeyKana = 0xDA,

        KeyKatakanaHiragana = 0xD7,

        KeyL = 0x28,

        KeyLanguageSwitch = 0xCC,

        KeyLastChannel = 0xE5,

        KeyLeftBracket = 0x47,

        KeyM = 0x29,

        KeyMannerMode = 0xCD,

        KeyMediaAudioTrack = 0xDE,

        KeyMediaClose = 0x80,

        KeyMediaEject = 0x81,

        KeyMediaFastForward = 0x5A,

        KeyMediaNext = 0x57,

        KeyMediaPause = 0x7F,

        KeyMediaPlay = 0x7E,

        KeyMediaPlayPause = 0x55,

        KeyMediaPrevious = 0x58,

        KeyMediaRecord = 0x82,

        KeyMediaRewind = 0x59,

        KeyMediaSkipBackward = 0x111,

        KeyMediaSkipForward = 0x110,

        KeyMediaStepBackward = 0x113,

        KeyMediaStepForward = 0x112,

        KeyMediaStop = 0x56,

        KeyMediaTopMenu = 0xE2,

        KeyMenu = 0x52,

        KeyMetaLeft = 0x75,

        KeyMetaRight = 0x76,

        KeyMinus = 0x45,

        KeyMoveEnd = 0x7B,

        KeyMoveHome = 0x7A,

        KeyMuhenkan = 0xD5,

        KeyMusic = 0xD1,

        KeyMute = 0x5B,

        KeyN = 0x2A,

        KeyNavigateIn = 0x106,

        KeyNavigateNext = 0x105,

        KeyNavigateOut = 0x107,

        KeyNavigatePrevious = 0x104,

        KeyNotification = 0x53,

        KeyNum = 0x4E,

        /// <summary>
        /// Number pad digits run from 0x90 (144) to 0x99 (153), so pad digit d maps to 144 + d; the
        /// pad operators follow from 0x9A.
        /// </summary>
        KeyNumPad0 = 0x90,

        KeyNumPad1 = 0x91,

        KeyNumPad2 = 0x92,

        KeyNumPad3 = 0x93,

        KeyNumPad4 = 0x94,

        KeyNumPad5 = 0x95,

        KeyNumPad6 = 0x96,

        KeyNumPad7 = 0x97,

        KeyNumPad8 = 0x98,

        KeyNumPad9 = 0x99,

        KeyNumPadAdd = 0x9D,

        KeyNumPadComma = 0x9F,

        KeyNumPadDivide = 0x9A,

        KeyNumPadDot = 0x9E,

        KeyNumPadEnter = 0xA0,

        KeyNumPadEquals = 0xA1,

        KeyNumPadLeftParen = 0xA2,

        KeyNumPadMultiply = 0x9B,

        KeyNumPadRightParen = 0xA3,

        KeyNumPadSubtract = 0x9C,

        KeyNumLock = 0x8F,

        KeyO = 0x2B,

        KeyP = 0x2C,

        KeyPageDown = 0x5D,

        KeyPageUp = 0x5C,

        KeyPairing = 0xE1,

        KeyPaste = 0x117,

        KeyPeriod = 0x38,

        KeyPictSymbols = 0x5E,

        KeyPlus = 0x51,

        KeyPound = 0x12,

        KeyPower = 0x1A,

        KeyProgBlue = 0xBA,

        KeyProgGreen = 0xB8,

        KeyProgRed = 0xB7,

        KeyProgYellow = 0xB9,

        KeyQ = 0x2D,

        KeyR = 0x2E,

        /// <summary>
        /// 0x011D (285) is the highest code in the enum.
        /// </summary>
        KeyRefresh = 0x011D,

        KeyRightBracket = 0x48,

        KeyRo = 0xD9,

        KeyS = 0x2F,

        KeyScrollLock = 0x74,

        KeySearch = 0x54,

        KeySemicolon = 0x4A,

        KeySettings = 0xB0,

        KeyShiftLeft = 0x3B,

        KeyShiftRight = 0x3C,

        KeySlash = 0x4C,

        KeySleep = 0xDF,

        /// <summary>
        /// 0x01 is the lowest nonzero code; KeyUnknown takes zero.
        /// </summary>
        KeySoftLeft = 0x01,

        KeySoftRight = 0x02,

        KeySoftSleep = 0x114,

        KeySpace = 0x3E,

        KeyStar = 0x11,

        KeySTBInput = 0xB4,

        KeySTBPower = 0xB3,

        KeyStem1 = 0x109,

        KeyStem2 = 0x10A,

        KeyStem3 = 0x10B,

        /// <summary>
        /// KeyStemPrimary is 0x108, and KeyStem1 to KeyStem3 follow at 0x109 to 0x10B.
        /// </summary>
        KeyStemPrimary = 0x108,

        KeySwitchCharset = 0x5F,

        KeySym = 0x3F,

        KeySysRQ = 0x78,

        KeySystemNavigationDown = 0x119,

        KeySystemNavigationLeft = 0x11A,

        KeySystemNavigationRight = 0x11B,

        /// <summary>
        /// The system navigation keys occupy 0x118 to 0x11B (280 to 283), in the order Up, Down,
        /// Left, Right.
        /// </summary>
        KeySystemNavigationUp = 0x118,

        KeyT = 0x30,

        KeyTab = 0x3D,

        KeyTv = 0xAA,

        KeyTvAntennaCable = 0xF2,

        KeyTvAudioDescription = 0xFC,

        KeyTvAudioDescriptionMixDown = 0xFE,

        KeyTvAudioDescriptionMixUp = 0xFD,

        KeyTvContentsMenu = 0x100,

        KeyTvDataService = 0xE6,

        KeyTvInput = 0xB2,

        KeyTvInputComponent1 = 0xF9,

        KeyTvInputComponent2 = 0xFA,

        KeyTvInputComposite1 = 0xF7,

        KeyTvInputComposite2 = 0xF8,

        KeyTvInputHDMI1 = 0xF3,

        KeyTvInputHDMI2 = 0xF4,

        KeyTvInputHDMI3 = 0xF5,

        KeyTvInputHDMI4 = 0xF6,

        KeyTvInputVGA1 = 0xFB,

        KeyTvMediaContextMenu = 0x101,

        KeyTvNetwork = 0xF1,

        KeyTvNumberEntry = 0xEA,

        KeyTvPower = 0xB1,

        KeyTvRadioService = 0xE8,

        KeyTvSatellite = 0xED,

        KeyTvSatelliteBS = 0xEE,

        KeyTvSatelliteCS = 0xEF,

        KeyTvSatelliteService = 0xF0,

        KeyTvTeletext = 0xE9,

        KeyTvTerrestrialAnalog = 0xEB,

        KeyTvTerrestrialDigital = 0xEC,

        KeyTvTimerProgramming = 0x102,

        KeyTvZoomMode = 0xFF,

        KeyU = 0x31,

        /// <summary>
        /// Zero, so default(AKey) and any uninitialized AKey field read as KeyUnknown.
        /// </summary>
        KeyUnknown = 0x00,

        KeyV = 0x32,

        KeyVoiceAssist = 0xE7,

        KeyVolumeDown = 0x19,

        KeyVolumeMute = 0xA4,

        KeyVolumeUp = 0x18,

        KeyW = 0x33,

        KeyWakeup = 0xE0,

        KeyWindow = 0xAB,

        KeyX = 0x34,

        KeyY = 0x35,

        KeyYen = 0xD8,

        KeyZ = 0x36,

        KeyZenkakuHankaku = 0xD3,

        KeyZoomIn = 0xA8,

        KeyZoomOut = 0xA9
    }
}
