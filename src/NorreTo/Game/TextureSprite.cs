namespace NorreTo.Game
{
    /// <summary>
    /// A sprite that draws a texture fitted into its size.
    /// </summary>
    public class TextureSprite : CollectibleSprite
    {
        public TextureSprite(TextureAsset texture) : base(texture)
        {
        }
    }
}
