using System;
using System.Threading.Tasks;
using AndroidCtrl.Internal;
using AndroidCtrl.Tools;

namespace AndroidCtrl.ADB.Device.Input
{
    /// <summary>
    ///     Sends one-shot input events with the device's <c>input</c> command.
    /// </summary>
    /// <seealso cref="InputExtensions" />
    public sealed class Input
    {
        #region Fields

        private readonly IADBClient _adb;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Input"/> class.
        /// </summary>
        /// <param name="adb">The adb.</param>
        internal Input(IADBClient adb)
        {
            _adb = adb;
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        ///     Sends a key event: <c>input keyevent [--longpress] &lt;code&gt;</c>.
        /// </summary>
        /// <param name="key">The key's code.</param>
        /// <param name="longPress">Indicates whether this is a long press.</param>
        /// <returns><see langword="true"/> if the operation was successful; otherwise, <see langword="false"/>.</returns>
        public bool KeyEvent(AKey key, bool longPress = false) => _adb.ShellCmdHRes(KeyEventCmd(key, longPress)) == 0;

        /// <inheritdoc cref="KeyEvent(AKey, bool)"/>
        public async Task<bool> KeyEventAsync(AKey key, bool longPress = false) => await _adb.ShellCmdHResAsync(KeyEventCmd(key, longPress)).ConfigureAwait(false) == 0;

        /// <summary>
        ///     Sends a swipe from "(x1, y1)" to "(x2, y2)": <c>input swipe x1 y1 x2 y2 [duration]</c>.
        /// </summary>
        /// <param name="x1">The start X coordinate.</param>
        /// <param name="y1">The start Y coordinate.</param>
        /// <param name="x2">The end X coordinate.</param>
        /// <param name="y2">The end Y coordinate.</param>
        /// <param name="duration">The duration in milliseconds; 0 for the default.</param>
        /// <returns><see langword="true"/> if the operation was successful; otherwise, <see langword="false"/>.</returns>
        public bool Swipe(int x1, int y1, int x2, int y2, int duration = 0) => _adb.ShellCmdHRes(SwipeCmd(x1, y1, x2, y2, duration)) == 0;

        /// <inheritdoc cref="Swipe(int, int, int, int, int)"/>
        public async Task<bool> SwipeAsync(int x1, int y1, int x2, int y2, int duration = 0) => await _adb.ShellCmdHResAsync(SwipeCmd(x1, y1, x2, y2, duration)).ConfigureAwait(false) == 0;

        /// <summary>
        ///     Sends a tap: <c>input tap x y</c>.
        /// </summary>
        /// <param name="x">The X coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <returns><see langword="true"/> if the operation was successful; otherwise, <see langword="false"/>.</returns>
        public bool Tap(int x, int y) => _adb.ShellCmdHRes(FormattableString.Invariant($"input tap {x} {y}")) == 0;

        /// <inheritdoc cref="Tap(int, int)"/>
        public async Task<bool> TapAsync(int x, int y) => await _adb.ShellCmdHResAsync(FormattableString.Invariant($"input tap {x} {y}")).ConfigureAwait(false) == 0;

        /// <summary>
        ///     Sends a text: <c>input text 'text'</c>.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns><see langword="true"/> if the operation was successful; otherwise, <see langword="false"/>.</returns>
        /// <exception cref="ArgumentNullException"> <paramref name="text" /> is <see langword="null" />. </exception>
        public bool Text(string text) => _adb.ShellCmdHRes(TextCmd(text)) == 0;

        /// <inheritdoc cref="Text(string)"/>
        public async Task<bool> TextAsync(string text) => await _adb.ShellCmdHResAsync(TextCmd(text)).ConfigureAwait(false) == 0;

        #endregion Public methods

        #region Private methods

        private static string KeyEventCmd(AKey key, bool longPress) =>
            FormattableString.Invariant($"input keyevent {(longPress ? "--longpress " : string.Empty)}{(int)key}");

        private static string SwipeCmd(int x1, int y1, int x2, int y2, int duration) =>
            FormattableString.Invariant($"input swipe {x1} {y1} {x2} {y2}{(duration > 0 ? FormattableString.Invariant($" {duration}") : string.Empty)}");

        private static string TextCmd(string text) =>
            "input text " + ToolBox.Quote(text ?? throw ExFactory.ArgumentNull(nameof(text), typeof(string)), noEscape: false);

        #endregion Private methods
    }
}
