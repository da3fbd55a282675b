/*
 * Exercises the screen, display-setting, capture and input APIs of a client against the shared
 * device fixture. Each test picks a bridge mode (Binary or Socket) and one of the fixture's two
 * devices (Modern or Legacy). Results are checked through the client's own getters and also
 * through host files that the fixture's Local gives for device paths, such as the framebuffer,
 * saved captures and an input log. Tests that change device state, like rotation, brightness mode
 * or a stopped framework, restore it in a finally block, because tests in the "device" collection
 * share the same devices.
 */
using System.Buffers.Binary;
using System.Text;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.Input;
using AndroidCtrl.ADB.Device.Screen;

namespace AndroidCtrl.Tests
{
    /// <summary>Screen state and display settings, screenshot and recording, input.</summary>
    [Collection("device")]
    public sealed class DeviceScreenTests(DeviceFixture f)
    {
        [Fact]
        public void State_FollowsThePowerAndMenuKeys()
        {
            var screen = f.Client(BridgeMode.Binary, f.Modern).Device.Screen;
            Assert.True(screen.IsOn());
            Assert.False(screen.IsLocked());
            // CurrentFocus is called once per tuple member, so each call queries the device again;
            // with the screen on, the focused window is the launcher activity.
            Assert.Equal(("com.android.launcher3", "com.android.launcher3.Launcher"), (screen.CurrentFocus()!.Package, screen.CurrentFocus()!.Activity));

            // OnOff toggles the power state, so a single call turns the screen off, which also
            // locks it and leaves no focused window, hence the null at the end.
            Assert.True(screen.OnOff());
            Assert.False(screen.IsOn());
            Assert.True(screen.IsLocked());
            Assert.Null(screen.CurrentFocus());

            Assert.True(screen.UnlockWithPin("1234"));
            Assert.True(screen.IsOn());
            Assert.False(screen.IsLocked());
            // The PIN typed during unlock ends up in the device's text file, and EndsWith checks
            // that it was the last thing written there.
            Assert.EndsWith("1234", File.ReadAllText(f.Modern.Local("/data/system/text")));
        }

        [Fact]
        public void Settings_BrightnessRotationAndTimeout()
        {
            var client = f.Client(BridgeMode.Socket, f.Legacy);
            var screen = client.Device.Screen;
            try
            {
                // Brightness is set and then read back, so a value of 150 must survive the round
                // trip unchanged.
                Assert.True(screen.SetBrightness(150));
                Assert.Equal(150, screen.GetBrightness());
                Assert.True(screen.SetBrightnessMode(ScreenBrightnessMode.Auto));
                Assert.Equal(ScreenBrightnessMode.Auto, screen.GetBrightnessMode());
                // With the mode set to Auto, GetAutoBrightness is expected to report -1.
                Assert.Equal(-1, screen.GetAutoBrightness());
                Assert.True(screen.SetTimeout(30000));
                // The timeout is checked in the raw "power" dumpsys output, including the two
                // leading spaces of that line, rather than through a getter.
                Assert.Contains("  mScreenOffTimeoutSetting=30000", client.Device.Dumpsys.RawDump("power"));

                // Portrait gives 480x800. After the switch to manual Landscape, the unrestricted
                // size swaps to 800x480, and the restricted size is 48 rows shorter at 800x432.
                Assert.Equal((480u, 800u), (screen.UnrestrictedSize()!.Width, screen.UnrestrictedSize()!.Height));
                Assert.True(screen.SetRotationMode(ScreenRotationMode.Manually));
                Assert.True(screen.SetRotation(ScreenRotation.Landscape));
                Assert.Equal((ScreenRotationMode.Manually, ScreenRotation.Landscape), (screen.GetRotationMode(), screen.GetRotation()));
                Assert.Equal((800u, 480u), (screen.UnrestrictedSize()!.Width, screen.UnrestrictedSize()!.Height));
                Assert.Equal((800u, 432u), (screen.RestrictedSize()!.Width, screen.RestrictedSize()!.Height));
            }
            finally
            {
                // Rotation is restored while the mode is still manual, then auto rotation and
                // manual brightness are switched back so later tests start from the defaults.
                screen.SetRotation(ScreenRotation.Portrait);
                screen.SetRotationMode(ScreenRotationMode.Auto);
                screen.SetBrightnessMode(ScreenBrightnessMode.Manually);
            }
            // 256 lies outside the accepted brightness range and is rejected with
            // ArgumentOutOfRangeException rather than a false result.
            Assert.Throws<ArgumentOutOfRangeException>(() => screen.SetBrightness(256));
        }

