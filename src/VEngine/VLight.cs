using System;
using Microsoft.Xna.Framework;

namespace ShadowMap.VEngine
{
    /// <summary>
    /// The scene's light: a position with a view along its own axes and a perspective projection,
    /// from which the shadow map is rendered.
    /// </summary>
    public class VLight
    {
        public Vector4 LightPos;
        public Matrix View;
        public Matrix Projection;
        public float Intensity;
        /// <summary>
        /// The radius of the light's disc, in world units; the penumbra widens with it.
        /// </summary>
        public float LightRadius;

        //-----------------------------------------------------------------------------
        // Procedure: ModifyLightView
        //-----------------------------------------------------------------------------
        public void ModifyLightView(Vector4 position, Vector3 right, Vector3 up, Vector3 look)
        {
            this.LightPos = position;
            Vector3 eye = new Vector3(position.X, position.Y, position.Z);
            // The view's axes are right, up and, as XNA's projections look down −Z, −look.
            this.View = Matrix.Identity;
            this.View.M11 = right.X; this.View.M12 = up.X; this.View.M13 = -look.X;
            this.View.M21 = right.Y; this.View.M22 = up.Y; this.View.M23 = -look.Y;
            this.View.M31 = right.Z; this.View.M32 = up.Z; this.View.M33 = -look.Z;
            this.View.M41 = -Vector3.Dot(right, eye);
            this.View.M42 = -Vector3.Dot(up, eye);
            this.View.M43 = Vector3.Dot(look, eye);
        }

        //-----------------------------------------------------------------------------
        // Procedure: ModifyLightProjection
        //-----------------------------------------------------------------------------
        public void ModifyLightProjection(float fov, float aspect, float nearClip, float farClip)
        {
            this.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(fov), aspect, nearClip, farClip);
        }

        //-----------------------------------------------------------------------------
        // Procedure: ModifyLightProperty
        //-----------------------------------------------------------------------------
        public void ModifyLightProperty(float intensity, float lightRadius)
        {
            this.Intensity = intensity;
            this.LightRadius = lightRadius;
        }
    }
}
