namespace TelePrompter;

/// <summary>
/// Values are explicit, so reordering keeps the numbers.
/// </summary>
internal enum LineHeight {
    LH10 = 10,
    LH12 = 12,
    LH14 = 14,
    LH16 = 16,
    LH18 = 18,
    LH20 = 20
}
