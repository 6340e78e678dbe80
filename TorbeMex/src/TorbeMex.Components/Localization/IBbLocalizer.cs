namespace TorbeMex.Components;

/// <summary>
/// Gives the components their own texts (button labels, screen-reader labels, placeholders).
/// Register another implementation to show them in another language.
/// </summary>
public interface IBbLocalizer
{
    /// <summary>
    /// Gets the text for a dotted key such as "Dialog.Close"; an unknown key returns the key itself.
    /// </summary>
    string this[string key] { get; }
}