        [Fact]
        public void Shot_SavesThePngOfTheFramebuffer()
        {
            var client = f.Client(BridgeMode.Binary, f.Legacy);
            // ShellCmdHRes returns the exit code, and 0 means the target folder exists before Shot
            // writes into it.
            Assert.Equal(0, client.ShellCmdHRes("mkdir -p /sdcard/Pictures/shots"));
            Assert.True(client.Device.Screen.Shot("/sdcard/Pictures/shots"));
            // The file saved under /sdcard is read from the host through /storage/emulated/0, and
            // Assert.Single requires exactly one Screenshot_*.png.
            var png = File.ReadAllBytes(Assert.Single(Directory.GetFiles(f.Legacy.Local("/storage/emulated/0/Pictures/shots"), "Screenshot_*.png")));
            Assert.Equal("\x89PNG\r\n\x1a\n", Encoding.Latin1.GetString(png, 0, 8));
            // The PNG signature takes the first 8 bytes, and the IHDR width and height follow as
            // big-endian 32-bit values at offsets 16 and 20, giving 480x800.
            Assert.Equal((480, 800), (BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20))));
        }

        [Theory]
        [InlineData(BridgeMode.Binary)]
        [InlineData(BridgeMode.Socket)]
        public void Shot_StreamsTheRawFramebuffer(BridgeMode mode)
        {
            using var raw = new MemoryStream();
            Assert.True(f.Client(mode, f.Modern).Device.Screen.Shot(raw, format: ScreenshotFormat.RAW));
            var bytes = raw.ToArray();
            // The RAW stream starts with a 16-byte header whose first three 32-bit fields are read
            // in host byte order: width 480, height 800, and 1. Everything after the header must
            // equal the framebuffer file byte for byte.
            Assert.Equal((480, 800, 1), (BitConverter.ToInt32(bytes, 0), BitConverter.ToInt32(bytes, 4), BitConverter.ToInt32(bytes, 8)));
            Assert.Equal(File.ReadAllBytes(f.Modern.Local("/dev/graphics/fb0")), bytes[16..]);
        }

        [Fact]
        public void Record_WritesAVideoOfTheScreen()
        {
            var screen = f.Client(BridgeMode.Socket, f.Modern).Device.Screen;
            Assert.True(screen.Record("/sdcard/record.mp4", "1", "320x480"));
            var video = File.ReadAllBytes(f.Modern.Local("/storage/emulated/0/record.mp4"));
            // 00 00 01 B3 is the MPEG sequence header start code. In the next three bytes, width
            // and height are packed as two 12-bit values: 320 = 0x140 and 480 = 0x1E0 pack into
            // 0x14, 0x01, 0xE0.
            Assert.Equal(new byte[] { 0, 0, 1, 0xB3 }, video[..4]);
            Assert.Equal((320, 480), ((video[4] << 4) | (video[5] >> 4), ((video[5] & 0xF) << 8) | video[6]));
            // A size that is not in WxH form makes Record return false instead of throwing.
            Assert.False(screen.Record("/sdcard/record.mp4", "1", "large"));
        }

        [Fact]
        public void Input_EventsReachTheDevice()
        {
            var client = f.Client(BridgeMode.Binary, f.Legacy);
            string log = f.Legacy.Local("/data/system/input.log");
            // Deleting the log first leaves only this test's six events in it.
            File.Delete(log);
            var input = client.Device.Input;
            Assert.True(input.Tap(10, 20));
            Assert.True(input.Swipe(1, 2, 3, 4, 150));
            Assert.True(input.KeyEvent(AKey.KeyHome, longPress: true));
            // The quote, dollar signs and backticks must reach the device literally, so Text has
            // to escape them from the device shell.
            Assert.True(input.Text("it's pa$$ `x` world"));
            using (var shell = client.GetShell()!)
            {
                Assert.True(shell.Start());
                shell.SendTap(InputSource.Touchscreen, 5, 6);
                shell.SendKeyEvent(InputSource.DPad, AKey.KeyDPadUp);
                shell.WriteLine("exit");
                // Waiting for exit ensures both shell commands have run and been logged before the
                // file is read.
                DeviceFixture.WaitUntil(() => shell.HasExited);
            }
            // Calls without a source log "default", and interactive-shell calls log the lowercase
            // source name. KeyHome is logged as key code 3 and DPadUp as 19.
            Assert.Equal(["default tap 10 20", "default swipe 1 2 3 4 150", "default keyevent --longpress 3", "default text it's pa$$ `x` world",
                "touchscreen tap 5 6", "dpad keyevent 19"], File.ReadAllLines(log));
        }

        [Fact]
        public void IsLocked_WithoutTheFrameworkIsFalse()
        {
            var client = f.Client(BridgeMode.Binary, f.Legacy);
            try
            {
                // stop halts the device framework. Without it, IsLocked and IsOn both report false
                // rather than failing.
                Assert.Equal(0, client.ShellCmdHRes("stop"));
                Assert.False(client.Device.Screen.IsLocked());
                Assert.False(client.Device.Screen.IsOn());
            }
            finally
            {
                // start runs even if an assert fails, so the framework is back for the check below
                // and for later tests.
                client.ShellCmdHRes("start");
            }
            Assert.True(client.Device.Screen.IsOn());
        }
    }
}
