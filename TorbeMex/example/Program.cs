using TorbeMex.Components;
using TorbeMex.Example.Components;

// The TorbeMex library's usage sample: a Blazor Server app that registers the library and uses it on one page.
var builder = WebApplication.CreateBuilder(args);
// Serves the library's files (_content/...) and the framework's scripts from the build output in any environment.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddTorbeMex();

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
