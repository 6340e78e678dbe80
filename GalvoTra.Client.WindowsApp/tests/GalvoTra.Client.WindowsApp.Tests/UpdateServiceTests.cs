/*
 * Runs UpdateService against an appcast served by a minimal web app on a free loopback port.
 * Service sets the static AppCastUrl before it creates each UpdateService, and DisposeAsync clears
 * that value again. Each test resets the shared temporary folder. Within a test, a second
 * UpdateService reads the snooze or skip choice the first one stored, which is how the tests check
 * behaviour across restarts.
 */
using GalvoTra.Client.WindowsApp.Components.Layout;
using GalvoTra.Client.WindowsApp.Services;
using GalvoTra.Client.WindowsClient;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace GalvoTra.Client.WindowsApp.Tests;

/// <summary>
/// The real UpdateService with the updater replacement, against an appcast served on 127.0.0.1.
/// </summary>
[Collection(LocalAppData.Collection)]
public sealed class UpdateServiceTests(LocalAppData appData) : IAsyncLifetime
{
    private WebApplication _feed = null!;
    /// <summary>
    /// The feed handler reads this field on every request, so a test can raise the newest version
    /// between two checks.
    /// </summary>
    private string _offered = "99.0.0";

    public async Task InitializeAsync()
    {
        appData.Reset();
        _feed = WebApplication.CreateSlimBuilder().Build();
        // Port 0 lets the OS pick a free port, and Service reads the address back from Urls.
        _feed.Urls.Add("http://127.0.0.1:0");
        // The enclosures are relative and not served, so a download fails.
        _feed.MapGet("/appcast.xml", () => Results.Content($"""
            <rss xmlns:sparkle="http://www.andymatuschak.org/xml-namespaces/sparkle"><channel>
            <item><enclosure url="old.msi" sparkle:version="0.0.1" /></item>
            <item><enclosure url="mid.msi" sparkle:version="98.0.0" /></item>
            <item><enclosure url="new.msi" sparkle:version="{_offered}" /></item>
            </channel></rss>
            """, "text/xml"));
        // This route answers with a body that is not XML, for the unreadable-feed case.
        _feed.MapGet("/broken.xml", () => "not xml");
        await _feed.StartAsync();
    }

    public async Task DisposeAsync()
    {
        // Clearing the static value keeps later tests from reading this test's feed address.
        GalvoTraClientConstants.AppCastUrl = null;
        await _feed.DisposeAsync();
    }

    private UpdateService Service(string feed)
    {
        // A relative feed name resolves against this server. An absolute one, such as the port 1
        // address, replaces the whole address.
        GalvoTraClientConstants.AppCastUrl = new Uri(new Uri(_feed.Urls.First() + "/"), feed).ToString();
        return new UpdateService();
    }

    [Fact]
    public async Task CheckFindsTheNewestVersionAndPrompts()
    {
        using var service = Service("appcast.xml");
        var result = await service.CheckForUpdateAsync();
        // The newest of the three items is the offered 99.0.0, and the check reports it with no
        // error.
        Assert.Equal((true, "99.0.0", null), (result.HasUpdate, result.Version, result.ErrorMessage));
        Assert.True(service.ShouldShowStartupPrompt());
    }

    [Theory]
    [InlineData("missing.xml")]
    [InlineData("broken.xml")]
    [InlineData("http://127.0.0.1:1/appcast.xml")]
    public async Task UnreadableFeedIsAnError(string feed)
    {
        using var service = Service(feed);
        var result = await service.CheckForUpdateAsync();
        // A missing route, a non-XML body and an address where the test expects no server each
        // produce an error message and leave no pending update.
        Assert.False(string.IsNullOrEmpty(result.ErrorMessage));
        Assert.Null(service.PendingUpdateVersion);
    }

    [Fact]
    public async Task NoAppCastUrlDisablesUpdates()
    {
        // An empty feed address turns updates off instead of producing an error.
        GalvoTraClientConstants.AppCastUrl = "";
        using var service = new UpdateService();
        Assert.True((await service.CheckForUpdateAsync()).IsDisabled);
    }

    [Fact]
    public async Task SnoozeHidesThePromptAcrossRestarts()
    {
        using (var service = Service("appcast.xml"))
        {
            await service.CheckForUpdateAsync();
            service.Snooze();
            Assert.False(service.ShouldShowStartupPrompt());
        }
        // The new service reads the stored snooze, so it also shows no prompt.
        using var restarted = Service("appcast.xml");
        await restarted.CheckForUpdateAsync();
        Assert.False(restarted.ShouldShowStartupPrompt());
    }

    [Fact]
    public async Task SkipHidesOnlyThatVersion()
    {
        using (var service = Service("appcast.xml"))
        {
            await service.CheckForUpdateAsync();
            service.SkipPendingVersion();
        }
        using var restarted = Service("appcast.xml");
        await restarted.CheckForUpdateAsync();
        Assert.False(restarted.ShouldShowStartupPrompt());
        // A version newer than the skipped one is offered again, so the prompt returns.
        _offered = "100.0.0";
        await restarted.CheckForUpdateAsync();
        Assert.True(restarted.ShouldShowStartupPrompt());
    }

    [Fact]
    public async Task FailedDownloadClearsThePendingUpdate()
    {
        using var service = Service("appcast.xml");
        await service.CheckForUpdateAsync();
        var cleared = new TaskCompletionSource();
        // The handler completes only once the pending version becomes null.
        service.PendingUpdateChanged += (_, _) => { if (service.PendingUpdateVersion is null) cleared.TrySetResult(); };
        // The enclosure URL is not served, so the download fails. The 5-second wait fails the test
        // if the pending version is never cleared.
        service.ApplyUpdateAndRestart();
        await cleared.Task.WaitAsync(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task PromptShowsThePendingVersionUntilRemindLater()
    {
        using var service = Service("appcast.xml");
        using var ctx = new BunitContext();
        ctx.Services.AddSingleton(service).AddLocalization();
        var prompt = ctx.Render<UpdatePrompt>();
        // Before any check there is no pending update, so the prompt renders nothing.
        Assert.Empty(prompt.Markup.Trim());

        await service.CheckForUpdateAsync();
        prompt.WaitForAssertion(() => Assert.Contains("Version 99.0.0 is available", prompt.Markup), TimeSpan.FromSeconds(5));
        // The second button is the one this test uses to remind later, and the prompt then hides.
        prompt.FindAll("button")[1].Click();
        Assert.Empty(prompt.Markup.Trim());
    }
}
