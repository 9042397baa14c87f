/*
 * A tileset deserialized from a content stream in fixed order: width, height, a count of entries
 * each made of a tile ID and its string property list, then an external reference to the texture.
 * GetTileType maps a tile coordinate to an ID in row-major order, using Width as tiles per row. It
 * returns that tile's "type" property, or null. IntIntPairListReader reads a count followed by
 * that many int pairs.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using XDL.Framework;

namespace JumpNFight.Simulation
{
    public class Tileset
    {
        public int Width;
        public int Height;
        public Texture2D TilesetTexture;
        private Dictionary<int, List<KeyValuePair<string, string>>> m_tileProperties = new Dictionary<int,List<KeyValuePair<string,string>>>();

        public Tileset(ContentReader input)
        {
            Width = input.ReadInt32();
            Height = input.ReadInt32();

            int tileCount = input.ReadInt32();
            for (int i = 0; i < tileCount; i++)
            {
                int tileId = input.ReadInt32();
                // Dictionary.Add throws if the stream repeats a tile ID.
                m_tileProperties.Add(tileId, 
                    input.ReadObject<List<KeyValuePair<string, string>>>(new StringStringPairListReader()));
            }
            TilesetTexture = input.ReadExternalReference<Texture2D>();
        }

        public string GetTileType(Vector2i tile)
        {
            // Row-major: with Width 8, tile (3,2) gives 3 + 2*8 = 19.
            int tileId = tile.X + tile.Y * Width;
            return GetTileType(tileId);
        }
        public string GetTileType(int tileId)
        {
            List<KeyValuePair<string, string>> properties = null;
            if (m_tileProperties.TryGetValue(tileId, out properties))
            {
                // If the list has no "type" key, Find returns a default pair whose Value is null,
                // so the result is null then as well.
                return properties.Find(m => m.Key == "type").Value;
            }

            return null;
        }
    }
    public class IntIntPairListReader : ContentTypeReader<List<KeyValuePair<int, int>>>
    {
        protected override List<KeyValuePair<int, int>> Read(ContentReader input, List<KeyValuePair<int, int>> existingInstance)
        {
            int count = input.ReadInt32();
            var output = new List<KeyValuePair<int, int>>(count);

            for (int i = 0; i < count; i++)
            {
                // C# evaluates arguments left to right, so the first int read is the key and the
                // second is the value.
                output.Add(new KeyValuePair<int, int>(input.ReadInt32(), input.ReadInt32()));
            }
            return output;
        }
    }
}
