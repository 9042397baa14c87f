/*
 * Turns a Tiled .tmx map into the binary layout the game loads. The importer reads the XML into
 * TileMapContent, the pass-through processor leaves it unchanged, and the writer serialises it
 * field by field. The writer's order of values is the file format, so it must match, step for
 * step, what the runtime reader reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace JumpNFight.Pipeline
{
    public class TileMapContent
    {
        public int Width;
        public int Height;
        public TilesetContent Tileset = new TilesetContent();
        public List<TileMapLayerContent> Layers = new List<TileMapLayerContent>();
    }

    /// <summary>
    /// Width and Height count tiles; the texture is built as its own asset.
    /// </summary>
    public class TilesetContent
    {
        public int Width;
        public int Height;
        public string TextureAsset;
        public Dictionary<int, List<KeyValuePair<string, string>>> TileProperties = new Dictionary<int, List<KeyValuePair<string, string>>>();
    }

    /// <summary>
    /// Non-empty tiles as (row-major index, Tiled global tile ID) pairs.
    /// </summary>
    public class TileMapLayerContent
    {
        public string Name;
        public int Width;
        public int Height;
        public bool IsVisible;
        /// <summary>
        /// With a layer 4 tiles wide, index 6 is column 2 of row 1.
        /// </summary>
        public List<KeyValuePair<int, int>> Tiles = new List<KeyValuePair<int, int>>();
    }

    /// <summary>
    /// Reads a Tiled .tmx map with one embedded tileset and CSV layers.
    /// </summary>
    [ContentImporter(".tmx", DisplayName = "Tiled Map Importer", DefaultProcessor = "PassThroughProcessor")]
    public class TileMapImporter : ContentImporter<TileMapContent>
    {
        public override TileMapContent Import(string filename, ContentImporterContext context)
        {
            XElement map = XDocument.Load(filename).Root;
            // The explicit int casts on XAttribute throw when an attribute is missing, so width
            // and height are required.
            var content = new TileMapContent() { Width = (int)map.Attribute("width"), Height = (int)map.Attribute("height") };

            XElement tileset = map.Element("tileset");
            XElement image = tileset.Element("image");
            // Tile columns are the image width over the tile width, rounded down: a 256 px image
            // of 32 px tiles gives 8.
            content.Tileset.Width = (int)image.Attribute("width") / (int)tileset.Attribute("tilewidth");
            content.Tileset.Height = (int)image.Attribute("height") / (int)tileset.Attribute("tileheight");
            // Only the bare file name is kept, so the texture must be built as an asset of that
            // name; a source of art/tiles.png gives tiles.
            content.Tileset.TextureAsset = Path.GetFileNameWithoutExtension((string)image.Attribute("source"));
            foreach (XElement tile in tileset.Elements("tile"))
            {
                // Keyed by the tile element's id; a second tile element with the same id makes Add
                // throw. Descendants also finds property elements nested under a properties
                // element.
                content.Tileset.TileProperties.Add((int)tile.Attribute("id"), tile.Descendants("property")
                    .Select(p => new KeyValuePair<string, string>((string)p.Attribute("name"), (string)p.Attribute("value"))).ToList());
            }

            foreach (XElement layer in map.Elements("layer"))
            {
                var layerContent = new TileMapLayerContent()
                {
                    Name = (string)layer.Attribute("name"),
                    Width = (int)layer.Attribute("width"),
                    Height = (int)layer.Attribute("height"),
                    IsVisible = ((int?)layer.Attribute("visible") ?? 1) != 0
                };
                // Expects CSV-encoded data; TrimEntries removes whitespace and line breaks around
                // each number.
                string[] tiles = layer.Element("data").Value.Split(',', StringSplitOptions.TrimEntries);
                for (int i = 0; i < tiles.Length; i++)
                {
                    int tile = int.Parse(tiles[i]);
                    // Zero is an empty cell and is dropped, so the data 0,5,0,7 stores (1, 5) and
                    // (3, 7).
                    if (tile != 0)
                        layerContent.Tiles.Add(new KeyValuePair<int, int>(i, tile));
                }
                content.Layers.Add(layerContent);
            }
            return content;
        }
    }

    /// <summary>
    /// Writes the layout TileMap, Tileset and TileMapLayer read back in the game.
    /// </summary>
    [ContentTypeWriter]
    public class TileMapWriter : ContentTypeWriter<TileMapContent>
    {
        protected override void Write(ContentWriter output, TileMapContent value)
        {
            output.Write(value.Width);
            output.Write(value.Height);

            // The tileset is written in place, not as an external reference.
            output.Write(false);
            output.Write(value.Tileset.Width);
            output.Write(value.Tileset.Height);
            // Each count precedes its entries so the reader knows how many to read; properties are
            // written as name, then value.
            output.Write(value.Tileset.TileProperties.Count);
            foreach (var tile in value.Tileset.TileProperties)
            {
                output.Write(tile.Key);
                output.Write(tile.Value.Count);
                foreach (var property in tile.Value)
                {
                    output.Write(property.Key);
                    output.Write(property.Value);
                }
            }
            // An external reference is the referenced asset's name relative to this one.
            output.Write(value.Tileset.TextureAsset);

            output.Write(value.Layers.Count);
            foreach (var layer in value.Layers)
            {
                output.Write(layer.Name);
                output.Write(layer.Width);
                output.Write(layer.Height);
                output.Write(layer.IsVisible);
                // Tiles are written as (index, global ID) pairs after their count, in the order
                // the importer found them.
                output.Write(layer.Tiles.Count);
                foreach (var tile in layer.Tiles)
                {
                    output.Write(tile.Key);
                    output.Write(tile.Value);
                }
            }
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            // These are assembly-qualified type names resolved at load time; renaming or moving
            // the game's reader or map type means changing these strings.
            return "JumpNFight.Simulation.TileMapReader, JumpNFight";
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "JumpNFight.Simulation.TileMap, JumpNFight";
        }
    }
}
