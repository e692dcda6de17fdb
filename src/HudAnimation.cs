/*
 * Three animation choices; None comes last, so zero and the default mean Fade.
 */
namespace TelePrompter;

internal enum HudAnimation {
    Fade,
    Move,
    None
}
