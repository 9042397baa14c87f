using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using JumpNFight.Screens;
using Microsoft.Xna.Framework;

namespace JumpNFight.Simulation
{
    /// <summary>
    /// Content pipeline reader that hands the whole stream to the Tileset constructor.
    /// </summary>
    public class TilesetReader : ContentTypeReader<Tileset>
    {
        protected override Simulation.Tileset Read(ContentReader input, Simulation.Tileset existingInstance)
        {
            return new Simulation.Tileset(input);
        }
    }
}
