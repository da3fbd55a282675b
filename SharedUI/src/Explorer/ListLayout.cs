/*
 * Display layouts for the file list: details, list, or big icons.
 */
namespace SharedUI.Explorer
{
    public enum ListLayout
    {
        Detail, List, BigIcons
    }
}
