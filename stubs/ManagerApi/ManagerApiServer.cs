// Stand-in for the client's Manager API and its sign-in service: builds the server (also for the tests).
namespace ManagerApi;

/// <summary>
/// Builds the stand-in server: the sign-in service's token endpoint and the Manager API endpoints
/// the client's SetupService and AppStateService call, over a <see cref="ManagerStore"/>.
/// </summary>
public static class ManagerApiServer
{
    /// <summary>
    /// Builds the server from its settings (appsettings.json, then the command line).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSingleton<ManagerStore>();
        var app = builder.Build();

        app.UseStaticFiles();

        var store = app.Services.GetRequiredService<ManagerStore>();
        string email = app.Configuration["SignIn:Email"]!, userName = app.Configuration["SignIn:UserName"]!;

        // Sign-in: no interactive page, the token is issued at once for the user in the settings.
        app.MapPost("/signin/token", () => new { access_token = store.IssueToken(email, userName), token_type = "Bearer" });

        var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
            store.IsValidToken(context.HttpContext.Request.Headers.Authorization.ToString().Replace("Bearer ", ""))
                ? await next(context)
                : Results.Text("The sign-in token is missing or not valid; sign in again.", statusCode: 401));

        api.MapGet("/me", () => new { email, preferred_username = userName });
        api.MapGet("/repositories", () => store.Repositories);
        api.MapPost("/repositories", (CreateRepositoryBody body) => store.AddRepository(body.DisplayName));
        api.MapPost("/repositories/{id:guid}/excludes", (Guid id, AddExcludesBody body) =>
            Reply(store.SetExcludes(id, body.Patterns)));
        api.MapPost("/repositories/{id:guid}/credentials", (Guid id, CreateCredentialBody body) =>
            Reply(store.AddCredential(id, body.Role, body.DisplayName, body.AuthCodeId, out var credential), credential));
        api.MapPost("/auth-codes", (CreateAuthCodeBody body) =>
            Reply(store.CreateAuthCode(body.RepositoryId, body.Scope, out var code), code is null ? null : new { code.Id }));
        api.MapPost("/auth-codes/{id:guid}/validate", (Guid id, ValidateAuthCodeBody body) =>
            Reply(store.ValidateAuthCode(id, body.Code)));

        return app;
    }

    /// <summary>The result, or 400 with the store's message when it refused the request.</summary>
    private static IResult Reply(string? error, object? result = null) =>
        error is not null ? Results.Text(error, statusCode: 400)
        : result is not null ? Results.Ok(result) : Results.NoContent();

    private sealed record CreateRepositoryBody(string DisplayName);
    private sealed record AddExcludesBody(string[] Patterns);
    private sealed record CreateAuthCodeBody(Guid RepositoryId, string Scope);
    private sealed record ValidateAuthCodeBody(string Code);
    private sealed record CreateCredentialBody(string Role, string DisplayName, Guid? AuthCodeId);
}
