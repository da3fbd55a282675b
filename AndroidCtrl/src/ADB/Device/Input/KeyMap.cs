/*
 * Selects which host key enumeration a key value comes from: the Windows Forms Keys set or the WPF
 * Key set, whose numeric codes differ.
 */
namespace AndroidCtrl.ADB.Device.Input
{
    // https://docs.microsoft.com/en-us/dotnet/api/system.windows.input.key
    // https://msdn.microsoft.com/en-us/library/system.windows.input.key(v=vs.110).aspx

    // https://docs.microsoft.com/en-us/dotnet/api/system.windows.forms.keys
    // https://msdn.microsoft.com/de-de/library/system.windows.forms.keys(v=vs.110).aspx

    public enum KeyMap
    {
        Forms,

        WPF
    }
}
