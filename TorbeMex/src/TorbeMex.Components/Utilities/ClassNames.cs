namespace TorbeMex.Components;

/// <summary>
/// Joins CSS class lists the way the components merge their defaults with a caller's Class.
/// </summary>
public static class ClassNames
{
    private static readonly string[] Prefixes =
    [
        "min-w", "max-w", "min-h", "max-h", "w", "h", "size",
        "px", "py", "pt", "pr", "pb", "pl", "ps", "pe", "p",
        "mx", "my", "mt", "mr", "mb", "ml", "ms", "me", "m",
        "gap-x", "gap-y", "gap", "space-x", "space-y",
        "inset-x", "inset-y", "inset", "top", "right", "bottom", "left", "z", "opacity",
        "rounded-tl", "rounded-tr", "rounded-bl", "rounded-br", "rounded-t", "rounded-r", "rounded-b", "rounded-l", "rounded",
        "leading", "tracking", "items", "justify", "self", "place-items", "place-content",
        "grid-cols", "grid-rows", "col-span", "row-span", "basis", "grow", "shrink", "order",
        "overflow-x", "overflow-y", "overflow", "cursor", "duration", "delay", "ease",
        "translate-x", "translate-y", "scale", "rotate", "origin", "whitespace", "line-clamp", "aspect",
        "pointer-events", "select", "transition", "animate", "fill", "stroke",
        "ring-offset", "ring", "outline", "shadow", "bg", "text", "font",
        "border-x", "border-y", "border-t", "border-r", "border-b", "border-l", "border", "flex",
    ];

    private static readonly HashSet<string> Displays = ["block", "inline-block", "inline", "flex", "inline-flex", "grid", "inline-grid", "hidden", "contents", "table", "flow-root"];
    private static readonly HashSet<string> Positions = ["static", "fixed", "absolute", "relative", "sticky"];
    private static readonly HashSet<string> TextSizes = ["xs", "sm", "base", "lg", "xl", "2xl", "3xl", "4xl", "5xl", "6xl", "7xl", "8xl", "9xl"];
    private static readonly HashSet<string> TextAligns = ["left", "center", "right", "justify", "start", "end"];
    private static readonly HashSet<string> FontWeights = ["thin", "extralight", "light", "normal", "medium", "semibold", "bold", "extrabold", "black"];
    private static readonly HashSet<string> BorderStyles = ["solid", "dashed", "dotted", "double", "hidden", "none"];
    private static readonly HashSet<string> ShadowSizes = ["", "2xs", "xs", "sm", "md", "lg", "xl", "2xl", "inner", "none"];

    /// <summary>
    /// Groups that a later class of the wider group replaces: a later p-4 drops an earlier px-2.
    /// </summary>
    private static readonly Dictionary<string, string[]> Covers = new()
    {
        ["p"] = ["px", "py", "pt", "pr", "pb", "pl", "ps", "pe"],
        ["px"] = ["pr", "pl", "ps", "pe"],
        ["py"] = ["pt", "pb"],
        ["m"] = ["mx", "my", "mt", "mr", "mb", "ml", "ms", "me"],
        ["mx"] = ["mr", "ml", "ms", "me"],
        ["my"] = ["mt", "mb"],
        ["gap"] = ["gap-x", "gap-y"],
        ["inset"] = ["inset-x", "inset-y", "top", "right", "bottom", "left"],
        ["overflow"] = ["overflow-x", "overflow-y"],
        ["rounded"] = ["rounded-t", "rounded-r", "rounded-b", "rounded-l", "rounded-tl", "rounded-tr", "rounded-bl", "rounded-br"],
        ["size"] = ["w", "h"],
    };

