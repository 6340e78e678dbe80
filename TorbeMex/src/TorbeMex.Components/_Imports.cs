/*
 * Empty component type in the root namespace, declaring no members.
 */
using Microsoft.AspNetCore.Components;

namespace TorbeMex.Components;

public class _Imports : ComponentBase;
