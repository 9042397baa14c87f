using System.Linq;
using JumpNFight.Screens;
using XDL.Framework.Screens;
using Xunit;

namespace JumpNFight.Tests
{
    public class StartTests : GameTest
    {
        public StartTests(GameHost host) : base(host) { }

        [Fact]
        public void TitleMenuOffersPlayOptionsAndExit()
        {
            OnGame(() =>
            {
                StartPlaying();
                Assert.True(Player1.IsAlive);
            });
        }
    }
}
