/*
 * Input device kinds an event can be attributed to; Keyboard is zero and the default.
 */
namespace AndroidCtrl.ADB.Device.Input
{
    public enum InputSource
    {
        Keyboard,

        Mouse,

        Joystick,

        TouchNavigation,

        Touchpad,

        Trackball,

        DPad,

        Stylus,

        Gamepad,

        Touchscreen
    }
}
