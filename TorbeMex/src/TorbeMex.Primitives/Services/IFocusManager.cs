using Microsoft.AspNetCore.Components;

namespace TorbeMex.Primitives.Services;

/// <summary>
/// Keeps keyboard focus inside an element, such as an open dialog.
/// </summary>
public interface IFocusManager
{
    /// <summary>
    /// Traps focus inside <paramref name="container"/>, focusing its first focusable element.
    /// Disposing the result releases the trap and gives focus back to where it was.
    /// </summary>
    Task<IAsyncDisposable> TrapFocus(ElementReference container) => TrapFocus(container, FocusTrapInitialFocus.FirstFocusable);

    /// <summary>
    /// Traps focus inside <paramref name="container"/> and moves it as <paramref name="initialFocus"/>
    /// says (<paramref name="initialFocusElement"/> for <see cref="FocusTrapInitialFocus.Element"/>).
    /// Disposing the result releases the trap and gives focus back to where it was.
    /// </summary>
    Task<IAsyncDisposable> TrapFocus(ElementReference container, FocusTrapInitialFocus initialFocus, ElementReference? initialFocusElement = null);
}
