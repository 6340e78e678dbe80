/*
 * Tests the theme components against a ThemeService resolved from the same container, with the
 * theme.js module's JS calls mocked by bUnit. The toggle test feeds stored values through load and
 * checks that the service and the button label follow a click. The switcher test leaves every
 * other JS call unplanned and checks the service after the dialog's choices.
 */
using Microsoft.Extensions.DependencyInjection;
using TorbeMex.Components;

namespace TorbeMex.Tests;

public class ThemeTests : BunitContext
{
    [Fact]
    public void DarkModeToggleLoadsTheStoredModeAndFlipsIt()
    {
        Services.AddTorbeMex();
        var module = JSInterop.SetupModule("./_content/TorbeMex.Components/js/theme.js");
        module.Setup<Dictionary<string, string?>>("load").SetResult(new() { ["dark"] = "dark", ["radius"] = "0.75" });
        // Only a set call with exactly these two arguments is answered, and the click's call is
        // checked below.
        module.SetupVoid("set", "dark", "light").SetVoidResult();
        var theme = Services.GetRequiredService<ThemeService>();

        var cut = Render<BbDarkModeToggle>();
        Assert.True(theme.IsDarkMode);
        Assert.Equal(0.75, theme.Radius);
        Assert.Equal("Switch to light mode", cut.Find("button").GetAttribute("aria-label"));

        cut.Find("button").Click();
        Assert.False(theme.IsDarkMode);
        module.VerifyInvoke("set");
        Assert.Equal("Switch to dark mode", cut.Find("button").GetAttribute("aria-label"));
    }

    [Fact]
    public void ThemeSwitcherChangesTheColoursRadiusAndMode()
    {
        Services.AddTorbeMex();
        // Loose mode lets unplanned JS calls from the switcher return defaults instead of failing
        // the test.
        JSInterop.Mode = JSRuntimeMode.Loose;
        JSInterop.SetupModule("./_content/TorbeMex.Components/js/theme.js").Setup<Dictionary<string, string?>>("load").SetResult([]);
        var theme = Services.GetRequiredService<ThemeService>();

        var cut = Render<BbThemeSwitcher>();
        // The first button opens the dialog. Single then fails if a label matches no button or
        // several.
        cut.Find("button").Click();
        foreach (var label in new[] { "Slate", "Blue", "1.0", "Dark" })
            cut.FindAll("[role=dialog] button").Single(b => b.TextContent.Trim() == label).Click();

        Assert.Equal((BaseColor.Slate, PrimaryColor.Blue, 1.0, true), (theme.BaseColor, theme.PrimaryColor, theme.Radius, theme.IsDarkMode));
    }
}
