namespace TorbeMex.Primitives;

/// <summary>
/// One choice of a select: the value it stands for and the text shown for it.
/// </summary>
/// <typeparam name="TValue">The type of the value.</typeparam>
/// <param name="value">The value chosen with this option.</param>
/// <param name="text">The text shown for this option.</param>
public class SelectOption<TValue>(TValue value, string text)
{
    /// <summary>
    /// Gets the value chosen with this option.
    /// </summary>
    public TValue Value { get; } = value;

    /// <summary>
    /// Gets the text shown for this option.
    /// </summary>
    public string Text { get; } = text;
}
