/*
 * Holds the single service collection that startup fills and then builds.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Dalnovo;

public static class Composition
{
    public static ServiceCollection ServiceCollection { get; private set; } = new();
}
