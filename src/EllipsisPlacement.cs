/*
 * Public, unlike its neighbours; Left equals zero, so a default value means Left.
 */
namespace TelePrompter;

public enum EllipsisPlacement {
    Left,
    Center,
    Right
}
