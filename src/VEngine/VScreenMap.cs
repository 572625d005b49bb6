/*
 * Draws a texture into a fixed rectangle of the screen as a two-triangle fan, for viewing maps
 * such as the shadow map. The constructor turns the pixel rectangle into clip-space corners once,
 * so the rectangle follows the back-buffer size the graphics manager reports at that moment.
 * Render picks one of the effect's two techniques by mode, sets the texture, alpha and stretch,
 * and draws with depth testing off.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ShadowMap.VEngine
{
    public enum ScreenMapRenderMode
    {
        /// <summary>
        /// Depths, stretched by a factor to be seen, shown with an alpha.
        /// </summary>
        RenderAlphaStretch,
        /// <summary>
        /// The blue channel, where the penumbra map keeps its intensity.
        /// </summary>
        RenderBlueChannel
    }

    /// <summary>
    /// Shows a texture in a rectangle of the screen, such as the shadow map inset.
    /// </summary>
    public class VScreenMap
    {
        private GraphicsDevice device;
        private Effect effect;
        private VertexBuffer vertexBuffer;
        private VertexDeclaration vertexDeclaration;

        public VScreenMap(GraphicsDeviceManager graphics, Effect effect, int x, int y, int width, int height)
        {
            this.device = graphics.GraphicsDevice;
            this.effect = effect;

            // The rectangle in pixels, turned into clip space over the back buffer.
            float left = 2f * x / graphics.PreferredBackBufferWidth - 1f;
            // Pixel y grows downward but clip y grows upward, hence the 1 minus. With an 800×600
            // back buffer and x=10, y=10, width=200, height=150, the corners come out as left
            // −0.975, right −0.475, top ≈0.967 and bottom ≈0.467.
            float right = 2f * (x + width) / graphics.PreferredBackBufferWidth - 1f;
            float top = 1f - 2f * y / graphics.PreferredBackBufferHeight;
            float bottom = 1f - 2f * (y + height) / graphics.PreferredBackBufferHeight;
            // The corners run clockwise on screen from the top left, the perimeter order a fan of
            // two triangles needs. Texture v grows downward, matching the image's rows.
            VertexPositionTexture[] vertices = {
                new VertexPositionTexture(new Vector3(left, top, 0), new Vector2(0, 0)),
                new VertexPositionTexture(new Vector3(right, top, 0), new Vector2(1, 0)),
                new VertexPositionTexture(new Vector3(right, bottom, 0), new Vector2(1, 1)),
                new VertexPositionTexture(new Vector3(left, bottom, 0), new Vector2(0, 1))
            };
            this.vertexBuffer = new VertexBuffer(this.device, VertexPositionTexture.SizeInBytes * vertices.Length,
                ResourceUsage.None, ResourceManagementMode.Manual);
            this.vertexBuffer.SetData<VertexPositionTexture>(vertices);
            this.vertexDeclaration = new VertexDeclaration(this.device, VertexPositionTexture.VertexElements);
        }

        //-----------------------------------------------------------------------------
        // Procedure: Render
        //-----------------------------------------------------------------------------
        public void Render(Texture2D texture, ScreenMapRenderMode mode, float alpha, float stretch)
        {
            this.effect.CurrentTechnique = this.effect.Techniques[mode == ScreenMapRenderMode.RenderAlphaStretch ?
                "AlphaStretch" : "BlueChannel"];
            this.effect.Parameters["ScreenTexture"].SetValue(texture);
            this.effect.Parameters["Alpha"].SetValue(alpha);
            this.effect.Parameters["Stretch"].SetValue(stretch);

            // Depth is switched off so the inset lands on top of whatever the depth buffer holds.
            // Afterwards it is set to true rather than back to its earlier value.
            this.device.RenderState.DepthBufferEnable = false;
            this.device.VertexDeclaration = this.vertexDeclaration;
            this.device.Vertices[0].SetSource(this.vertexBuffer, 0, VertexPositionTexture.SizeInBytes);
            this.effect.Begin();
            foreach (EffectPass pass in this.effect.CurrentTechnique.Passes) {
                pass.Begin();
                // Two primitives starting at vertex 0 make the fan over the four corners.
                this.device.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);
                pass.End();
            }
            this.effect.End();
            this.device.RenderState.DepthBufferEnable = true;
        }
    }
}
