using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TorbeMex.Icons.Lucide.Components;

/// <summary>
/// Renders a Lucide icon as an inline SVG, stroked in the current text colour.
/// The drawings are the lucide-static package's files, embedded at build time; an unknown name renders an empty SVG of the same size.
/// </summary>
public class LucideIcon : ComponentBase
{
    private static readonly ConcurrentDictionary<string, string> Drawings = new();

    /// <summary>
    /// Gets or sets the icon name in kebab case (e.g. "chevron-down").
    /// </summary>
    [Parameter]
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the width and height in pixels. Defaults to 24.
    /// </summary>
    [Parameter]
    public int Size { get; set; } = 24;

    /// <summary>
    /// Gets or sets additional CSS classes.
    /// </summary>
    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Gets or sets additional HTML attributes.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "svg");
        builder.AddAttribute(1, "xmlns", "http://www.w3.org/2000/svg");
        builder.AddAttribute(2, "width", Size);
        builder.AddAttribute(3, "height", Size);
        builder.AddAttribute(4, "viewBox", "0 0 24 24");
        builder.AddAttribute(5, "fill", "none");
        builder.AddAttribute(6, "stroke", "currentColor");
        builder.AddAttribute(7, "stroke-width", "2");
        builder.AddAttribute(8, "stroke-linecap", "round");
        builder.AddAttribute(9, "stroke-linejoin", "round");
        builder.AddAttribute(10, "aria-hidden", "true");
        builder.AddAttribute(11, "class", string.IsNullOrWhiteSpace(Class) ? $"lucide lucide-{Name}" : $"lucide lucide-{Name} {Class}");
        builder.AddMultipleAttributes(12, AdditionalAttributes);
        builder.AddMarkupContent(13, Drawing(Name));
        builder.CloseElement();
    }

    /// <summary>
    /// The inner elements of the named icon's SVG file, or an empty string for an unknown name.
    /// </summary>
    private static string Drawing(string? name) => string.IsNullOrEmpty(name) ? "" : Drawings.GetOrAdd(name, static key =>
    {
        using var stream = typeof(LucideIcon).Assembly.GetManifestResourceStream("lucide/" + key);
        if (stream is null)
            return "";
        var svg = new StreamReader(stream).ReadToEnd();
        return Regex.Match(svg, @"<svg[^>]*>(.*)</svg>", RegexOptions.Singleline).Groups[1].Value.Trim();
    });
}
