using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using TorbeMex.Components.Localization;
using TorbeMex.Primitives.Services;

namespace TorbeMex.Components;

/// <summary>
/// Registers the services the TorbeMex components inject.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Adds the library's services. An <see cref="IBbLocalizer"/> registered before this call is kept,
    /// so an application can show the components' texts in its own language.
    /// </summary>
    public static IServiceCollection AddTorbeMex(this IServiceCollection services)
    {
        services.TryAddScoped<IBbLocalizer, DefaultBbLocalizer>();
        services.TryAddScoped<DialogService>();
        services.TryAddScoped<IFocusManager, FocusManager>();
        services.TryAddScoped<ToastService>();
        services.TryAddScoped<ThemeService>();
        return services;
    }
}
