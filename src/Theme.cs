/*
 * Two themes; Dark equals zero, so an unset Theme value means Dark.
 */
namespace TelePrompter;

internal enum Theme {
    Dark,
    Light
}
