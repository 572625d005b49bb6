/*
 * Draws a cube of six textured faces centred on the camera, as a backdrop. The constructor loads
 * the sky box effect and fills one vertex buffer with 24 corners, four per face, in the same order
 * as the textures array. Render moves the cube to the camera on every call, so the eye never
 * reaches its walls. It then draws face by face with depth testing off, so anything drawn before
 * it is painted over.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ShadowMap.VEngine
{
    /// <summary>
    /// A textured box around the camera, drawn before the scene without depth.
    /// </summary>
    public class VSkyBox
    {
        private GraphicsDevice device;
        private Texture2D[] textures;
        private Effect effect;
        private VertexBuffer vertexBuffer;
        private VertexDeclaration vertexDeclaration;

        /// <param name="textures">Front, back, left, right, top and bottom.</param>
        /// <param name="size">Half the box's edge.</param>
        public VSkyBox(ContentManager content, GraphicsDevice device, Texture2D[] textures, float size)
        {
            this.device = device;
            this.textures = textures;
            this.effect = content.Load<Effect>("resources\\effects\\skybox");

            // Each face as a fan of four corners, seen from inside.
            float s = size;
            // Face k takes corners 4k to 4k+3, in the front, back, left, right, top, bottom order
            // given for the textures. With size 10, the front face is the square at z = −10.
            Vector3[] corners = {
                new Vector3(-s, -s, -s), new Vector3(s, -s, -s), new Vector3(s, s, -s), new Vector3(-s, s, -s),
                new Vector3(s, -s, s), new Vector3(-s, -s, s), new Vector3(-s, s, s), new Vector3(s, s, s),
                new Vector3(-s, -s, s), new Vector3(-s, -s, -s), new Vector3(-s, s, -s), new Vector3(-s, s, s),
                new Vector3(s, -s, -s), new Vector3(s, -s, s), new Vector3(s, s, s), new Vector3(s, s, -s),
                new Vector3(-s, s, -s), new Vector3(s, s, -s), new Vector3(s, s, s), new Vector3(-s, s, s),
                new Vector3(-s, -s, s), new Vector3(s, -s, s), new Vector3(s, -s, -s), new Vector3(-s, -s, -s)
            };
            // The same four texture corners repeat on every face through i % 4. Each face's first
            // corner, at the bottom, gets (0,1), the image's bottom left.
            Vector2[] textureCorners = { new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 0) };
            VertexPositionTexture[] vertices = new VertexPositionTexture[corners.Length];
            for (int i = 0; i < corners.Length; i++) {
                vertices[i] = new VertexPositionTexture(corners[i], textureCorners[i % 4]);
            }
            this.vertexBuffer = new VertexBuffer(device, VertexPositionTexture.SizeInBytes * vertices.Length,
                ResourceUsage.None, ResourceManagementMode.Manual);
            this.vertexBuffer.SetData<VertexPositionTexture>(vertices);
            this.vertexDeclaration = new VertexDeclaration(device, VertexPositionTexture.VertexElements);
        }

        //-----------------------------------------------------------------------------
        // Procedure: Render
        //-----------------------------------------------------------------------------
        public void Render(VCamera camera)
        {
            this.device.RenderState.DepthBufferEnable = false;
            this.device.VertexDeclaration = this.vertexDeclaration;
            this.device.Vertices[0].SetSource(this.vertexBuffer, 0, VertexPositionTexture.SizeInBytes);
            // The world matrix is only a translation to the camera, so the box turns with the view
            // but keeps its distance from the eye.
            this.effect.Parameters["World"].SetValue(Matrix.CreateTranslation(camera.Position));
            this.effect.Parameters["View"].SetValue(camera.GetViewMatrix());
            this.effect.Parameters["Projection"].SetValue(camera.GetProjMatrix());
            // Effect.Begin runs once per face so that each face's texture is set before its passes
            // begin. The textures array may hold at most six entries, one for each four-vertex
            // face in the buffer.
            for (int face = 0; face < this.textures.Length; face++) {
                this.effect.Parameters["SkyTexture"].SetValue(this.textures[face]);
                this.effect.Begin();
                foreach (EffectPass pass in this.effect.CurrentTechnique.Passes) {
                    pass.Begin();
                    // Each face starts at vertex face*4 and draws two triangles; for example, face
                    // 2 draws vertices 8 to 11.
                    this.device.DrawPrimitives(PrimitiveType.TriangleFan, face * 4, 2);
                    pass.End();
                }
                this.effect.End();
            }
            this.device.RenderState.DepthBufferEnable = true;
        }
    }
}
