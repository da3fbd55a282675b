using AndroidCtrl.ADB.Device.Input;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.ADB.Device.Settings;
using AndroidCtrl.Internal;
using AndroidCtrl.Tools;
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace AndroidCtrl.ADB.Device.Screen
{
    /// <summary>
    /// The device screen API.
    /// </summary>
    public sealed class Screen
    {
        private const RegexOptions ParseOptions = RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled;

        private readonly IADBClient _adb;

        internal Screen(IADBClient adb)
        {
            _adb = adb;
        }

        /// <summary>
        /// Gets the focused on package and/or activity of the device.
        /// </summary>
        /// <returns>Returns the informations as <see cref="ScreenFocus"/> or <see langword="null"/> if the informations could not obtained.</returns>
        public IScreenFocus? CurrentFocus()
        {
            string output = string.Join('\n', _adb.Device.Dumpsys.RawDump("window windows"));

            if (!string.IsNullOrEmpty(output))
            {
                GroupCollection items = Regex.Match(output, @"mCurrentFocus=Window\{.*?\s{1,}.*?\s{1,}(?<PACKAGE>.*?)(/(?<ACTIVITY>.*?))?\}", ParseOptions).Groups;

                if (!string.IsNullOrEmpty(items["PACKAGE"].Value))
                {
                    return new ScreenFocus(items["PACKAGE"].Value, items["ACTIVITY"].Value);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the auto display brightness value.
        /// </summary>
        /// <returns>Returns auto display brightness value as <see cref="int"/> or, if the operations fail, <c>-1</c>.</returns>
        public int GetAutoBrightness()
        {
            return int.TryParse(_adb.Device.Settings.Get(SettingsNamespace.System, "screen_auto_brightness", false), out int value) ? value : -1;
        }

        /// <summary>
        /// Gets the current display brightness value.
        /// </summary>
        /// <returns>Returns current display brightness value as <see cref="int"/> or, if the operations fail, <c>-1</c>.</returns>
        public int GetBrightness()
        {
            return int.TryParse(_adb.Device.Settings.Get(SettingsNamespace.System, "screen_brightness", false), out int value) ? value : -1;
        }

        /// <summary>
        /// Gets the current display brightness mode.
        /// </summary>
        /// <returns>Returns the current <see cref="ScreenBrightnessMode"/>.</returns>
        public ScreenBrightnessMode GetBrightnessMode()
        {
            return int.TryParse(_adb.Device.Settings.Get(SettingsNamespace.System, "screen_brightness_mode", false), out int value)
                ? value switch
                {
                    0 => ScreenBrightnessMode.Manually,
                    1 => ScreenBrightnessMode.Auto,
                    _ => ScreenBrightnessMode.None,
                }
                : ScreenBrightnessMode.None;
        }

        /// <summary>
        /// Gets the current framebuffer of the device.
        /// </summary>
        /// <returns>New <see cref="IFramebuffer"/> instance or <see langword="null"/> if the operation failes.</returns>
        public IFramebuffer? GetFramebuffer()
        {
            if (_adb.LastState is not DeviceState.Device and not DeviceState.Recovery)
            {
                return null;
            }
            return new Framebuffer(_adb);
        }

        /// <summary>
        /// Gets the status of rotation of the device screen when <see cref="ScreenRotationMode.Manually"/>.
        /// </summary>
        /// <returns>Returns the current <see cref="ScreenRotation"/>.</returns>
        public ScreenRotation GetRotation()
        {
            return int.TryParse(_adb.Device.Settings.Get(SettingsNamespace.System, "user_rotation", false), out int value)
                ? value switch
                {
                    0 => ScreenRotation.Portrait,
                    1 => ScreenRotation.Landscape,
                    2 => ScreenRotation.PortraitReversed,
                    3 => ScreenRotation.LandscapeReversed,
                    _ => ScreenRotation.None,
                }
                : ScreenRotation.None;
        }

        /// <summary>
        /// Gets the system display rotation mode.
        /// </summary>
        /// <returns>Returns the current <see cref="ScreenRotationMode"/>.</returns>
        public ScreenRotationMode GetRotationMode()
        {
            return int.TryParse(_adb.Device.Settings.Get(SettingsNamespace.System, "accelerometer_rotation", false), out int value)
                ? value switch
                {
                    0 => ScreenRotationMode.Manually,
                    1 => ScreenRotationMode.Auto,
                    _ => ScreenRotationMode.None,
                }
                : ScreenRotationMode.None;
        }

        /// <summary>
        /// Determines whether the device screen is turned on.
        /// </summary>
        /// <returns><see langword="true"/> if the device screen is turned on; otherwise, <see langword="false"/>.</returns>
        public bool IsOn()
        {
            string output = string.Join('\n', _adb.Device.Dumpsys.RawDump("window policy"));

            return !string.IsNullOrEmpty(output)
                && ToolBox.ParseBool(Regex.Match(output, "mScreenOn(Fully)?=(?<STATE>(true|false))", ParseOptions).Groups["STATE"].Value);
        }

        /// <inheritdoc cref="IsOn"/>
        public async Task<bool> IsOnAsync()
        {
            string output = string.Join('\n', await _adb.Device.Dumpsys.RawDumpAsync("window policy").ConfigureAwait(false));

            return !string.IsNullOrEmpty(output)
                && ToolBox.ParseBool(Regex.Match(output, "mScreenOn(Fully)?=(?<STATE>(true|false))", ParseOptions).Groups["STATE"].Value);
        }

        /// <summary>
        /// Determines whether the device screen is locked.
        /// </summary>
        /// <returns><see langword="true"/> if the device screen is locked; otherwise, <see langword="false"/>.</returns>
        public bool IsLocked()
        {
            string output = string.Join('\n', _adb.Device.Dumpsys.RawDump("power"));

            return !string.IsNullOrEmpty(output)
                && int.TryParse(Regex.Match(output, "mUserActivityTimeoutOverrideFromWindowManager?=(?<STATE>([-0-9]*))", ParseOptions).Groups["STATE"].Value, out int timeout) && timeout != -1;
        }

        /// <inheritdoc cref="IsLocked"/>
        public async Task<bool> IsLockedAsync()
        {
            string output = string.Join('\n', await _adb.Device.Dumpsys.RawDumpAsync("power").ConfigureAwait(false));

            return !string.IsNullOrEmpty(output)
                && int.TryParse(Regex.Match(output, "mUserActivityTimeoutOverrideFromWindowManager?=(?<STATE>([-0-9]*))", ParseOptions).Groups["STATE"].Value, out int timeout) && timeout != -1;
        }

        /// <summary>
        /// Press the physical Power button.
        /// </summary>
        public bool OnOff() => _adb.Device.Input.KeyEvent(AKey.KeyPower, false);

        /// <inheritdoc cref="OnOff"/>
        public Task<bool> OnOffAsync() => _adb.Device.Input.KeyEventAsync(AKey.KeyPower, false);

        /// <summary>
        /// Record the device screen.<br/>
        /// <b>The operation is accepted in form of an exception.</b>
        /// </summary>
        /// <param name="remotePath">The remote path where the recoding should saved.</param>
        /// <param name="timeLimit">The time limit of recording (Max: 180 seconds = 3 minutes).</param>
        /// <param name="size">
        /// The recording size in pixel.<br/>Format: [Width]x[Height]
        /// </param>
        /// <param name="rotate"><see langword="true"/> to pass the rotate option to the recording.</param>
        /// <returns><see langword="true"/> if the operation was successful; otherwise, <see langword="false"/>.</returns>
        public bool Record(string remotePath, string timeLimit = "180", string size = "1280x720", bool rotate = false)
        {
            if (string.IsNullOrEmpty(remotePath))
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(remotePath), typeof(string));
            }

            return _adb.ShellCmdHRes($"screenrecord --time-limit {QuoteArgument(timeLimit)} --size {QuoteArgument(size)}{(rotate ? " --rotate" : string.Empty)} {UPath.AdjustFile(remotePath)}") == 0;
        }

        /// <inheritdoc cref="Record(string, string, string, bool)"/>
        public async Task<bool> RecordAsync(string remotePath, string timeLimit = "180", string size = "1280x720", bool rotate = false)
        {
            if (string.IsNullOrEmpty(remotePath))
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(remotePath), typeof(string));
            }

            return await _adb.ShellCmdHResAsync($"screenrecord --time-limit {QuoteArgument(timeLimit)} --size {QuoteArgument(size)}{(rotate ? " --rotate" : string.Empty)} {UPath.AdjustFile(remotePath)}").ConfigureAwait(false) == 0;
        }

        /// <summary>
        /// Get the restricted screen size.<br/>
        /// This represents the emulated resolution. <br/>
        /// <b>This is usually the resolution the device was designed for.</b>
        /// </summary>
        /// <returns>The restricted screen size as <see cref="IScreenDimension"/> or <see langword="null"/>, if the operation failed.</returns>
        public IScreenDimension? RestrictedSize()
        {
            string output = string.Join('\n', _adb.Device.Dumpsys.RawDump("window policy"));

            if (!string.IsNullOrEmpty(output))
            {
                GroupCollection collection = Regex.Match(output, @"mRestrictedScreen=\(.*?\)\s{1,}(?<WIDTH>[0-9]{1,})x(?<HEIGHT>[0-9]{1,})", ParseOptions).Groups;

                if (uint.TryParse(collection["WIDTH"].Value, out uint width) &&
                    uint.TryParse(collection["HEIGHT"].Value, out uint height))
                {
                    return new ScreenDimension(width, height);
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the device screen brightness.
        /// </summary>
        /// <param name="brightness">The brightness value in range from <c>0 to 255</c>.</param>
        /// <returns><see langword="true"/> if the operation was successful; otherwise, <see langword="false"/>.</returns>
        /// <exception cref="ArgumentOutOfRangeException">The value is out of range (0 - 255).</exception>
        public bool SetBrightness(int brightness)
        {
            if (brightness < 0 || brightness > 255)
            {
                throw ExFactory.ArgumentOutOfRange(nameof(brightness), brightness, "0 - 255");
            }

            return _adb.Device.Settings.Set(SettingsNamespace.System, "screen_brightness", brightness.ToString(NumberFormatInfo.InvariantInfo));
        }

        /// <summary>
        /// Sets the device screen brightness mode.
        /// </summary>
        /// <param name="mode">
        /// The mode for the display brightness:<br/>
        /// <see cref="ScreenBrightnessMode.Manually"/> to turn on manually.<br/>
        /// <see cref="ScreenBrightnessMode.Auto"/> to turn on automatically.
        /// </param>
        /// <returns><see langword="true"/> if the operation was successful; otherwise, <see langword="false"/>.</returns>
        /// <exception cref="ArgumentException">The provided value is no valid option.</exception>
        public bool SetBrightnessMode(ScreenBrightnessMode mode)
        {
            if (mode is ScreenBrightnessMode.None)
            {
                throw ExFactory.Argument(nameof(mode), $"The provided {ScreenBrightnessMode.None} is no valid value.");
            }

            return _adb.Device.Settings.Set(SettingsNamespace.System, "screen_brightness_mode", ((int)mode).ToString(NumberFormatInfo.InvariantInfo));
        }

        /// <summary>
        /// Sets the orientation for the device screen when <see cref="ScreenRotationMode.Manually"/>.
        /// </summary>
        /// <param name="rotation">
        /// The orientation for display:<br/>
        /// <see cref="ScreenRotation.Portrait"/> (Top to bottom) portrait mode.<br/>
        /// <see cref="ScreenRotation.Landscape"/> (Left to right) landscape mode.<br/>
        /// <see cref="ScreenRotation.PortraitReversed"/> (Bottom to top) reverse portrait mode.<br/>
        /// <see cref="ScreenRotation.LandscapeReversed"/> (Right to left) reverse landscape mode.
        /// </param>
        /// <returns><see langword="true"/> if the operation was successful; otherwise, <see langword="false"/>.</returns>
        /// <exception cref="ArgumentException">The provided value is no valid option.</exception>
        public bool SetRotation(ScreenRotation rotation)
        {
            if (rotation is ScreenRotation.None)
            {
                throw ExFactory.Argument(nameof(rotation), $"The provided {ScreenRotation.None} is no valid value.");
            }

            return _adb.Device.Settings.Set(SettingsNamespace.System, "user_rotation", ((int)rotation).ToString(NumberFormatInfo.InvariantInfo));
        }

        /// <summary>
        /// Sets the display rotation mode on or off.
        /// </summary>
        /// <param name="mode">
        /// The mode for screen rotation:<br/>
        /// <see cref="ScreenRotationMode.Manually"/> to turn off automatically.<br/>
        /// <see cref="ScreenRotationMode.Auto"/> to turn on automatically.
        /// </param>
        /// <returns><see langword="true"/> if the operation was successful; otherwise, <see langword="false"/>.</returns>
        /// <exception cref="ArgumentException">The provided value is no valid option.</exception>
        public bool SetRotationMode(ScreenRotationMode mode)
        {
            if (mode is ScreenRotationMode.None)
            {
                throw ExFactory.Argument(nameof(mode), $"The provided {ScreenRotationMode.None} is no valid value.");
            }

            return _adb.Device.Settings.Set(SettingsNamespace.System, "accelerometer_rotation", ((int)mode).ToString(NumberFormatInfo.InvariantInfo));
        }

        /// <summary>
        /// Sets how long the timeout will be before turning off screen when user has not interacted with the device.
        /// </summary>
        /// <param name="length">The new value in milliseconds.</param>
        /// <returns><see langword="true"/> if the operation was successful; otherwise, <see langword="false"/>.</returns>
        /// <exception cref="ArgumentOutOfRangeException">The timeout length must be 0 or higher.</exception>
        public bool SetTimeout(int length)
        {
            if (length < 0)
            {
                throw ExFactory.ArgumentOutOfRange(nameof(length), length, "Timeout length must be 0 or higher");
            }

            return _adb.Device.Settings.Set(SettingsNamespace.System, "screen_off_timeout", length.ToString(NumberFormatInfo.InvariantInfo));
        }

        /// <summary>
        /// A screenshot will be captured and saved to the provided remote directory.<br/>
        /// <b>The operation is accepted in form of an exception.</b>
        /// </summary>
        /// <param name="remoteDirectory">The remote path of the directory where the capture will be saved.</param>
        /// <param name="displayID">The display id of the device.</param>
        /// <param name="format">The format of the image being returned.</param>
        /// <returns><see langword="true"/> if the operation was successful; otherwise, <see langword="false"/>.</returns>
        public bool Shot(string remoteDirectory, int displayID = 0, ScreenshotFormat format = ScreenshotFormat.PNG)
        {
            if (string.IsNullOrEmpty(remoteDirectory))
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(remoteDirectory), typeof(string));
            }

            return _adb.ShellCmdHRes($"screencap {(format is ScreenshotFormat.PNG ? "-p " : string.Empty)}-d {displayID.ToString(NumberFormatInfo.InvariantInfo)} {UPath.AdjustFile(UPath.AdjustDirectory(remoteDirectory) + "Screenshot_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss", CultureInfo.InvariantCulture) + (format is ScreenshotFormat.PNG ? ".png" : ".raw"))}") == 0;
        }

        /// <summary>
        /// The screenshot is captured and written into to the given stream.<br/>
        /// <b>The operation is accepted in form of an exception.</b>
        /// </summary>
        /// <param name="stream">The stream where the capture will be written to.</param>
        /// <param name="displayID">The display id of the device.</param>
        /// <param name="format">The format of the image being returned.</param>
        /// <returns><see langword="true"/> if the operation was successful; otherwise, <see langword="false"/>.</returns>
        public bool Shot(Stream stream, int displayID = 0, ScreenshotFormat format = ScreenshotFormat.PNG)
        {
            if (stream is null)
            {
                throw ExFactory.ArgumentNull(nameof(stream), typeof(Stream));
            }

            using IChannel? ch = _adb.GetChannel();

            if (ch is not null && ch.Open("exec:screencap", format is ScreenshotFormat.PNG ? "-p" : null, "-d", displayID.ToString(NumberFormatInfo.InvariantInfo)))
            {
                int length;
                Span<byte> buffer = new byte[SyncStream.MaxChunkLength];

                while ((length = ch.Read(buffer)) > 0)
                {
                    stream.Write(buffer.Slice(0, length));
                }

                return true;
            }

            return false;
        }

        /// <inheritdoc cref="Shot(string, int, ScreenshotFormat)"/>
        public async Task<bool> ShotAsync(string remoteDirectory, int displayID = 0, ScreenshotFormat format = ScreenshotFormat.PNG)
        {
            if (string.IsNullOrEmpty(remoteDirectory))
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(remoteDirectory), typeof(string));
            }

            return await _adb.ShellCmdHResAsync($"screencap {(format is ScreenshotFormat.PNG ? "-p " : string.Empty)}-d {displayID.ToString(NumberFormatInfo.InvariantInfo)} {UPath.AdjustFile(UPath.AdjustDirectory(remoteDirectory) + "Screenshot_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss", CultureInfo.InvariantCulture) + (format is ScreenshotFormat.PNG ? ".png" : ".raw"))}").ConfigureAwait(false) == 0;
        }

        /// <inheritdoc cref="Shot(Stream, int, ScreenshotFormat)"/>
        public async Task<bool> ShotAsync(Stream stream, int displayID = 0, ScreenshotFormat format = ScreenshotFormat.PNG)
        {
            if (stream is null)
            {
                throw ExFactory.ArgumentNull(nameof(stream), typeof(Stream));
            }

            using IChannel? ch = _adb.GetChannel();

            if (ch is not null &&
                await ch.OpenAsync("exec:screencap", format is ScreenshotFormat.PNG ? "-p" : null, "-d", displayID.ToString(NumberFormatInfo.InvariantInfo)).ConfigureAwait(false))
            {
                int length;
                Memory<byte> buffer = new byte[SyncStream.MaxChunkLength];

                while ((length = await ch.ReadAsync(buffer).ConfigureAwait(false)) > 0)
                {
                    await stream.WriteAsync(buffer.Slice(0, length)).ConfigureAwait(false);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Input a drag action from given coordinates "(x1, y1)" to given coordinates "(x2, y2)" in milliseconds.
        /// </summary>
        /// <param name="x1">The start X coordinate.</param>
        /// <param name="y1">The start Y coordinate.</param>
        /// <param name="x2">The end X coordinate.</param>
        /// <param name="y2">The end Y coordinate.</param>
        /// <param name="duration">The duration in milliseconds.</param>
        /// <returns><see langword="true"/> if the operation was successful; otherwise, <see langword="false"/>.</returns>
        public bool Swipe(int x1, int y1, int x2, int y2, int duration = 0) => _adb.Device.Input.Swipe(x1, y1, x2, y2, duration);

        /// <inheritdoc cref="Swipe(int, int, int, int, int)"/>
        public Task<bool> SwipeAsync(int x1, int y1, int x2, int y2, int duration = 0) => _adb.Device.Input.SwipeAsync(x1, y1, x2, y2, duration);

        /// <summary>
        /// Input tap action.
        /// </summary>
        /// <param name="x">The X coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <returns><see langword="true"/> if the operation was successful; otherwise, <see langword="false"/>.</returns>
        public bool Tap(int x, int y) => _adb.Device.Input.Tap(x, y);

        /// <inheritdoc cref="Tap(int, int)"/>
        public Task<bool> TapAsync(int x, int y) => _adb.Device.Input.TapAsync(x, y);

        /// <summary>
        /// Unlock the device screen if it's locked.
        /// </summary>
        /// <returns><see langword="true"/> if the operation was successful; otherwise, <see langword="false"/>.</returns>
        public bool Unlock()
        {
            if (!IsOn())
            {
                OnOff();
            }

            return !IsLocked() || _adb.Device.Input.KeyEvent(AKey.KeyMenu, false);
        }

        /// <inheritdoc cref="Unlock"/>
        public async Task<bool> UnlockAsync()
        {
            if (await IsOnAsync().ConfigureAwait(false) is false)
            {
                await OnOffAsync().ConfigureAwait(false);
            }

            return await IsLockedAsync().ConfigureAwait(false) is false || await _adb.Device.Input.KeyEventAsync(AKey.KeyMenu, false).ConfigureAwait(false);
        }

        /// <summary>
        /// Unlock the device screen with using the given pin.
        /// </summary>
        /// <param name="pin">The pin that will be sent.</param>
        /// <returns><see langword="true"/> if the operation was successful; otherwise, <see langword="false"/>.</returns>
        /// <exception cref="ArgumentNullException">If the provided value is <see langword="null"/>.</exception>
        public bool UnlockWithPin(string pin)
        {
            if (string.IsNullOrEmpty(pin))
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(pin), typeof(string));
            }

            return Unlock() && _adb.Device.Input.Text(pin);
        }

        /// <inheritdoc cref="UnlockWithPin(string)"/>
        public async Task<bool> UnlockWithPinAsync(string pin)
        {
            if (string.IsNullOrEmpty(pin))
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(pin), typeof(string));
            }

            bool result = await UnlockAsync().ConfigureAwait(false);

            if (result)
            {
                result = await _adb.Device.Input.TextAsync(pin).ConfigureAwait(false);
            }

            return result;
        }

        /// <summary>
        /// Get the unrestricted screen size.<br/>
        /// This represents the actual resolution.<br/>
        /// <b>Should it be lower than <see cref="RestrictedSize"/>, then the device was probably rooted.</b>
        /// </summary>
        /// <returns>The unrestricted screen size as <see cref="IScreenDimension"/> or <see langword="null"/>, if the operation failed.</returns>
        public IScreenDimension? UnrestrictedSize()
        {
            string output = string.Join('\n', _adb.Device.Dumpsys.RawDump("window policy"));

            if (!string.IsNullOrEmpty(output))
            {
                GroupCollection collection = Regex.Match(output, @"mUnrestrictedScreen=\(.*?\)\s{1,}(?<WIDTH>[0-9]{1,})x(?<HEIGHT>[0-9]{1,})", ParseOptions).Groups;

                if (uint.TryParse(collection["WIDTH"].Value, out uint width) &&
                    uint.TryParse(collection["HEIGHT"].Value, out uint height))
                {
                    return new ScreenDimension(width, height);
                }
            }

            return null;
        }

        private static string QuoteArgument(string? value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }
    }
}
