// Replacement for the FontRenderer library, which no registry serves: written from the game's calls.
// A Font is loaded with content.Load<Font> and draws formatted text through a sprite batch.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FontRenderer
{
    public class Font
    {
        private SpriteFont spriteFont;

        internal Font(SpriteFont spriteFont)
        {
            this.spriteFont = spriteFont;
        }

        /// <summary>
        /// Formats the text as string.Format does and draws it at the position, scaled.
        /// </summary>
        public void DrawArgs(Vector2 position, float scale, Color color, SpriteBatch spriteBatch, string format,
            params object[] args)
        {
            spriteBatch.DrawString(this.spriteFont, string.Format(format, args), position, color, 0f, Vector2.Zero,
                scale, SpriteEffects.None, 0f);
        }
    }
}
