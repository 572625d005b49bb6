using System;
using Microsoft.Xna.Framework;

namespace ShadowMap.VEngine
{
    /// <summary>
    /// Trapezoidal shadow maps: the matrix, applied after the light's view and projection, that maps
    /// the trapezoid bounding the camera's frustum in the light's post-perspective space onto the
    /// shadow map, so that the map spends its texels near the camera.
    /// </summary>
    public static class TSM
    {
        //-----------------------------------------------------------------------------
        // Procedure: ComputeTsmMatrix
        //-----------------------------------------------------------------------------
        /// <param name="frustumCut">Distance from the camera at which the frustum is cut: the part
        /// before the cut is the focus region.</param>
        /// <param name="focusPercent">How much of the map, from its top line, the focus region takes.</param>
        /// <param name="shadowMapHeight">The map's size in texels, for the half-texel offset.</param>
        public static Matrix ComputeTsmMatrix(VCamera camera, VLight light, float frustumCut, float focusPercent,
            float shadowMapHeight)
        {
            Matrix toLight = light.View * light.Projection;
            Matrix cameraWorld = Matrix.Invert(camera.GetViewMatrix());

            // The camera's frustum corners, near then far, and the centre of the focus cut, in the
            // light's post-perspective space.
            float tanY = (float)Math.Tan(MathHelper.ToRadians(camera.FOV) / 2);
            float tanX = tanY * camera.GetProjMatrix().M22 / camera.GetProjMatrix().M11;
            Vector2[] corners = new Vector2[8];
            for (int i = 0; i < 8; i++) {
                float d = i < 4 ? camera.NearClip : camera.FarClip;
                corners[i] = ToLight(new Vector3((i & 1) == 0 ? -d * tanX : d * tanX, (i & 2) == 0 ? -d * tanY : d * tanY, -d),
                    cameraWorld, toLight);
            }
            Vector2 nearCentre = ToLight(new Vector3(0, 0, -camera.NearClip), cameraWorld, toLight);
            Vector2 farCentre = ToLight(new Vector3(0, 0, -camera.FarClip), cameraWorld, toLight);
            Vector2 focus = ToLight(new Vector3(0, 0, -frustumCut), cameraWorld, toLight);

            // The centre line runs from the near side to the far side; when the camera looks along
            // the light it has no direction of its own, and the map's y axis is taken.
            Vector2 u = new Vector2(farCentre.X - nearCentre.X, farCentre.Y - nearCentre.Y);
            float length = (float)Math.Sqrt(u.X * u.X + u.Y * u.Y);
            if (length < 1e-4f) {
                u = new Vector2(0, 1);
            } else {
                u = new Vector2(u.X / length, u.Y / length);
            }
            Vector2 v = new Vector2(-u.Y, u.X);

            // The top line passes through the nearest corner and the base line through the farthest.
            float top = float.MaxValue;
            float bottom = float.MinValue;
            foreach (Vector2 p in corners) {
                float along = Along(p, nearCentre, u);
                top = Math.Min(top, along);
                bottom = Math.Max(bottom, along);
            }
            float lambda = bottom - top;

            // The 80% rule: the apex lies eta before the top line, so that the focus point lands on
            // the focusPercent line, xi, of the map running from -1 at the top to 1 at the base.
            float xi = -1f + 2f * focusPercent / 100f;
            float delta = Along(focus, nearCentre, u) - top;
            float denominator = lambda * (1 + xi) - 2 * delta;
            // Past 100 lambda the trapezoid is a rectangle in all but name.
            float eta = denominator > 0 ? Math.Min(lambda * delta * (1 - xi) / denominator, 100 * lambda) : 100 * lambda;
            Vector2 apex = new Vector2(nearCentre.X + (top - eta) * u.X, nearCentre.Y + (top - eta) * u.Y);

            // The sides run from the apex through the outermost corners, as slopes across the centre line.
            float slopeMin = float.MaxValue;
            float slopeMax = float.MinValue;
            foreach (Vector2 p in corners) {
                float slope = Along(p, apex, v) / Along(p, apex, u);
                slopeMin = Math.Min(slopeMin, slope);
                slopeMax = Math.Max(slopeMax, slope);
            }
            float slopeCentre = (slopeMax + slopeMin) / 2;
            float slopeHalf = (slopeMax - slopeMin) / 2;

            // With a the distance from the apex along the centre line and b across it, the map is
            // x = (b / a − slopeCentre) / slopeHalf and y = A − B / a, which takes the top line (a = eta)
            // to -1 and the base line (a = eta + lambda) to 1. Depth passes through; the shaders take it
            // from the light's own projection.
            float scaleA = 1 + 2 * eta / lambda;
            float scaleB = 2 * eta * (eta + lambda) / lambda;
            float apexU = apex.X * u.X + apex.Y * u.Y;
            float apexV = apex.X * v.X + apex.Y * v.Y;
            Matrix tsm = Matrix.Identity;
            tsm.M11 = (v.X - slopeCentre * u.X) / slopeHalf;
            tsm.M21 = (v.Y - slopeCentre * u.Y) / slopeHalf;
            tsm.M41 = (slopeCentre * apexU - apexV) / slopeHalf;
            tsm.M12 = scaleA * u.X;
            tsm.M22 = scaleA * u.Y;
            tsm.M42 = -scaleA * apexU - scaleB;
            tsm.M14 = u.X;
            tsm.M24 = u.Y;
            tsm.M44 = -apexU;

            // Direct3D 9 samples at texel corners: half a texel, 1 / height in clip units, lines the
            // map's texel centres up with the pixels that write them.
            return tsm * Matrix.CreateTranslation(-1f / shadowMapHeight, 1f / shadowMapHeight, 0);
        }

        private static Vector2 ToLight(Vector3 cameraPoint, Matrix cameraWorld, Matrix toLight)
        {
            Vector4 p = Vector4.Transform(new Vector4(Vector3.Transform(cameraPoint, cameraWorld), 1), toLight);
            return new Vector2(p.X / p.W, p.Y / p.W);
        }

        private static float Along(Vector2 p, Vector2 origin, Vector2 axis)
        {
            return (p.X - origin.X) * axis.X + (p.Y - origin.Y) * axis.Y;
        }
    }
}
