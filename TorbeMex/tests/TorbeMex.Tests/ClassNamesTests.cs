/*
 * Checks that ClassNames.cn joins class lists, skipping null and blank entries and trimming
 * spaces, and that when two classes set the same kind of style the later one wins, while different
 * kinds, variants and border width against colour all stay.
 */
using TorbeMex.Components;

namespace TorbeMex.Tests;

public class ClassNamesTests
{
    /// <summary>
    /// The second argument is only the message shown on failure; "px-2" then "py-1 p-4" gives
    /// "p-4", since p-4 covers both axes.
    /// </summary>
    [Theory]
    [InlineData("a b", "a b", new[] { "a", null, "", " b " })]
    [InlineData("rounded-md bg-muted p-2", "the later padding and background win", new[] { "p-4 bg-primary rounded-md", "bg-muted p-2" })]
    [InlineData("text-sm text-destructive", "a size and a colour are different kinds", new[] { "text-sm text-foreground", "text-destructive" })]
    [InlineData("hover:bg-accent w-full bg-transparent", "variants are separate kinds", new[] { "w-40 hover:bg-accent", "w-full bg-transparent" })]
    [InlineData("border border-destructive", "width and colour of a border", new[] { "border border-input", "border-destructive" })]
    [InlineData("p-4", "a wider padding drops the narrower ones before it", new[] { "px-2", "py-1 p-4" })]
    [InlineData("flex-col block", "display and flex direction", new[] { "flex flex-col", "block" })]
    public void LaterClassOfTheSameKindWins(string expected, string because, string?[] lists)
    {
        // Whole strings are compared, so order counts: rounded-md stays first and bg-muted p-2
        // follow.
        Assert.True(expected == ClassNames.cn(lists), because);
    }
}
