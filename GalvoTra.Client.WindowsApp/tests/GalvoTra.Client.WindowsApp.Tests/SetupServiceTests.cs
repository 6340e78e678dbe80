/*
 * Runs the wizard's services and its third step against a Manager API server started in-process on
 * a free loopback port. The Services helper builds a sign-in client, a session and a SetupService
 * that share this test's settings store, and it can swap the Manager API address or transport.
 * Store reads the server's own state, such as the plain auth codes, credentials and repositories,
 * so tests can act as the user and check the results. The class belongs to the shared LocalAppData
 * collection, so it runs one test at a time, and each test starts with the client's files deleted.
 */
using System.Globalization;
using System.Text.Json;
using GalvoTra.Client.WindowsApp.Pages.Setup;
using GalvoTra.Client.WindowsApp.Services;
using GalvoTra.Shared.Models;
using ManagerApi;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using TorbeMex.Components;

namespace GalvoTra.Client.WindowsApp.Tests;

/// <summary>The wizard's services against the Manager API stand-in, started in-process on 127.0.0.1.</summary>
[Collection(LocalAppData.Collection)]
public sealed class SetupServiceTests(LocalAppData appData) : IAsyncLifetime
{
    /// <summary>
    /// Port 0 lets the OS pick a free port, and Services reads the actual address back from Urls.
    /// The SignIn values go to the server as command-line configuration.
    /// </summary>
    private readonly WebApplication _server = ManagerApiServer.Build(["--urls=http://127.0.0.1:0", "--SignIn:Email=t@example.com", "--SignIn:UserName=t"]);
    /// <summary>
    /// This store writes under the temporary folder that LocalAppData set, and SetupService
    /// receives this same instance, so the tests can read IsConfigured back from it.
    /// </summary>
    private readonly AppSettingsStore _settings = new();
    private ManagerStore Store => _server.Services.GetRequiredService<ManagerStore>();
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// The reset runs before the server starts, so no profile or settings file from an earlier test
    /// is carried over.
    /// </summary>
    public Task InitializeAsync() { appData.Reset(); return _server.StartAsync(); }
    public async Task DisposeAsync() => await _server.DisposeAsync();

    /// <summary>
    /// managerApi changes only the Manager API client's base address, because sign-in always goes
    /// to this server. handler replaces only the Manager API client's transport, for example with
    /// AuthCodeGate.
    /// </summary>
    private (AuthService, AppStateService, SetupService) Services(string? managerApi = null, HttpMessageHandler? handler = null)
    {
        // The trailing slash makes relative paths such as "signin/" and "api/me" append to the
        // base instead of replacing its last segment.
        var address = new Uri(_server.Urls.First() + "/");
        var auth = new AuthService(new HttpClient { BaseAddress = new Uri(address, "signin/") });
        var state = new AppStateService(new HttpClient(handler ?? new HttpClientHandler()) { BaseAddress = new Uri(managerApi ?? address.ToString()) }, auth);
        // A bare service collection is enough to resolve the app's Strings resources, which are
        // chosen by CurrentUICulture at lookup time.
        var localizer = new ServiceCollection().AddLogging().AddLocalization().BuildServiceProvider().GetRequiredService<IStringLocalizer<Strings>>();
        return (auth, state, new SetupService(state, _settings, localizer));
    }

    /// <summary>
    /// Collects every reported progress message in the order it arrives.
    /// </summary>
    private sealed class Messages : List<string>, IProgress<string>
    {
        public void Report(string value) => Add(value);
    }

