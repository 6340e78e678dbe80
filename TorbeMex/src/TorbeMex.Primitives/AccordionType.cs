namespace TorbeMex.Primitives;

/// <summary>
/// How many items of an accordion can be open at once.
/// </summary>
public enum AccordionType
{
    /// <summary>One item at a time; opening an item closes the open one.</summary>
    Single,
    /// <summary>Any number of items, each opened and closed on its own.</summary>
    Multiple,
}
