/*
 * Delegate for opening a copy window, given the view, sender, receiver, destination, dropped items
 * and a move flag.
 */
namespace SharedUI.Explorer
{
    public delegate void CopyWindow(object view, object? id, string sender, string receiver, string? destination, string[] dropList, bool moveElements);
}
