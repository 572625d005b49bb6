/*
 * Checks the trapezoidal shadow map matrix against the game's own camera and light. ToMap sends a
 * world point through the light's view, its projection and the TSM matrix, then divides by W to
 * get map coordinates from −1 to 1. The first test maps the camera frustum's eight corners and its
 * focus point; the second checks the light's view axes.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using ShadowMap.VEngine;
using Xunit;

namespace ShadowMap.Tests
{
    public class TsmTests
    {
        private static Vector2 ToMap(Vector3 world, VLight light, Matrix tsm)
        {
            // With row vectors, the product applies the view first, then the projection, then the
            // TSM matrix.
            Vector4 p = Vector4.Transform(new Vector4(world, 1), light.View * light.Projection * tsm);
            return new Vector2(p.X / p.W, p.Y / p.W);
        }

        [Fact]
        public void TheTrapezoidFitsTheFrustumToTheMapWithTheFocusOnTheEightyPercentLine()
        {
            // The camera where the game puts it, and turned.
            Play play = new Play(Play.Lines(Enumerable.Repeat("RightStick=1,0", 20).ToArray()), 1 / 60.0);
            play.Frames(40);
            VCamera camera = play.Field<VPlayer>("player").Camera;
            VLight light = play.Field<VLight>("light0");
            Matrix tsm = TSM.ComputeTsmMatrix(camera, light, 80f, 80f, 2048);

            Matrix toWorld = Matrix.Invert(camera.GetViewMatrix() * camera.GetProjMatrix());
            Vector2[] corners = new Vector2[8];
            for (int i = 0; i < 8; i++) {
                // Corner i takes x from bit 0, y from bit 1 and depth from bit 2, with 0 for the
                // near plane and 1 for the far one, so corners 0 to 3 are near and 4 to 7 far; i =
                // 5 gives (1, −1, 1).
                Vector4 corner = Vector4.Transform(new Vector4((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 4, 1), toWorld);
                corners[i] = ToMap(new Vector3(corner.X / corner.W, corner.Y / corner.W, corner.Z / corner.W), light, tsm);
            }
            // Every corner inside the square, and the trapezoid's sides on its sides: half a texel
            // (1 / 2048 in clip units) off.
            const float halfTexel = 1f / 2048;
            Assert.Equal(-1 - halfTexel, corners.Min(c => c.X), 1e-3);
            Assert.Equal(1 - halfTexel, corners.Max(c => c.X), 1e-3);
            Assert.Equal(-1 + halfTexel, corners.Min(c => c.Y), 1e-3);
            Assert.Equal(1 + halfTexel, corners.Max(c => c.Y), 1e-3);
            // The near side at the top line, the far side at the base line.
            Assert.Equal(-1 + halfTexel, corners.Take(4).Min(c => c.Y), 1e-3);
            Assert.Equal(1 + halfTexel, corners.Skip(4).Max(c => c.Y), 1e-3);

            Vector3 look = Vector3.Normalize(camera.Target - camera.Position);
            // The point 80 along the look line must land 80% of the way from the near line at −1
            // to the base at 1: −1 + 0.8 × 2 = 0.6.
            Assert.Equal(0.6f + halfTexel, ToMap(camera.Position + look * 80f, light, tsm).Y, 1e-3);
        }

        [Fact]
        public void TheLightLooksAlongLookWithUpUp()
        {
            Play play = new Play("", 1 / 60.0);
            VLight light = play.Field<VLight>("light0");
            Vector3 position = new Vector3(256, 512, 256);

            // Game1's axes: right X, up Z, look -Y; the view looks down its -Z.
            AssertNear(new Vector3(0, 0, -100), Vector3.Transform(position + new Vector3(0, -100, 0), light.View));
            AssertNear(new Vector3(0, 10, 0), Vector3.Transform(position + new Vector3(0, 0, 10), light.View));
            AssertNear(new Vector3(10, 0, 0), Vector3.Transform(position + new Vector3(10, 0, 0), light.View));
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // Each axis is compared with an absolute tolerance of 1e-3.
            Assert.Equal(expected.X, actual.X, 1e-3);
            Assert.Equal(expected.Y, actual.Y, 1e-3);
            Assert.Equal(expected.Z, actual.Z, 1e-3);
        }
    }
}
