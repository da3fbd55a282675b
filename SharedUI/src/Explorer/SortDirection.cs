/*
 * Order applied when sorting explorer items: ascending or descending.
 */
namespace SharedUI.Explorer
{
    public enum SortDirection
    {
        Ascending, Descending
    }
}
