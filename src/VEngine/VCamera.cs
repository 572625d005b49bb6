using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ShadowMap.VEngine
{
    /// <summary>
    /// The player's camera: a position looking at a target, with a perspective projection over a
    /// viewport. VPlayer places it; Game1 reads its matrices and clip planes.
    /// </summary>
    public class VCamera
    {
        public enum CameraMode
        {
            ModeThirdPerson
        }

        private Matrix view;
        private Matrix projection;
        private Viewport viewport;

        public VCamera()
        {
            this.FOV = 60f;
            this.Target = -Vector3.UnitZ;
            this.view = Matrix.Identity;
            this.projection = Matrix.Identity;
        }

        /// <summary>
        /// The vertical field of view, in degrees.
        /// </summary>
        public float FOV;
        public float NearClip;
        public float FarClip;
        public BoundingBox VolumeInfo;
        public Vector3 Position;
        public Vector3 Target;

        private float AspectRatio
        {
            get { return (float)this.viewport.Width / this.viewport.Height; }
        }

        //-----------------------------------------------------------------------------
        // Procedure: SetViewport
        //-----------------------------------------------------------------------------
        public void SetViewport(int x, int y, int width, int height, float nearClip, float farClip, GraphicsDevice device)
        {
            this.viewport = new Viewport();
            this.viewport.X = x;
            this.viewport.Y = y;
            this.viewport.Width = width;
            this.viewport.Height = height;
            this.NearClip = nearClip;
            this.FarClip = farClip;
            device.Viewport = this.viewport;
            UpdateRenderProj(device);
        }

        public Matrix GetViewMatrix()
        {
            return this.view;
        }

        public Matrix GetProjMatrix()
        {
            return this.projection;
        }

        //-----------------------------------------------------------------------------
        // Procedure: UpdateRenderView
        //-----------------------------------------------------------------------------
        public void UpdateRenderView(GraphicsDevice device)
        {
            // XNA has no fixed-function transform to set on the device: the effects read the
            // matrix from GetViewMatrix.
            this.view = Matrix.CreateLookAt(this.Position, this.Target, Vector3.Up);
        }

        //-----------------------------------------------------------------------------
        // Procedure: UpdateRenderProj
        //-----------------------------------------------------------------------------
        public void UpdateRenderProj(GraphicsDevice device)
        {
            this.projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(this.FOV), this.AspectRatio,
                this.NearClip, this.FarClip);
        }
    }
}
