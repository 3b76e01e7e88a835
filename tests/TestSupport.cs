using Xunit;

namespace Tests
{
    /// <summary>The tests that use the Unity stand-in's one world (or the game's static state) run in this collection,
    /// one at a time.</summary>
    [CollectionDefinition("World", DisableParallelization = true)]
    public class WorldCollection { }
}
