/*
 * Kinds of item a create action can produce, or None.
 */
namespace SharedUI.Explorer
{
    public enum CreationMode
    {
        None,
        Directory,
        Symlink,
        TXT
    }
}
