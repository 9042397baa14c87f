/*
 * Gives the inherited ballistic renderer the weapon-system name "LandMine"; everything else comes
 * from the base class.
 */
using Microsoft.Xna.Framework;

namespace JumpNFight.Screens
{
    class LandMineWSRenderer : BalisticWSRendererBase
    {
        public LandMineWSRenderer(Game game) :
            base(game)
        { }

        protected override string WeaponSystemName
        {
            get { return "LandMine"; }
        }

    }
}
