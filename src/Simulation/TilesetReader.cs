/*
 * A content-pipeline reader for Tileset. It passes the ContentReader to the Tileset constructor,
 * which consumes the serialized fields itself.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using JumpNFight.Screens;
using Microsoft.Xna.Framework;

namespace JumpNFight.Simulation
{
    public class TilesetReader : ContentTypeReader<Tileset>
    {
        protected override Tileset Read(ContentReader input, Tileset existingInstance)
        {
            return new Tileset(input);
        }
    }
}
