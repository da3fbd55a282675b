/*
 * Whether the list shows filesystem contents or the available drives.
 */
namespace SharedUI.Explorer
{
    public enum ListMode
    {
        Filesystem,
        Drives
    }
}
