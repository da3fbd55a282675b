namespace AndroidCtrl.ADB.Device.Screen
{
    public enum ColorSpace
    {
        None,

        // sRGB is a standard RGB color space that we use to standarize the representation 
        // of colors across different devices. It is usually used in monitors, printers, and the
        // World Wide Web.
        sRGB,

        // P3 is a larger gamut than sRGB and very similar to AdobeRGB. 
        // Because it is larger than that of sRGB, P3 is able to represent more saturated colors, 
        // which sRGB cannot. Apple uses this as well as smartphone makers like Samsung and LG.
        DCIP3D65
    }
}
