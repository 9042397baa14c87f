/*
 * Binds the shared ballistic weapon-system renderer to the "DiscGun" weapon system by supplying
 * that name.
 */
using Microsoft.Xna.Framework;

namespace JumpNFight.Screens
{
    class DiscGunWSRenderer : BalisticWSRendererBase
    {
        public DiscGunWSRenderer(Game game)
            : base(game)
        {
        }

        protected override string WeaponSystemName
        {
            get { return "DiscGun"; }
        }
    }
}