    /// <summary>Holds each auth-code call until the test lets it pass, and notes the id of the last code created.</summary>
    private sealed class AuthCodeGate() : DelegatingHandler(new HttpClientHandler())
    {
        /// <summary>
        /// The semaphore starts at zero, so each held request waits for exactly one Release from
        /// the test.
        /// </summary>
        public SemaphoreSlim Pass { get; } = new(0);
        public Guid LastCodeId { get; private set; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var path = request.RequestUri!.AbsolutePath;
            // Contains matches both creation (/auth-codes) and validation
            // (/auth-codes/{id}/validate), so the gate holds both kinds of request.
            if (path.Contains("/auth-codes")) await Pass.WaitAsync(cancellationToken);
            var response = await base.SendAsync(request, cancellationToken);
            // EndsWith matches only creation. Buffering the body first lets this code read it and
            // still leaves it readable for SetupService.
            if (path.EndsWith("/auth-codes"))
            {
                await response.Content.LoadIntoBufferAsync(cancellationToken);
                // The Web options use camelCase, which matches the Manager API's JSON.
                LastCodeId = JsonSerializer.Deserialize<AuthCodeDto>(await response.Content.ReadAsByteArrayAsync(cancellationToken), JsonSerializerOptions.Web)!.Id;
            }
            return response;
        }
    }

    [Fact]
    public async Task WizardConnectsRepositoryWithSnapshotsThroughValidatedCodeAndProvisions()
    {
        var (auth, state, setup) = Services();
        await auth.LoginAsync();
        await state.StartAsync();
        // A repository with snapshots needs an auth code before it can be connected.
        var repository = (await setup.ListExistingRepositoriesAsync()).First(r => r.BackupStatus?.SnapshotsCount > 0);
        var code = await setup.CreateAuthCodeAsync(repository.Id, "backup-password");
        // The plain code is read from the server's store, where the user would read it from the
        // e-mail.
        await setup.ValidateAuthCodeAsync(code.Id, Store.FindAuthCode(code.Id)!.Code);

        var progress = new Messages();
        // The localizer looks strings up by this UI culture, so the progress messages are the
        // Italian ones.
        CultureInfo.CurrentUICulture = new CultureInfo("it");
        // ConnectExisting skips the create step, so exactly three messages are expected.
        await setup.ProvisionProfileAsync(["C:\\"], [], new(RepositoryStrategy.ConnectExisting, repository.Id, code.Id),
            new TimeSpan(3, 30, 0), TimeSpan.FromHours(6), progress);

        Assert.Equal(["Invio delle esclusioni…", "Richiesta della credenziale di backup…", "Salvataggio del profilo di backup…"], progress);
        Assert.Equal(repository.Id, Assert.Single(Store.Credentials).RepositoryId);
        using var profile = JsonDocument.Parse(File.ReadAllText(Path.Combine(appData.Folder, "backup-profile.json")));
        Assert.Equal(repository.Id, profile.RootElement.GetProperty("repositoryId").GetGuid());
        // The schedule time is stored as a TimeSpan string, so 3 h 30 min is written as
        // "03:30:00".
        Assert.Equal("03:30:00", profile.RootElement.GetProperty("scheduleTime").GetString());
        Assert.True(_settings.Load().IsConfigured);

        // A repository created for this computer is then offered for reuse while it is empty.
        await setup.ProvisionProfileAsync(["C:\\"], [], new(RepositoryStrategy.CreateNew), TimeSpan.Zero, TimeSpan.FromHours(6), progress);
        // The second provisioning creates an empty repository named after this machine, and its
        // credential is the second one the server records.
        Assert.Equal(Store.Credentials[1].RepositoryId, (await setup.FindEmptyRepositoryByMachineNameAsync())?.Id);
    }