    /// <summary>
    /// Joins the non-empty class lists in order. Where two Tailwind classes of the same kind and
    /// the same variants collide, the later one wins, so a caller's Class overrides a default.
    /// </summary>
    public static string cn(params string?[] classes)
    {
        var kept = new List<(string Class, string Group)>();
        foreach (var list in classes)
        {
            if (string.IsNullOrWhiteSpace(list))
                continue;
            foreach (var cls in list.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var (variants, group) = GroupOf(cls);
                var key = variants + group;
                kept.RemoveAll(k => k.Group == key || k.Class == cls
                    || (Covers.TryGetValue(group, out var covered) && covered.Any(c => k.Group == variants + c)));
                kept.Add((cls, key));
            }
        }
        return string.Join(' ', kept.Select(k => k.Class));
    }

    /// <summary>
    /// Splits a class into its variant prefix (e.g. "hover:md:") and the kind of utility it sets.
    /// A class of no known kind is its own group, so only its duplicates collide.
    /// </summary>
    private static (string Variants, string Group) GroupOf(string cls)
    {
        var cut = LastVariantColon(cls);
        var variants = cls[..(cut + 1)];
        var utility = cls[(cut + 1)..].TrimStart('!').TrimStart('-');
        if (Displays.Contains(utility))
            return (variants, "display");
        if (Positions.Contains(utility))
            return (variants, "position");
        foreach (var prefix in Prefixes)
        {
            if (utility == prefix)
                return (variants, Kind(prefix, ""));
            if (utility.StartsWith(prefix + "-", StringComparison.Ordinal))
                return (variants, Kind(prefix, utility[(prefix.Length + 1)..]));
        }
        return (variants, cls[(cut + 1)..]);
    }

    /// <summary>
    /// Tells apart the utilities that share a prefix: a text size from a text colour, a border
    /// width from a border colour, and so on.
    /// </summary>
    private static string Kind(string prefix, string value)
    {
        var isLength = value.Length == 0 || char.IsDigit(value[0]) || value.StartsWith("[length:") || (value.StartsWith('[') && value.Any(char.IsDigit) && !value.Contains('#'));
        return prefix switch
        {
            "text" when TextSizes.Contains(value) || (value.StartsWith('[') && isLength) => "text-size",
            "text" when TextAligns.Contains(value) => "text-align",
            "text" when value is "wrap" or "nowrap" or "balance" or "pretty" or "ellipsis" or "clip" => "text-wrap",
            "text" => "text-color",
            "font" when FontWeights.Contains(value) => "font-weight",
            "font" => "font-family",
            "flex" when value is "row" or "col" or "row-reverse" or "col-reverse" => "flex-direction",
            "flex" when value is "wrap" or "nowrap" or "wrap-reverse" => "flex-wrap",
            "bg" when value.StartsWith("gradient") || value.StartsWith("linear") || value is "cover" or "contain" or "center" or "no-repeat" or "repeat" or "fixed" || value.StartsWith("clip") => "bg-" + value,
            "bg" => "bg-color",
            "shadow" when ShadowSizes.Contains(value) => "shadow",
            "shadow" => "shadow-color",
            "ring" or "ring-offset" or "outline" or "stroke" when isLength => prefix + "-width",
            "outline" when value is "none" or "hidden" or "dashed" or "dotted" or "double" => "outline-style",
            "ring" or "ring-offset" or "outline" or "stroke" => prefix + "-color",
            "border" when BorderStyles.Contains(value) => "border-style",
            _ when prefix.StartsWith("border") && isLength => prefix + "-width",
            _ when prefix.StartsWith("border") => prefix + "-color",
            _ => prefix,
        };
    }

    /// <summary>
    /// The index of the last ':' outside square brackets, or -1 when the class has no variant.
    /// </summary>
    private static int LastVariantColon(string cls)
    {
        var depth = 0;
        var last = -1;
        for (var i = 0; i < cls.Length; i++)
        {
            switch (cls[i])
            {
                case '[': depth++; break;
                case ']': depth--; break;
                case ':' when depth == 0: last = i; break;
            }
        }
        return last;
    }
}
