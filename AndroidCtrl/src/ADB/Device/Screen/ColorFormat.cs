namespace AndroidCtrl.ADB.Device.Screen
{
    public enum ColorFormat
    {
        // RGB 565 format for colors, 16bpp
        BGR565 = 4,

        // RGBA 8888 format for colors, 32bpp
        BGRA8888 = 5,

        None = 0,

        // RGB 888 format for colors, 24bpp
        RGB888 = 3,

        // RGBA 8888 format for colors, 32bpp
        RGBA8888 = 1,

        // RGBX 8888 format for colors, 32bpp
        RGBX8888 = 2
    }
}
