/*
 * Properties the explorer can sort by, including sizes, permissions, ownership and inode.
 */
namespace SharedUI.Explorer
{
    public enum SortType
    {
        Name,
        Size,
        Type,
        Date,
        SizeFree,
        SizeUse,
        SizeUsed,
        Permission,
        Owner,
        Group,
        INode,
        Symlink
    }
}
