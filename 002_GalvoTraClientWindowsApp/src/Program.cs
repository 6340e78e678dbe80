using GalvoTra.Client.WindowsApp.Components;
using GalvoTra.Client.WindowsApp.Services;
using GalvoTra.Client.WindowsClient;
using TorbeMex.Components;

// Stands in for the WPF window: hosts the client's pages with Blazor Server on 127.0.0.1.
var builder = WebApplication.CreateBuilder(args);
GalvoTraClientConstants.AppCastUrl = builder.Configuration["Updates:AppCastUrl"];

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddLocalization();
builder.Services.AddTorbeMex();
builder.Services.AddSingleton<AppSettingsStore>();
builder.Services.AddSingleton<UpdateService>();

var app = builder.Build();
app.Lifetime.ApplicationStarted.Register(() => app.Services.GetRequiredService<UpdateService>().Start());

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();

/// <summary>
/// The client's start; public so the tests can host it.
/// </summary>
public partial class Program;
