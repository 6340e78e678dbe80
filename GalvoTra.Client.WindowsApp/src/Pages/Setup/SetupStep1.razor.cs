/*
 * Renders the first setup step, which signs the user in and shows who they are before letting them
 * continue. The render tree picks one of three views from two flags: a spinner while _loading, a
 * success alert with the email and a continue button once _done, and otherwise the sign-in button
 * with any error from the last attempt. SignIn drives those flags. It gets a JWT from AuthService,
 * reads a display name from the token's payload, then starts the application state, and the view
 * switches only after both succeed. The continue button just raises OnNext so the parent can move
 * on.
 */
using TorbeMex.Components;
using TorbeMex.Icons.Lucide.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GalvoTra.Client.WindowsApp.Services;
using System.Text.Json;

namespace GalvoTra.Client.WindowsApp.Pages.Setup;

public class SetupStep1 : ComponentBase
{
    [Parameter]
    public EventCallback OnNext { get; set; }

    [Inject]
    private IStringLocalizer<Strings> Localizer { get; set; } = null!;

    [Inject]
    private AppStateService State { get; set; } = null!;

    [Inject]
    private AuthService Auth { get; set; } = null!;

    /// <summary>
    /// Checked before _done in the render tree, so the spinner takes precedence while an attempt is
    /// running.
    /// </summary>
    private bool _loading;
    private bool _done;
    /// <summary>
    /// Name shown in the success alert, taken from the token payload, or "user" when no usable
    /// claim is found.
    /// </summary>
    private string? _email;
    /// <summary>
    /// Message from the last failed attempt; SignIn clears it at the start of each new attempt.
    /// </summary>
    private string? _error;

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diffing can match frames between renders;
    /// the three branches use separate ranges (5–12, 13–29, 30–42).
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "space-y-4");

        builder.OpenElement(2, "p");
        builder.AddAttribute(3, "class", "text-sm text-muted-foreground");
        builder.AddContent(4, Localizer["SetupStep1_Description"].Value);
        builder.CloseElement();

        if (_loading)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "flex items-center gap-2 text-sm text-muted-foreground");
            builder.OpenComponent<LucideIcon>(7);
            builder.AddComponentParameter(8, "Name", "loader");
            builder.AddComponentParameter(9, "Size", 16);
            builder.AddComponentParameter(10, "Class", "animate-spin");
            builder.CloseComponent();
            builder.AddMarkupContent(11, "\n            ");
            builder.AddContent(12, Localizer["SetupStep1_SigningIn"].Value);
            builder.CloseElement();
        }
        else if (_done)
        {
            builder.OpenComponent<BbAlert>(13);
            builder.AddComponentParameter(14, "Class", "border-green-200 bg-green-50 text-green-800");
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<LucideIcon>(16);
                content.AddComponentParameter(17, "Name", "check-circle");
                content.AddComponentParameter(18, "Size", 16);
                content.AddComponentParameter(19, "Class", "mr-2");
                content.CloseComponent();
                content.AddMarkupContent(20, "\n            ");
                content.AddContent(21, Localizer["SetupStep1_SignedInAs"].Value);
                content.AddContent(22, " ");
                content.OpenElement(23, "strong");
                content.AddContent(24, _email);
                content.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(25, "\n        ");

            builder.OpenComponent<BbButton>(26);
            builder.AddComponentParameter(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Advance));
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(29, Localizer["SetupStep1_Continue"].Value);
            }));
            builder.CloseComponent();
        }
        else
        {
            if (_error != null)
            {
                builder.OpenComponent<BbAlert>(30);
                builder.AddComponentParameter(31, "Variant", AlertVariant.Destructive);
                builder.AddAttribute(32, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(33, _error);
                }));
                builder.CloseComponent();
            }

            builder.OpenComponent<BbButton>(34);
            builder.AddComponentParameter(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SignIn));
            builder.AddAttribute(36, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<LucideIcon>(37);
                content.AddComponentParameter(38, "Name", "log-in");
                content.AddComponentParameter(39, "Size", 16);
                content.AddComponentParameter(40, "Class", "mr-2");
                content.CloseComponent();
                content.AddMarkupContent(41, "\n            ");
                content.AddContent(42, Localizer["SetupStep1_SignIn"].Value);
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    protected override void OnInitialized() { }

    private async Task SignIn()
    {
        // A Blazor event handler re-renders at its first await, so setting _loading here shows the
        // spinner while login runs. The finally block resets it, so a failure falls back to the
        // sign-in button with the error above it.
        _loading = true;
        _error = null;
        try
        {
            // _email is assigned before StartAsync runs, so if starting the state throws, the
            // error view appears even though _email already holds the new login's name.
            _email = await SignInForEmailAsync();
            await State.StartAsync();
            _done = true;
        }
        catch (Exception ex)
        {
            // Any exception, from login or from starting the state, becomes the text of the
            // destructive alert.
            _error = ex.Message;
        }
        finally
        {
            _loading = false;
        }
    }

    private async Task<string> SignInForEmailAsync()
    {
        var jwt = await Auth.LoginAsync();
        return ParseEmailFromJwt(jwt);
    }

    /// <summary>
    /// Only reachable from the success view's continue button.
    /// </summary>
    private void Advance() => OnNext.InvokeAsync();

    /// <summary>
    /// Decodes the second dot-separated JWT segment as base64url JSON and returns the email claim,
    /// then preferred_username, else "user". Any decoding or parsing exception is swallowed and
    /// also yields "user".
    /// </summary>
    private static string ParseEmailFromJwt(string jwt)
    {
        try
        {
            var parts = jwt.Split('.');
            if (parts.Length < 2) return "user";
            var payload = parts[1];
            // Base64url omits padding and uses '-' and '_', so the string is padded to a multiple
            // of four and the characters are swapped back for Convert.FromBase64String. For
            // example, length 10 gets 2 '=' ((4 - 10 % 4) % 4 = 2), while length 12 gets (4 - 0) %
            // 4 = 0.
            var padded = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=')
                .Replace('-', '+').Replace('_', '/');
            var json = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(padded));
            using var doc = JsonDocument.Parse(json);
            // A present email claim with a JSON null value returns "user" rather than falling
            // through to preferred_username.
            if (doc.RootElement.TryGetProperty("email", out var e)) return e.GetString() ?? "user";
            if (doc.RootElement.TryGetProperty("preferred_username", out var u)) return u.GetString() ?? "user";
        }
        catch { }
        return "user";
    }
}
