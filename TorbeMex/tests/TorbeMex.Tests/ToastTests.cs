/*
 * Tests BbToastProvider with toasts pushed through ToastService. They check that a toast appears
 * and is then dismissed, either by hand or after waiting, and that the provider caps how many
 * toasts it shows.
 */
using Microsoft.Extensions.DependencyInjection;
using TorbeMex.Components;

namespace TorbeMex.Tests;

public class ToastTests : BunitContext
{
    public ToastTests() => Services.AddTorbeMex();

    /// <summary>
    /// Duration 0 is paired with clicking the close button, and 500 with waiting for the toast to
    /// go.
    /// </summary>
    [Theory]
    [InlineData(0, true)]
    [InlineData(500, false)]
    public void ToastShownThroughTheServiceAppearsAndIsDismissed(int duration, bool closeByHand)
    {
        var cut = Render<BbToastProvider>();
        var toasts = Services.GetRequiredService<ToastService>();

        // InvokeAsync runs Show on the renderer's dispatcher so the provider can re-render.
        cut.InvokeAsync(() => toasts.Show(new ToastData { Title = "Saved", Variant = ToastVariant.Success, Duration = duration }));
        Assert.Contains("Saved", cut.Find("[role=alert]").TextContent);

        if (closeByHand)
            cut.Find("[role=alert] button").Click();
        // This waits up to five seconds, which gives the 500 ms case time to expire.
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("[role=alert]")), TimeSpan.FromSeconds(5));
        Assert.Empty(toasts.Toasts);
    }

    [Fact]
    public void ProviderShowsOnlyTheNewestMaxToasts()
    {
        // With MaxToasts 5 and six toasts, the oldest (T1) is dropped and T6 is shown last.
        var cut = Render<BbToastProvider>(p => p.Add(t => t.MaxToasts, 5));
        var toasts = Services.GetRequiredService<ToastService>();

        for (var i = 1; i <= 6; i++)
            cut.InvokeAsync(() => toasts.Show(new ToastData { Title = $"T{i}", Duration = 0 }));

        var shown = cut.FindAll("[role=alert]");
        Assert.Equal(5, shown.Count);
        Assert.DoesNotContain(shown, t => t.TextContent.Contains("T1"));
        Assert.Contains("T6", shown[^1].TextContent);
    }
}
