/*
 * Directions a navigation step can take: backward, forward, or up.
 */
namespace SharedUI.Explorer;

public enum NavigationDirection
{
    Backward, Forward, Up
}
