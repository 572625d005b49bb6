using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ShadowMap.VEngine
{
    /// <summary>
    /// The player: a character pushed by forces, pulled by gravity and slowed by friction, with a
    /// third-person camera that follows it. Callbacks let the world correct both, as the terrain does.
    /// </summary>
    public class VPlayer
    {
        [Flags]
        public enum Direction
        {
            DirNone = 0,
            DirRight = 1,
            DirLeft = 2,
            DirForward = 4,
            DirBackward = 8
        }

        public delegate void PlayerCallback(object context, VPlayer player);
        public delegate void CameraCallback(object context, VCamera camera);

        public float Friction;
        public Vector3 Gravity;
        public float MaxVelocityXZ;
        public float MaxVelocityY;
        /// <summary>
        /// Seconds the camera takes to catch up with its place behind the player.
        /// </summary>
        public float CamLag;
        public BoundingBox VolumeInfo;
        public Vector3 Position;
        public Vector3 Velocity;
        /// <summary>
        /// The camera's place behind and above the player, in the player's frame.
        /// </summary>
        public Vector3 CameraOffset;
        public VCharacter ThirdPersonCharacter;

        private VCamera camera = new VCamera();
        private VCamera.CameraMode cameraMode;
        // Degrees: pitch about X, heading about Y, roll about Z.
        private float pitch;
        private float heading;
        private float roll;
        private List<KeyValuePair<PlayerCallback, object>> playerCallbacks = new List<KeyValuePair<PlayerCallback, object>>();
        private List<KeyValuePair<CameraCallback, object>> cameraCallbacks = new List<KeyValuePair<CameraCallback, object>>();

        public VCamera Camera { get { return this.camera; } }

        public void SetCameraMode(VCamera.CameraMode mode)
        {
            this.cameraMode = mode;
        }

        public void AddPlayerCallback(PlayerCallback callback, object context)
        {
            this.playerCallbacks.Add(new KeyValuePair<PlayerCallback, object>(callback, context));
        }

        public void AddCameraCallback(CameraCallback callback, object context)
        {
            this.cameraCallbacks.Add(new KeyValuePair<CameraCallback, object>(callback, context));
        }

        //-----------------------------------------------------------------------------
        // Procedure: Rotate
        //-----------------------------------------------------------------------------
        public void Rotate(float x, float y, float z)
        {
            this.pitch += x;
            this.heading += y;
            this.roll += z;
        }

        private Matrix Heading
        {
            get { return Matrix.CreateRotationY(MathHelper.ToRadians(this.heading)); }
        }

        //-----------------------------------------------------------------------------
        // Procedure: Move
        //-----------------------------------------------------------------------------
        /// <summary>
        /// Pushes the player along its heading and across it; combined directions add. With
        /// velocity the push goes into the velocity, else straight into the position.
        /// </summary>
        public void Move(Direction direction, float amount, bool velocity)
        {
            Vector3 forward = Vector3.Transform(-Vector3.UnitZ, this.Heading);
            Vector3 right = Vector3.Transform(Vector3.UnitX, this.Heading);
            Vector3 shift = Vector3.Zero;
            if ((direction & Direction.DirForward) != 0) {
                shift += forward * amount;
            }
            if ((direction & Direction.DirBackward) != 0) {
                shift -= forward * amount;
            }
            if ((direction & Direction.DirRight) != 0) {
                shift += right * amount;
            }
            if ((direction & Direction.DirLeft) != 0) {
                shift -= right * amount;
            }
            if (velocity) {
                this.Velocity += shift;
            } else {
                this.Position += shift;
            }
        }

        //-----------------------------------------------------------------------------
        // Procedure: Update
        //-----------------------------------------------------------------------------
        public void Update(float seconds)
        {
            this.Velocity += this.Gravity * seconds;

            // Hold the ground speed and the vertical speed to their limits.
            float speedXZ = (float)Math.Sqrt(this.Velocity.X * this.Velocity.X + this.Velocity.Z * this.Velocity.Z);
            if (speedXZ > this.MaxVelocityXZ) {
                this.Velocity.X *= this.MaxVelocityXZ / speedXZ;
                this.Velocity.Z *= this.MaxVelocityXZ / speedXZ;
                speedXZ = this.MaxVelocityXZ;
            }
            this.Velocity.Y = Math.Max(-this.MaxVelocityY, Math.Min(this.MaxVelocityY, this.Velocity.Y));

            this.Position += this.Velocity * seconds;
            foreach (KeyValuePair<PlayerCallback, object> callback in this.playerCallbacks) {
                callback.Key(callback.Value, this);
            }

            // In third person the camera reaches its place behind the player over CamLag seconds,
            // looking at the player.
            if (this.cameraMode == VCamera.CameraMode.ModeThirdPerson) {
                Matrix orientation = Matrix.CreateRotationZ(MathHelper.ToRadians(this.roll))
                    * Matrix.CreateRotationX(MathHelper.ToRadians(this.pitch)) * this.Heading;
                Vector3 place = this.Position + Vector3.Transform(this.CameraOffset, orientation);
                float follow = this.CamLag > seconds ? seconds / this.CamLag : 1f;
                this.camera.Position += (place - this.camera.Position) * follow;
                this.camera.Target = this.Position;
            }
            foreach (KeyValuePair<CameraCallback, object> callback in this.cameraCallbacks) {
                callback.Key(callback.Value, this.camera);
            }
            this.camera.UpdateRenderView(null);

            // Friction takes speed off the ground movement, down to a stop.
            float slowdown = this.Friction * seconds;
            if (speedXZ > slowdown) {
                this.Velocity.X -= this.Velocity.X / speedXZ * slowdown;
                this.Velocity.Z -= this.Velocity.Z / speedXZ * slowdown;
            } else {
                this.Velocity.X = 0;
                this.Velocity.Z = 0;
            }
        }

        private Matrix World(float yOffset)
        {
            return this.Heading * Matrix.CreateTranslation(this.Position.X, this.Position.Y + yOffset, this.Position.Z);
        }

        //-----------------------------------------------------------------------------
        // Procedure: Render
        //-----------------------------------------------------------------------------
        /// <summary>
        /// Draws the character at the player's place and heading, raised by yOffset: with depth, its
        /// depth technique (view and projection are then the light's).
        /// </summary>
        public void Render(GameTime gameTime, Matrix view, Matrix projection, Matrix trapezoidal, bool depth, float yOffset)
        {
            this.ThirdPersonCharacter.RenderDepth = depth;
            this.ThirdPersonCharacter.SetViewProjectionTrapezoidal(view, projection, trapezoidal);
            this.ThirdPersonCharacter.Animator.World = World(yOffset);
            this.ThirdPersonCharacter.Animator.Draw(gameTime);
        }

        //-----------------------------------------------------------------------------
        // Procedure: RenderShadow
        //-----------------------------------------------------------------------------
        /// <summary>
        /// Draws the character with hard or soft shadows from the light's maps.
        /// </summary>
        public void RenderShadow(GameTime gameTime, Matrix view, Matrix projection, Matrix trapezoidal, bool depth,
            float yOffset, Matrix lightViewProjection, Texture2D shadowMap, Texture2D penumbraMap,
            Texture2D intensityMap, bool soft)
        {
            this.ThirdPersonCharacter.SetLightWorldViewProjection(World(yOffset) * lightViewProjection, shadowMap,
                penumbraMap, intensityMap, soft);
            Render(gameTime, view, projection, trapezoidal, depth, yOffset);
        }
    }
}
