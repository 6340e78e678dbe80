using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace TorbeMex.Primitives.Services;

/// <summary>
/// <see cref="IFocusManager"/> over the focus-trap script; the newest trap is the one in force.
/// The imported script lives as long as the page.
/// </summary>
public sealed class FocusManager(IJSRuntime js) : IFocusManager
{
    private IJSObjectReference? module;

    /// <inheritdoc />
    public async Task<IAsyncDisposable> TrapFocus(ElementReference container, FocusTrapInitialFocus initialFocus, ElementReference? initialFocusElement = null)
    {
        module ??= await js.InvokeAsync<IJSObjectReference>("import", "./_content/TorbeMex.Primitives/js/primitives/focus-trap.js");
        return new Trap(await module.InvokeAsync<IJSObjectReference>("trapFocus", container, initialFocus.ToString(), initialFocusElement));
    }

    /// <summary>
    /// The script returns the function that releases the trap; "apply" calls it.
    /// </summary>
    private sealed class Trap(IJSObjectReference release) : IAsyncDisposable
    {
        public async ValueTask DisposeAsync()
        {
            await release.InvokeVoidAsync("apply");
            await release.DisposeAsync();
        }
    }
}
