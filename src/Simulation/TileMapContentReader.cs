/*
 * Loads a tile map from compiled content and pre-renders its named layers into textures. The
 * content reader hands the stream to the TileMap constructor, which reads the dimensions, tileset
 * and layers in fixed order. Initialize then renders the Background and Foreground layers once
 * into render targets. GetTilesByType scans the Metadata layer for tiles whose tileset type
 * matches a name.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using XDL.Framework;
using Microsoft.Xna.Framework;

namespace JumpNFight.Simulation
{
    public class TileMapReader : ContentTypeReader<TileMap>
    {
        /// <summary>
        /// existingInstance is ignored; a new TileMap is always built from the stream.
        /// </summary>
        protected override TileMap Read(ContentReader input, TileMap existingInstance)
        {
            return new TileMap(input);
        }
    }

    public class TileMap
    {
        // Number of tiles
        public int Width;
        public int Height;
        public Tileset Tileset;
        public Texture2D Background;
        public Texture2D Foreground;

        public List<TileMapLayer> Layers = new List<TileMapLayer>();
        #region Constructor
        /// <summary>
        /// Reads width, height, an external-reference flag, the tileset (either as a reference or
        /// inline), the layer count and then each layer; this order has to match how the content
        /// was written.
        /// </summary>
        public TileMap(ContentReader input)
        {
            Width = input.ReadInt32();
            Height = input.ReadInt32();

            bool isExternalReference = input.ReadBoolean();

            if (isExternalReference)
            {
                Tileset = input.ReadExternalReference<Tileset>();
            }
            else
            {
                Tileset = new Tileset(input);
            }

            int layerCount = input.ReadInt32();

            for (int i = 0; i < layerCount; i++)
            {
                Layers.Add(new TileMapLayer(input));
            }            
        }
        #endregion

        // This method must be called once to generate a fixed texture back ground and fore ground
        public Texture2D RenderLayer(Game game, string layerName)
        {
            var device = game.GraphicsDevice;

            // The target has one World.UnitToPixel square per tile, so its size is the map size
            // times that factor.
            RenderTarget2D renderTarget = new RenderTarget2D(device, Width * World.UnitToPixel, Height * World.UnitToPixel);

            device.SetRenderTarget(renderTarget);
            // Clearing to transparent leaves cells without a tile see-through.
            device.Clear(Color.Transparent);

            using (SpriteBatch batch = new SpriteBatch(device))
            {
                batch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.PointClamp,
                    DepthStencilState.Default, RasterizerState.CullNone);

                // If no layer has this name, the texture comes back empty and transparent.
                TileMapLayer layer = Layers.Find((l) => l.Name == layerName);

                if (layer != null)
                {
                    foreach (var pair in layer.Tiles)
                    {
                        // Tile keys are row-major linear indices: with a layer width of 40, key 85
                        // gives column 5, row 2.
                        Vector2i tileCoord = new Vector2i(pair.Key % layer.Width, pair.Key / layer.Width);
                        // The tile value picks a 16-pixel cell in the tileset texture: with a
                        // tileset width of 8, value 10 is column 2, row 1, so the source rectangle
                        // starts at (32,16).
                        Vector2i textureCoord = new Vector2i(pair.Value % Tileset.Width, pair.Value / Tileset.Width);

                        batch.Draw(Tileset.TilesetTexture, new Rectangle(tileCoord.X * World.UnitToPixel, tileCoord.Y * World.UnitToPixel, World.UnitToPixel, World.UnitToPixel),
                            new Rectangle(textureCoord.X * 16, textureCoord.Y * 16, 16, 16), Color.White);
                    }
                }

                batch.End();
            }

            // Restores the back buffer so later drawing does not go into this texture.
            device.SetRenderTarget(null);
            // RenderLayer sets the initialized flag itself, so calling it directly first makes
            // Initialize return without rendering.
            m_isInitialized = true;

            return renderTarget;
        }

        public List<Vector2i> GetTilesByType(string typeName)
        {
            var result = new List<Vector2i>();

            // Types are read only from the Metadata layer.
            TileMapLayer layer = Layers.Find((l) => l.Name == "Metadata");

            foreach (var pair in layer.Tiles)
            {
                Vector2i tileCoord = new Vector2i(pair.Key % layer.Width, pair.Key / layer.Width);

                // Here the tile value minus one is passed to the tileset type lookup.
                if (Tileset.GetTileType(pair.Value - 1) == typeName)
                {
                    result.Add(tileCoord);
                }
            }

            return result;
        }

        bool m_isInitialized = false;
        
        /// <summary>
        /// Guarded so the two layer textures are rendered only on the first call; later calls
        /// return at once.
        /// </summary>
        public void Initialize(Game game)
        {
            if (m_isInitialized)
                return;
            
            m_isInitialized = true;

            Background = RenderLayer(game, "Background");
            Foreground = RenderLayer(game, "Foreground");
        }
    }
}
