namespace TelePrompter;

/// <summary>
/// Values are explicit, so reordering keeps the numbers. LH1 holds 10, not 1.
/// </summary>
internal enum LineHeight {
    LH1 = 10,
    LH12 = 12,
    LH14 = 14,
    LH16 = 16,
    LH18 = 18,
    LH20 = 20
}
