using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FontRenderer;

namespace ShadowMap.VEngine
{
    public enum TextAnimationLife
    {
        /// <summary>
        /// The text enters, stays, leaves and is done.
        /// </summary>
        TextAnimationOnce
    }

    public enum TextAnimationState
    {
        TextAnimationEnter = 0,
        TextAnimationIdle,
        TextAnimationLeave
    }

    public enum TextAnimation
    {
        TextNull = 0,
        TextFadeIn,
        TextFadeOut
    }

    /// <summary>
    /// A line of text over its shadow that animates through its three states, each for its own
    /// seconds: enter, idle and leave.
    /// </summary>
    public class VTextSystem
    {
        /// <summary>
        /// The batch that every text draws into; the game sets it once.
        /// </summary>
        public static SpriteBatch spriteBatch;

        private Font font;
        private TextAnimationLife life;
        private Vector2 position;
        private Vector4 color;
        private Vector4 shadowColor;
        private float scale;
        private string text;
        private TextAnimation[] animation = new TextAnimation[3];
        private float[] duration = new float[3];
        private TextAnimationState state;
        private float elapsed;
        private bool active;

        public VTextSystem(Font font, TextAnimationLife life)
        {
            this.font = font;
            this.life = life;
        }

        public void SetText(Vector2 position, Vector4 color, Vector4 shadowColor, float scale, string text)
        {
            this.position = position;
            this.color = color;
            this.shadowColor = shadowColor;
            this.scale = scale;
            this.text = text;
        }

        public void UpdateText(string text)
        {
            this.text = text;
        }

        public void SetAnimation(TextAnimationState state, TextAnimation animation, float seconds)
        {
            this.animation[(int)state] = animation;
            this.duration[(int)state] = seconds;
        }

        /// <summary>
        /// Starts the animation from its entering, also while it runs.
        /// </summary>
        public void ActivateAnimation()
        {
            this.state = TextAnimationState.TextAnimationEnter;
            this.elapsed = 0f;
            this.active = true;
        }

        public bool IsActive()
        {
            return this.active;
        }

        //-----------------------------------------------------------------------------
        // Procedure: Update
        //-----------------------------------------------------------------------------
        /// <summary>
        /// Walks the states by the elapsed time; false once a text that lives once has left.
        /// </summary>
        public bool Update(GameTime gameTime)
        {
            if (!this.active) {
                return false;
            }
            this.elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
            while (this.elapsed >= this.duration[(int)this.state]) {
                this.elapsed -= this.duration[(int)this.state];
                if (this.state == TextAnimationState.TextAnimationLeave) {
                    // A text that lives once is done when it has left.
                    this.active = this.life != TextAnimationLife.TextAnimationOnce;
                    return this.active;
                }
                this.state++;
            }
            return true;
        }

        /// <summary>
        /// The fade of the current state: 0 to 1 fading in, 1 to 0 fading out.
        /// </summary>
        private float Alpha
        {
            get {
                float done = this.elapsed / this.duration[(int)this.state];
                switch (this.animation[(int)this.state]) {
                    case TextAnimation.TextFadeIn:
                        return done;
                    case TextAnimation.TextFadeOut:
                        return 1f - done;
                    default:
                        return 1f;
                }
            }
        }

        //-----------------------------------------------------------------------------
        // Procedure: Draw
        //-----------------------------------------------------------------------------
        public void Draw()
        {
            float alpha = this.Alpha;
            Vector4 shadow = this.shadowColor;
            shadow.W *= alpha;
            Vector4 face = this.color;
            face.W *= alpha;
            this.font.DrawArgs(new Vector2(this.position.X + 2, this.position.Y + 2), this.scale, new Color(shadow),
                spriteBatch, "{0}", this.text);
            this.font.DrawArgs(this.position, this.scale, new Color(face), spriteBatch, "{0}", this.text);
        }
    }
}
