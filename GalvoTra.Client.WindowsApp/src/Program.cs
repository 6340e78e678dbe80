using GalvoTra.Client.WindowsApp.Components;
using GalvoTra.Client.WindowsApp.Services;
using Microsoft.AspNetCore.Localization;
using GalvoTra.Client.WindowsClient;
using TorbeMex.Components;

// Stands in for the WPF window: hosts the client's pages with Blazor Server on 127.0.0.1.
var builder = WebApplication.CreateBuilder(args);
// Serves the library's and the framework's scripts from the build output, as `dotnet run` starts it.
builder.WebHost.UseStaticWebAssets();
GalvoTraClientConstants.AppCastUrl = builder.Configuration["Updates:AppCastUrl"];

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddLocalization();
builder.Services.AddTorbeMex();
builder.Services.AddSingleton<AppSettingsStore>();
builder.Services.AddSingleton<CultureService>();
builder.Services.AddSingleton(new AuthService(new HttpClient { BaseAddress = new Uri(builder.Configuration["ManagerApi:SignInAddress"]!) }));
builder.Services.AddSingleton(sp => new AppStateService(
    new HttpClient { BaseAddress = new Uri(builder.Configuration["ManagerApi:BaseAddress"]!) }, sp.GetRequiredService<AuthService>()));
builder.Services.AddSingleton<SetupService>();
builder.Services.AddSingleton<UpdateService>();

var app = builder.Build();
app.Lifetime.ApplicationStarted.Register(() => app.Services.GetRequiredService<UpdateService>().Start());

// Every request (the page load and the circuit's connection) takes the stored culture.
app.UseRequestLocalization(options =>
{
    options.AddSupportedCultures(CultureService.Supported).AddSupportedUICultures(CultureService.Supported).SetDefaultCulture(CultureService.Supported[0]);
    options.RequestCultureProviders = [new CustomRequestCultureProvider(context =>
        Task.FromResult<ProviderCultureResult?>(new(context.RequestServices.GetRequiredService<CultureService>().CurrentCulture)))];
});

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();

/// <summary>
/// The client's start; public so the tests can host it.
/// </summary>
public partial class Program;
