/*
 * Lists three alignment choices numbered from zero: Left 0, Center 1, Right 2.
 */
namespace TelePrompter;

internal enum Alignment {
    Left,
    Center,
    Right
}