    [Fact]
    public async Task StepThreeTakesAuthCodeRepliesOnlyForTheRepositoryStillPicked()
    {
        var gate = new AuthCodeGate();
        var (auth, state, setup) = Services(handler: gate);
        await auth.LoginAsync();
        await state.StartAsync();
        using var ctx = new BunitContext();
        // Loose mode returns default values for JS interop calls that the test has not set up.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddLocalization().AddTorbeMex().AddSingleton(setup);
        var cut = ctx.Render<SetupStep3>();
        await cut.WaitForElement("#repo-connect-existing", Wait).ChangeAsync(new() { Value = true });
        // This raises the select's ValueChanged on the renderer's dispatcher, as a user picking
        // that repository by its display name would.
        Task Pick(string name) => cut.InvokeAsync(() => cut.FindComponent<BbSelect<Guid>>().Instance.ValueChanged.InvokeAsync(Store.Repositories.Single(r => r.DisplayName == name).Id));
        AngleSharp.Dom.IElement? Button(string text) => cut.FindAll("button").SingleOrDefault(b => b.TextContent.Contains(text));

        // A code asked for OFFICE-PC that arrives once HOME-NAS is picked is dropped.
        Button("Request code")!.Click();
        // The code request is still held at the gate while the selection changes. The Release that
        // follows lets the late reply arrive.
        await Pick("HOME-NAS");
        gate.Pass.Release();
        // An enabled "Request code" button shows that the request finished, and the missing
        // "Confirm code" button shows that its reply was dropped.
        cut.WaitForAssertion(() => Assert.False(Button("Request code")!.HasAttribute("disabled")), Wait);
        Assert.Null(Button("Confirm code"));

        // A confirmation that arrives after HOME-NAS was left and picked again does not count.
        gate.Pass.Release();
        // A permit was released beforehand, so this request passes the gate at once and its reply
        // is taken.
        Button("Request code")!.Click();
        cut.WaitForAssertion(() => Assert.NotNull(Button("Confirm code")), Wait);
        // The gate noted the created code's id, and the plain code is looked up through that id.
        cut.Find("input.uppercase").Input(Store.FindAuthCode(gate.LastCodeId)!.Code);
        Button("Confirm code")!.Click();
        // Validation waits at the gate while the selection leaves HOME-NAS and returns to it.
        await Pick("OLD-LAPTOP");
        await Pick("HOME-NAS");
        // The render count is kept so the wait below can detect the render that follows the late
        // validation reply.
        var renders = cut.RenderCount;
        gate.Pass.Release();
        cut.WaitForState(() => cut.RenderCount > renders, Wait);
        // The server did validate the code, yet Continue stays disabled because the component
        // ignored the reply.
        Assert.True(Store.FindAuthCode(gate.LastCodeId)!.Validated);
        Assert.True(Button("Continue")!.HasAttribute("disabled"));
    }

    [Fact]
    public async Task WrongAuthCodeThrowsWithServerMessage()
    {
        var (auth, state, setup) = Services();
        await auth.LoginAsync();
        await state.StartAsync();
        var code = await setup.CreateAuthCodeAsync(Store.Repositories[0].Id, "backup-password");

        var ex = await Assert.ThrowsAsync<HttpRequestException>(() => setup.ValidateAuthCodeAsync(code.Id, "WRONG"));
        // SendCheckedAsync turns a non-empty error body into the exception message.
        Assert.Equal("The auth code is not correct.", ex.Message);
    }

    [Fact]
    public async Task SessionThrowsWhenRefusedOrUnreachable()
    {
        // Without a sign-in the token is null, so api/me is refused. The expected text comes from
        // the server's response body.
        var (_, notSignedIn, _) = Services();
        Assert.Contains("sign in again", (await Assert.ThrowsAsync<HttpRequestException>(notSignedIn.StartAsync)).Message);

        // The test expects no server at this address. Sign-in still goes to the running server, so
        // only the session fails.
        var (auth, unreachable, _) = Services("http://127.0.0.1:1/");
        await auth.LoginAsync();
        Assert.Contains("can't be reached", (await Assert.ThrowsAsync<HttpRequestException>(unreachable.StartAsync)).Message);
    }
}

/// <summary>
/// Checks that a supported stored culture is kept, while an unknown or null one falls back to "en".
/// </summary>
[Collection(LocalAppData.Collection)]
public sealed class CultureServiceTests(LocalAppData appData)
{
    [Theory]
    [InlineData("it", "it")]
    [InlineData("fr", "en")]
    [InlineData(null, "en")]
    public void CultureFallsBackToEnglish(string? stored, string expected)
    {
        appData.Reset();
        var settings = new AppSettingsStore();
        settings.Update(s => s.Culture = stored);
        Assert.Equal(expected, new CultureService(settings).CurrentCulture);
    }
}
