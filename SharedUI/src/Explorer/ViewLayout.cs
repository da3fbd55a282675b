/*
 * Orientation choices, horizontal or vertical, for laying out the explorer view.
 */
namespace SharedUI.Explorer
{
    public enum ViewLayout
    {
        Horizontal, Vertical
    }
}
