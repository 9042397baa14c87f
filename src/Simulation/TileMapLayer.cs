/*
 * Reads tile map layers from compiled content. A layer is read in the fixed order name, width,
 * height, visibility and tile pairs, so the writer must use the same order.
 * StringStringPairListReader reads a count followed by that many key and value strings.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace JumpNFight.Simulation
{
    public class TileMapLayer
    {
        public bool IsVisible;
        public string Name;
        public int Width;
        public int Height;
        public List<KeyValuePair<int, int>> Tiles = new List<KeyValuePair<int, int>>();

        public TileMapLayer(ContentReader input)
        {
            Name = input.ReadString();
            Width = input.ReadInt32();
            Height = input.ReadInt32();
            IsVisible = input.ReadBoolean();
            // The list built by the field initializer is replaced by the one read here.
            Tiles = input.ReadObject<List<KeyValuePair<int, int>>>(new IntIntPairListReader());
        }
    }

    public class StringStringPairListReader : ContentTypeReader<List<KeyValuePair<string, string>>>
    {
        protected override List<KeyValuePair<string, string>> Read(ContentReader input, List<KeyValuePair<string, string>> existingInstance)
        {
            int count = input.ReadInt32();
            List<KeyValuePair<string, string>> output = new List<KeyValuePair<string,string>>(count);

            for (int i = 0; i < count; i++)
            {
                output.Add(new KeyValuePair<string, string>(input.ReadString(), input.ReadString()));
            }
            return output;
        }
    }
}
