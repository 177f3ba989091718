/*
 * Checks that a fresh session's load sequence finishes, reaches PlayerSelect when no save exists,
 * and counts no exceptions.
 */
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheLoadSequenceRunsToItsEndAndANewSaveReachesPlayerSelect()
        {
            using (var game = new GameSession())
            {
                Assert.False(game.Manager.IsLoading);
                Assert.Equal("PlayerSelect", game.Scene);
                Assert.Equal(0, game.Exceptions);
            }
        }
    }
}
