namespace TorbeMex.Components;

/// <summary>
/// The kind of value a <see cref="BbInput"/> takes, rendered as the input's type attribute.
/// </summary>
public enum InputType
{
    /// <summary>Free text.</summary>
    Text,
    /// <summary>A time of day (HH:mm).</summary>
    Time,
}
