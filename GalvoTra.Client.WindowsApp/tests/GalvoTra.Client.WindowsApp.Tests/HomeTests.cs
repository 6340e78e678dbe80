/*
 * Renders Home in a bUnit context on a first run and checks that it navigates to /setup, then to
 * /settings once IsConfigured is stored through the same store instance the test registers.
 */
using GalvoTra.Client.WindowsApp.Components;
using GalvoTra.Client.WindowsApp.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace GalvoTra.Client.WindowsApp.Tests;

[Collection(LocalAppData.Collection)]
public class HomeTests(LocalAppData appData)
{
    [Fact]
    public void HomeSendsToSetupUntilConfiguredThenToSettings()
    {
        // Deleting the client's files makes the store read as a first run, so the first render has
        // no stored configuration.
        appData.Reset();
        using var ctx = new BunitContext();
        var store = new AppSettingsStore();
        ctx.Services.AddSingleton(store);
        var nav = ctx.Services.GetRequiredService<NavigationManager>();

        ctx.Render<Home>();
        Assert.EndsWith("/setup", nav.Uri);

        store.Update(s => s.IsConfigured = true);
        ctx.Render<Home>();
        Assert.EndsWith("/settings", nav.Uri);
    }
}
