/*
 * Kinds of explorer elements, with each member's number fixed explicitly.
 */
namespace SharedUI.Explorer;

public enum ElementType
{
    File = 0x00,
    Directory = 0x01,
    SymlinkFile = 0x02,
    SymlinkDirectory = 0x03,
    SDCard = 0x04,
    Mount = 0x05,
    Drive = 0x06,
    Root = 0x07,
}
