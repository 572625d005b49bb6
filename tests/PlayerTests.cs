/*
 * Checks the player's movement and its contact with the terrain. The first tests go through the
 * running game, where the pad sticks walk and turn the player and the camera follows. The rest
 * work on VPlayer and VTerrain directly, tracing the speed caps, friction, the height map's
 * interpolation and the callbacks that lift bodies above the ground with set numbers. LoadTerrain
 * loads the height map with a null device and is shared by the last two tests.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using ShadowMap.VEngine;
using Xunit;

namespace ShadowMap.Tests
{
    public class PlayerTests
    {
        /// <summary>
        /// Added to the ground height to give the height of the player's position when standing on
        /// it.
        /// </summary>
        private const float FeetBelowCentre = 2.34978f;

        [Fact]
        public void TheLeftStickWalksThePlayerAlongItsHeadingOnTheGround()
        {
            // 60 frames of 1/60 s hold the left stick forward for one second.
            Play play = new Play(Play.Lines(Enumerable.Repeat("LeftStick=0,1", 60).ToArray()), 1 / 60.0);
            VPlayer player = play.Field<VPlayer>("player");
            VTerrain terrain = play.Field<VTerrain>("terrain");
            Vector3 start = player.Position;
            play.Frames(60);

            // Turned by -135 degrees, forward is along +X and +Z alike; a second at the top speed.
            Vector3 moved = player.Position - start;
            Assert.InRange(moved.X, 8f, 12.5f);
            // Tolerances are absolute: 1e-3 for X against Z, and 0.1 for the height above the
            // ground.
            Assert.Equal(moved.X, moved.Z, 1e-3);
            Assert.Equal(terrain.GetHeight(player.Position.X, player.Position.Z, true) + FeetBelowCentre, player.Position.Y, 0.1);
            Assert.Equal("walk", CharacterTests.Clip(player.ThirdPersonCharacter));
        }

        [Fact]
        public void TheRightStickTurnsThePlayerAndTheCameraFollowsAboveTheGround()
        {
            // 45 frames of right stick sideways turn the player, 30 frames of it downward tilt the
            // camera, and then 60 frames pass with no input.
            string[] pad = Enumerable.Repeat("RightStick=1,0", 45).Concat(Enumerable.Repeat("RightStick=0,-1", 30))
                .Concat(Enumerable.Repeat("", 60)).ToArray();
            Play play = new Play(Play.Lines(pad), 1 / 60.0);
            VPlayer player = play.Field<VPlayer>("player");
            VTerrain terrain = play.Field<VTerrain>("terrain");
            play.Frames(pad.Length);

            // Heading -180: forward is +Z, so the camera stands back along -Z; pitched 30 degrees
            // down, the offset (0, 5, 20) turns to (0, 14.33, -14.82).
            Vector3 offset = player.Camera.Position - player.Position;
            // The worked numbers: 5·cos 30° + 20·sin 30° = 4.33 + 10 = 14.33, and 20·cos 30° −
            // 5·sin 30° = 17.32 − 2.5 = 14.82, negated because the camera is behind. Each axis may
            // be up to 0.5 off.
            Assert.Equal(0f, offset.X, 0.5);
            Assert.Equal(14.33f, offset.Y, 0.5);
            Assert.Equal(-14.82f, offset.Z, 0.5);
            Assert.Equal(player.Position, player.Camera.Target);
            // The camera must sit at least FeetBelowCentre above the ground beneath it.
            Assert.True(player.Camera.Position.Y - FeetBelowCentre >= terrain.GetHeight(player.Camera.Position.X, player.Camera.Position.Z, true));
        }

        [Fact]
        public void SpeedsAreHeldToTheirCapsAndFrictionStopsThePlayer()
        {
            VPlayer player = new VPlayer { Friction = 120f, Gravity = new Vector3(0, -200f, 0), MaxVelocityXZ = 12.5f, MaxVelocityY = 200f };
            // Forward and right together give a diagonal; the 1000 is far over the cap, so the
            // horizontal speed is held at 12.5, and 0.1 s moves the player 12.5 × 0.1 = 1.25.
            player.Move(VPlayer.Direction.DirForward | VPlayer.Direction.DirRight, 1000f, true);
            player.Update(0.1f);
            Assert.Equal(1.25f, (float)Math.Sqrt(player.Position.X * player.Position.X + player.Position.Z * player.Position.Z), 1e-3);
            Assert.Equal(player.Position.X, -player.Position.Z, 1e-3);

            // Over 2 s, gravity of −200 would take the vertical speed well past −200, so it sits
            // at the MaxVelocityY cap. Friction of 120 × 2 = 240 exceeds the horizontal 12.5, so
            // that speed stops at 0 instead of reversing.
            player.Update(2f);
            Assert.Equal(-200f, player.Velocity.Y);
            Assert.Equal(0f, player.Velocity.X);
            Assert.Equal(0f, player.Velocity.Z);
        }

        private static VTerrain LoadTerrain(string rootDirectory)
        {
            ContentManager content = new ContentManager(new GameServiceContainer());
            content.RootDirectory = rootDirectory;
            VTerrain terrain = new VTerrain();
            terrain.SetDevice(null, true);
            // LoadHeightMap must report success for the empty root and failure for any other root,
            // such as missing.
            Assert.Equal(rootDirectory == "", terrain.LoadHeightMap(content));
            return terrain;
        }

        [Fact]
        public void TheGroundIsBilinearBetweenSamplesAndHeldAtTheEdge()
        {
            VTerrain terrain = LoadTerrain("");
            byte[] map = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "resources", "terrain", "heightmap.raw"));
            // The raw map holds 256 byte samples per row, with rows stepping along Z, and each
            // byte is scaled by terrain.Scale.Y.
            Func<int, int, float> sample = (x, z) => map[z * 256 + x] * terrain.Scale.Y;

            // World (101, 51) is halfway between samples 50 and 51 along X and 25 and 26 along Z.
            float between = (sample(50, 25) + sample(51, 25) + sample(50, 26) + sample(51, 26)) / 4;
            // Samples are 2 world units apart here: 101 / 2 = 50.5 and 51 / 2 = 25.5, so bilinear
            // weighting gives each of the four samples a quarter.
            Assert.Equal(between, terrain.GetHeight(101, 51, true), 1e-3);
            // Without interpolation, the lower sample on both axes, (50, 25), is taken.
            Assert.Equal(sample(50, 25), terrain.GetHeight(101, 51, false));
            // Points off the map take the nearest edge sample: x −40 is held at 0 and z 900 at
            // 255.
            Assert.Equal(sample(0, 255), terrain.GetHeight(-40, 900, true));

            // A failed load must return false, which LoadTerrain checks, and must not throw.
            LoadTerrain("missing");
        }

        [Fact]
        public void TheCallbacksLiftThePlayerAndTheCameraAboveTheGround()
        {
            VTerrain terrain = LoadTerrain("");
            float ground = terrain.GetHeight(100, 100, true);
            // The body starts below the ground and falling; with Min.Y of −2, its lowest point is
            // 2 below its position.
            VPlayer player = new VPlayer { Position = new Vector3(100, -50, 100), Velocity = new Vector3(1, -30, 1) };
            player.VolumeInfo.Min = new Vector3(0, -2, 0);
            VTerrain.UpdatePlayerCallback(terrain, player);
            // It is lifted until its lowest point rests on the ground, and only the vertical speed
            // is zeroed.
            Assert.Equal(new Vector3(100, ground + 2, 100), player.Position);
            Assert.Equal(new Vector3(1, 0, 1), player.Velocity);

            player.Camera.Position = new Vector3(100, ground, 100);
            player.Camera.VolumeInfo.Min = new Vector3(0, -3, 0);
            VTerrain.UpdateCameraCallback(terrain, player.Camera);
            // The camera is lifted the same way, by its own Min.Y of −3.
            Assert.Equal(ground + 3, player.Camera.Position.Y);

            // Above the ground, nothing is changed.
            player.Position.Y = ground + 40;
            VTerrain.UpdatePlayerCallback(terrain, player);
            Assert.Equal(ground + 40, player.Position.Y);
        }
    }
}
