// Stand-in for XNA 3.1's SpriteBatch blend modes, which MonoGame lacks:
// SpriteBlendMode, SaveStateMode and the 3.1 form of SpriteBatch.Begin, handed on to MonoGame's Begin.
namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode
    {
        None,
        AlphaBlend,
        Additive,
    }

    public enum SaveStateMode
    {
        None,
        SaveState,
    }

    public static class SpriteBatchBlendModes
    {
        public static BlendState ToBlendState(this SpriteBlendMode blendMode)
        {
            if (blendMode == SpriteBlendMode.Additive)
                return BlendState.Additive;
            if (blendMode == SpriteBlendMode.None)
                return BlendState.Opaque;
            return BlendState.NonPremultiplied; // XNA 3.1's AlphaBlend: textures are not premultiplied
        }

        public static void Begin(this SpriteBatch spriteBatch, SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode, Matrix transformMatrix)
        {
            spriteBatch.Begin(sortMode, blendMode.ToBlendState(), null, null, null, null, transformMatrix);
        }
    }
}
