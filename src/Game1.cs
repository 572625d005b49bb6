/*
 * Runs a real-time shadow demo: a gamepad-driven character walks over a terrain with trees,
 * trunks, a second animated character, a skybox and a blended water plane, lit by one of three
 * shadow techniques chosen at run time. Initialize sets up the device buffers and effects, and
 * base.Initialize then calls LoadGraphicsContent, which builds the scene objects, the intensity
 * lookup texture, the quads and the text overlay. Each frame, Update reads the pad, moves and
 * animates the player, and cycles the shadow mode. Draw renders depth from the light into a shadow
 * map, optionally turns it into a penumbra map through ping-pong passes, then draws the lit scene,
 * a map thumbnail and outlined text. RenderScene serves both the depth pass and the lit pass. The
 * shadow mode, the trapezoidal matrix and the shadow and penumbra textures are the state that
 * links these stages.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using ShadowMap.VEngine;
using FontRenderer;
using Xclna.Xna.Animation;

namespace ShadowMap
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        //-----------------------------------------------------------------------------
        // Constants
        //-----------------------------------------------------------------------------
        public const int DEPTH_BUFFER_SIZE = 2048;
        /// <summary>
        /// Edge length in texels of the square shadow target and of both penumbra ping-pong
        /// targets. Draw divides by the resulting texture width, so at 2048 one texel is 1/2048 ≈
        /// 0.000488 in texture coordinates.
        /// </summary>
        public const int SHADOW_MAP_SIZE = 2048;
        /// <summary>
        /// Edge length of the intensity lookup texture built in LoadGraphicsContent. Half of it,
        /// 128, is the radius of the disk whose coverage fractions are written into it.
        /// </summary>
        public const int INTENSITY_BUFFER_SIZE = 256;
        /// <summary>
        /// Labels shown by the animated text; LoadGraphicsContent and Update pick one of them
        /// according to shadowMode.
        /// </summary>
        public const string SSM_STRING = "Standard Shadow Map (SSM)";
        public const string TSM_STRING = "Trapezoidal Shadow Map (TSM)";
        public const string JSM_STRING = "JFA-L Soft Shadow Map (JSM)";
        /// <summary>
        /// Slot of the shadow technique label in textPool; it is also the value stored in animText
        /// while that label animates.
        /// </summary>
        public const int TEXTPOOLIDX_SHADOW_TECHNIQUE = 0;

        private GraphicsDeviceManager graphics;
        private ContentManager content;

        //-----------------------------------------------------------------------------
        // Our Game State
        //-----------------------------------------------------------------------------
        private VPlayer player;

        //-----------------------------------------------------------------------------
        // Our Terrain Models
        //-----------------------------------------------------------------------------
        private VTerrain terrain;
        /// <summary>
        /// Vertex layout for the terrain. RenderScene rebinds it at the start of every call because
        /// RenderQuad and RenderRiver leave their own layouts on the device.
        /// </summary>
        private VertexDeclaration terrainVertexDeclaration;

        //-----------------------------------------------------------------------------
        // Our Skybox Model
        //-----------------------------------------------------------------------------
        private Texture2D[] skyboxTexture;
        /// <summary>
        /// Built from the six face textures in LoadGraphicsContent and drawn in the back-buffer
        /// pass before the scene.
        /// </summary>
        private VSkyBox skybox;

        //-----------------------------------------------------------------------------
        // Our Light Models
        //-----------------------------------------------------------------------------
        private VLight light0;
        /// <summary>
        /// A 90-degree rotation about X, used only to derive the light's three axis vectors in
        /// SetupGameState.
        /// </summary>
        private Matrix lightXform;

        //-----------------------------------------------------------------------------
        // Our Effects
        //-----------------------------------------------------------------------------
        private Effect skinEffect;
        /// <summary>
        /// Terrain effect. RenderScene switches its technique between DepthMap,
        /// TrapezoidalShadowMap and JfaLightSoftShadow.
        /// </summary>
        private Effect meshEffect;
        /// <summary>
        /// Full-screen effects used by Draw: findBoundaryEffect runs the first pass over the shadow
        /// map, penumbraEffect runs the repeated passes after it, and screenMapEffect goes to the
        /// thumbnail display.
        /// </summary>
        private Effect findBoundaryEffect;
        private Effect penumbraEffect;
        private Effect screenMapEffect;
        /// <summary>
        /// Installed on the tree and trunk models through VModelHelper.ChangeModelEffect, so
        /// RenderScene reaches them through each mesh's Effects collection.
        /// </summary>
        private Effect treeEffect;
        private Effect trunkEffect;
        private Effect riverEffect;
        /// <summary>
        /// The shadow technique chosen at run time. Update cycles the values 0 to 2 with modulo 3,
        /// so that count must match the number of members.
        /// </summary>
        private enum ShadowMode 
        { 
            StandardShadowMap = 0, 
            TrapezoidalShadowMap, 
            JumpShadowMap 
        }
        /// <summary>
        /// Starts in trapezoidal mode, so the first frame already computes a TSM matrix and the
        /// first label shows the TSM string.
        /// </summary>
        private ShadowMode shadowMode = ShadowMode.TrapezoidalShadowMap;
        /// <summary>
        /// Chooses what RenderScene draws: light-space depth for the shadow map, or the camera view
        /// lit with either the hard or the soft shadow technique.
        /// </summary>
        private enum RenderSceneMode 
        { 
            RenderDepth = 0, 
            RenderHardShadow, 
            RenderSoftShadow 
        }
        /// <summary>
        /// Display mode for the shadow thumbnail. Update sets it to RenderBlueChannel for the soft
        /// mode and to RenderAlphaStretch for the other two.
        /// </summary>
        private ScreenMapRenderMode shadowScreenRenderMode = ScreenMapRenderMode.RenderAlphaStretch;

        //-----------------------------------------------------------------------------
        // Our Trees and Trunk Model
        //-----------------------------------------------------------------------------
        private Model treeModel;
        private Model trunkModel;
        /// <summary>
        /// World matrices, one per instance, for the five trees and eleven trunks; one shared model
        /// is drawn once for each matrix.
        /// </summary>
        private Matrix[] forestTree;
        private Matrix[] forestTrunk;

        //-----------------------------------------------------------------------------
        // Our Characters
        //-----------------------------------------------------------------------------
        private VCharacter[] characters;
        /// <summary>
        /// World matrix for each entry of characters, at the same index.
        /// </summary>
        private Matrix[] charWorldMatrix;

        //-----------------------------------------------------------------------------
        // Our Textures
        //-----------------------------------------------------------------------------
        private Texture2D terrainBase;
        private Texture2D terrainDetail;
        /// <summary>
        /// Two targets used in turn by the penumbra passes: each pass reads the texture resolved
        /// from one target and writes into the other.
        /// </summary>
        private RenderTarget2D[] renderTarget;
        private RenderTarget2D shadowRenderTarget;
        /// <summary>
        /// Texture resolved from shadowRenderTarget; it holds this frame's depth only after the
        /// first pass in Draw.
        /// </summary>
        private Texture2D shadowMap;
        /// <summary>
        /// Textures resolved from renderTarget[0] and renderTarget[1]; currentTexture names the
        /// entry holding the latest penumbra result.
        /// </summary>
        private Texture2D[] penumbraMap;
        /// <summary>
        /// Lookup texture built once in LoadGraphicsContent and passed to the penumbra passes and
        /// to the soft shadow techniques.
        /// </summary>
        private Texture2D intensityMap;
        /// <summary>
        /// Index, 0 or 1, of the newest penumbra texture. Draw flips it on every penumbra pass, and
        /// RenderScene reads penumbraMap at this index.
        /// </summary>
        private int currentTexture;

        //-----------------------------------------------------------------------------
        // Our Screen Quad Stuff
        //-----------------------------------------------------------------------------
        private Matrix quadMatrix;
        /// <summary>
        /// Unit square from (0,0) to (1,1) and its layout. Drawn with quadMatrix it covers the
        /// whole target, which is how RenderQuad runs a full-screen pass.
        /// </summary>
        private VertexBuffer quadVB;
        private VertexDeclaration quadVertexDecl;

        /// <summary>
        /// Water plane: four vertices spanning the terrain at height 10, drawn by RenderRiver.
        /// </summary>
        private VertexBuffer riverVB;
        private VertexDeclaration riverVertDecl;

        /// <summary>
        /// Draws the shadow map or the penumbra map as an on-screen thumbnail at the end of Draw.
        /// </summary>
        private VScreenMap shadowScreenMap;

        //-----------------------------------------------------------------------------
        // Our Input Stuff
        //-----------------------------------------------------------------------------
        private GamePadState oldInputState;

        //-----------------------------------------------------------------------------
        // Extra Stuff
        //-----------------------------------------------------------------------------
        private int fps;
        /// <summary>
        /// internalFps counts Update calls in the current window and total sums their elapsed
        /// seconds. Once total reaches one second, the count is copied into fps for display.
        /// </summary>
        private int internalFps;
        private float total;
        private Random rand;

        //-----------------------------------------------------------------------------
        // Text Stuff
        //-----------------------------------------------------------------------------
        private SpriteBatch spriteBatch;
        private Font font;
        /// <summary>
        /// Animated labels. animText holds the textPool indices of those currently animating,
        /// packed into its first numOfAnimText slots.
        /// </summary>
        private VTextSystem[] textPool;
        private int[] animText;
        /// <summary>
        /// Number of live entries at the front of animText. Update removes finished entries by
        /// swapping them past this count.
        /// </summary>
        private int numOfAnimText;

        //-----------------------------------------------------------------------------
        // TSM Stuff
        //-----------------------------------------------------------------------------
        private float tsmFrustumCut;

        //-----------------------------------------------------------------------------
        // Bias Stuff
        //-----------------------------------------------------------------------------
        private float depthFactor;
        /// <summary>
        /// depthFactor and depthConstant are passed unchanged to the DepthFactor and DepthConstant
        /// parameters of the terrain and trunk shadow techniques.
        /// </summary>
        private float depthConstant;
        /// <summary>
        /// Vertical offsets passed to the player draw calls: depthYOffset in the light depth pass
        /// and renderYOffset in the lit pass.
        /// </summary>
        private float depthYOffset;
        private float renderYOffset;

        //-----------------------------------------------------------------------------
        // Idle Anim Stuff
        //-----------------------------------------------------------------------------
        private float idleTimeOut;
        /// <summary>
        /// Index into idleAnimation of the clip played while the player stands still; Update picks
        /// a new random index after five idle seconds.
        /// </summary>
        private int currentIdleAnim;
        private String[] idleAnimation = { "idle0", "idle1" };

        /// <summary>
        /// Sets only plain state here; everything that needs the graphics device or loaded content
        /// waits for Initialize and LoadGraphicsContent.
        /// </summary>
        public Game1()
        {
            // With a variable time step, Update and Draw run once per frame, which is why Update
            // scales turning, movement and counters by the elapsed seconds.
            IsFixedTimeStep = false;
            this.internalFps = 0;

            // It will implicitly write to GraphicsDeviceManager
            // object hooks to the Game class
            this.graphics = new GraphicsDeviceManager(this);

            // Content manager using the game's services
            this.content = new ContentManager(this.Services);

            this.player = new VPlayer();
            this.terrain = new VTerrain();
            this.light0 = new VLight();
            this.rand = new Random();

            // Passed to TSM.ComputeTsmMatrix in Draw, next to a fixed 80 and the shadow target
            // height.
            this.tsmFrustumCut = 80f;

            // Starting bias values and offsets. Nothing in this class changes them later, so they
            // act as constants for the shaders and for the player draw calls.
            this.depthFactor = 0.5f;
            this.depthConstant = 0.11f;
            this.depthYOffset = 0f;
            this.renderYOffset = 0f;

            this.currentIdleAnim = 0;

            // Reading the pad here gives Update a previous state for its packet and button-edge
            // comparisons on the very first frame.
            this.oldInputState = GamePad.GetState(PlayerIndex.One);
        }

        //-----------------------------------------------------------------------------
        // Procedure: SetupXNADevice
        //-----------------------------------------------------------------------------
        private void SetupXNADevice()
        {
            // For an arbitrary mode
            graphics.PreferredBackBufferWidth = 800;
            graphics.PreferredBackBufferHeight = 600;
            graphics.IsFullScreen = true;
            // ApplyChanges pushes these settings to the device now, before the depth-stencil
            // buffer below copies the format of the device's current one.
            graphics.ApplyChanges();

            // Specify title
            Window.Title = "Shadow Map";

            // This is the fix to improve shadow depth precision
            DepthStencilBuffer originalDepthStencilBuffer = graphics.GraphicsDevice.DepthStencilBuffer;
            // The replacement keeps the old buffer's format and multisampling and changes only its
            // size, to 2048 square. That matches the 2048 shadow and penumbra targets: depth
            // testing into a render target needs a depth buffer at least as large as the target,
            // and an 800 by 600 buffer would be too small.
            DepthStencilBuffer depthStencilBuffer = new DepthStencilBuffer(graphics.GraphicsDevice, 
                DEPTH_BUFFER_SIZE, DEPTH_BUFFER_SIZE,
                originalDepthStencilBuffer.Format, originalDepthStencilBuffer.MultiSampleType, originalDepthStencilBuffer.MultiSampleQuality);
            graphics.GraphicsDevice.DepthStencilBuffer = depthStencilBuffer;
            // The old buffer is disposed only after the device already holds the new one.
            originalDepthStencilBuffer.Dispose();

            // Setup render targets
            penumbraMap = new Texture2D[2];
            renderTarget = new RenderTarget2D[2];
            // Each target has one mip level in HalfVector4 format, four 16-bit floats per texel,
            // so depth and penumbra values keep more precision than an 8-bit colour target would.
            renderTarget[0] = new RenderTarget2D(graphics.GraphicsDevice, SHADOW_MAP_SIZE, SHADOW_MAP_SIZE,
                1, SurfaceFormat.HalfVector4);
            renderTarget[1] = new RenderTarget2D(graphics.GraphicsDevice, SHADOW_MAP_SIZE, SHADOW_MAP_SIZE,
                1, SurfaceFormat.HalfVector4);

            // The shadow map target. Its width and height also set the light's aspect ratio in
            // SetupGameState and the resolution argument of the TSM matrix in Draw, so it must
            // exist before SetupGameState runs.
            shadowRenderTarget = new RenderTarget2D(graphics.GraphicsDevice, SHADOW_MAP_SIZE, SHADOW_MAP_SIZE,
                1, SurfaceFormat.HalfVector4);
        }

        //-----------------------------------------------------------------------------
        // Procedure: SetupGameState
        //-----------------------------------------------------------------------------
        private void SetupGameState()
        {
            // Modify some values for the player
            this.player.Friction = 120.0f;
            // Player motion settings. The bounding box below is assigned both to the player and, a
            // few lines later, to its camera.
            this.player.Gravity = new Vector3(0, -200.0f, 0);
            this.player.MaxVelocityXZ = 12.5f;
            this.player.MaxVelocityY = 200.0f;
            this.player.CamLag = 0.250f;
            this.player.SetCameraMode(VCamera.CameraMode.ModeThirdPerson);
            BoundingBox volumeInfo = new BoundingBox();
            volumeInfo.Min = new Vector3(-1.47f, -2.34978f, 0.277515f);
            volumeInfo.Max = new Vector3(1.23092f, 3.1883f, 9.54445f);
            this.player.VolumeInfo = volumeInfo;

            // Update the camera settings
            this.player.Camera.FOV = 60f;
            this.player.Camera.SetViewport(
                graphics.GraphicsDevice.Viewport.X, graphics.GraphicsDevice.Viewport.Y,
                graphics.GraphicsDevice.Viewport.Width, graphics.GraphicsDevice.Viewport.Height,
                1.01f, 500f, graphics.GraphicsDevice);
            this.player.Camera.VolumeInfo = volumeInfo;

            // Inform player that we want to know about these update functions
            this.player.AddPlayerCallback(VTerrain.UpdatePlayerCallback, terrain);
            // Registers VTerrain's static update callbacks, with the terrain instance as their
            // argument. The terrain's height map is loaded only later, in BuildObjects.
            this.player.AddCameraCallback(VTerrain.UpdateCameraCallback, terrain);

            this.player.Position = new Vector3(100, 30, 100);
            this.player.Rotate(0, -135, 0);
            this.player.CameraOffset = new Vector3(0, 5, 20);

            // Setup light transformation
            this.lightXform = Matrix.CreateRotationX(MathHelper.ToRadians(90f));
            // Transforming the unit axes by the 90-degree X rotation leaves X unchanged, turns Y
            // into +Z and turns Z into −Y. The third axis passed therefore points straight down
            // from the position (256, 512, 256).
            this.light0.ModifyLightView(
                new Vector4(256, 512, 256, 1),
                Vector3.Transform(Vector3.UnitX, lightXform),
                Vector3.Transform(Vector3.UnitY, lightXform),
                Vector3.Transform(Vector3.UnitZ, lightXform));
            // The aspect ratio is the shadow target's width over its height, 2048/2048 = 1, with a
            // 60-degree field of view and a depth range of 10 to 700.
            this.light0.ModifyLightProjection(60f, (float)shadowRenderTarget.Width / shadowRenderTarget.Height, 10f, 700f);
            this.light0.ModifyLightProperty(1f, 50f);

            // Setup texture for skin effect
            skinEffect = content.Load<Effect>("resources\\effects\\skin");
            // Effects are loaded here, before base.Initialize triggers LoadGraphicsContent,
            // because the characters receive skinEffect and the tree and trunk models receive
            // treeEffect and trunkEffect during loading.
            skinEffect.Parameters["LightPos"].SetValue(light0.LightPos);

            // Change fog settings
            skinEffect.Parameters["FogColor"].SetValue(Vector4.One);
            skinEffect.Parameters["FogDensity"].SetValue(2f);
            skinEffect.Parameters["NearPlane"].SetValue(player.Camera.NearClip);
            // PlaneDivFactor is the reciprocal of the camera's clip range. With the 1.01 and 500
            // passed above, it comes to 1/498.99 ≈ 0.002004. The same formula is repeated for
            // every fogged effect.
            skinEffect.Parameters["PlaneDivFactor"].SetValue(1f / (player.Camera.FarClip - player.Camera.NearClip));

            meshEffect = content.Load<Effect>("resources\\effects\\mesh");
            meshEffect.Parameters["AmbientLight"].SetValue(new Vector4(0.05F, 0.05F, 0.05F, 1));

            // Change fog settings
            meshEffect.Parameters["FogColor"].SetValue(Vector4.One);
            meshEffect.Parameters["FogDensity"].SetValue(2f);
            meshEffect.Parameters["NearPlane"].SetValue(player.Camera.NearClip);
            meshEffect.Parameters["PlaneDivFactor"].SetValue(1f / (player.Camera.FarClip - player.Camera.NearClip));

            findBoundaryEffect = content.Load<Effect>("resources\\effects\\findboundary");
            penumbraEffect = content.Load<Effect>("resources\\effects\\penumbra");
            screenMapEffect = content.Load<Effect>("resources\\effects\\screenmap");

            treeEffect = content.Load<Effect>("resources\\effects\\tree");
            treeEffect.Parameters["LightPos"].SetValue(light0.LightPos);
            treeEffect.Parameters["AmbientLight"].SetValue(new Vector4(0.05F, 0.05F, 0.05F, 0));

            trunkEffect = content.Load<Effect>("resources\\effects\\trunk");
            trunkEffect.Parameters["LightPos"].SetValue(light0.LightPos);
            trunkEffect.Parameters["AmbientLight"].SetValue(new Vector4(0.05F, 0.05F, 0.05F, 0));

            riverEffect = content.Load<Effect>("resources\\effects\\river");
            // The river uses this one technique, and its projection is set only here; RenderScene
            // updates just WorldView each frame.
            riverEffect.CurrentTechnique = riverEffect.Techniques["River"];
            riverEffect.Parameters["Projection"].SetValue(player.Camera.GetProjMatrix());

            // Change fog settings
            riverEffect.Parameters["FogColor"].SetValue(Vector4.One);
            riverEffect.Parameters["FogDensity"].SetValue(2f);
            riverEffect.Parameters["NearPlane"].SetValue(player.Camera.NearClip);
            riverEffect.Parameters["PlaneDivFactor"].SetValue(1f / (player.Camera.FarClip - player.Camera.NearClip));
        }

        //-----------------------------------------------------------------------------
        // Procedure: SetupRenderState
        //-----------------------------------------------------------------------------
        private void SetupRenderState()
        {
            // This state is set again after every LoadGraphicsContent call, including device
            // resets where content is not reloaded.
            graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
            graphics.GraphicsDevice.RenderState.FillMode = FillMode.Solid;
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;

            // Each call creates a new terrain vertex declaration, and RenderScene rebinds this
            // field on every pass.
            terrainVertexDeclaration = new VertexDeclaration(graphics.GraphicsDevice, VVertex.VertexElements);
            graphics.GraphicsDevice.VertexDeclaration = terrainVertexDeclaration;

            player.Camera.UpdateRenderView(graphics.GraphicsDevice);
            player.Camera.UpdateRenderProj(graphics.GraphicsDevice);
        }

        //-----------------------------------------------------------------------------
        // Procedure: CreateMatrix
        //-----------------------------------------------------------------------------
        private Matrix CreateMatrix(float scalex, float scaley, float scalez, float rotx, float roty, float rotz, 
            float transx, float transz)
        {
            // XNA matrices multiply left to right on row vectors. The object is scaled first, then
            // rotated about X, Y and Z in that order (angles in degrees), then moved to (transx,
            // terrain height there, transz). The terrain must already be loaded, so BuildObjects
            // calls this only after LoadHeightMap succeeds.
            return Matrix.CreateScale(scalex, scaley, scalez)
                        * Matrix.CreateRotationX(MathHelper.ToRadians(rotx))
                        * Matrix.CreateRotationY(MathHelper.ToRadians(roty))
                        * Matrix.CreateRotationZ(MathHelper.ToRadians(rotz))
                        * Matrix.CreateTranslation(transx, terrain.GetHeight(transx, transz, true), transz);
        }

        //-----------------------------------------------------------------------------
        // Procedure: BuildObjects
        //-----------------------------------------------------------------------------
        private bool BuildObjects()
        {
            // Normalized normals are requested from the terrain only when the device was created
            // with hardware vertex processing.
            bool useNormalizedNormal =
                graphics.GraphicsDevice.CreationParameters.CreationOptions ==
                CreateOptions.HardwareVertexProcessing;
            
            // Make sure our resources are clean.
            ReleaseObjects();

            terrain.SetDevice(graphics.GraphicsDevice, useNormalizedNormal);
            // Load the height map and build terrain.
            if (!terrain.LoadHeightMap(content)) {
                return false;
            }

            // Compute the trees
            forestTree = new Matrix[5];
            // Trees have no rotation and a nonuniform scale, and each sits on the terrain at its X
            // and Z. For example, the second tree lands at (100, height at (100, 200), 200).
            forestTree[0] = CreateMatrix(
                0.1f, 0.1f, 0.1f,
                0f, 0f, 0f,
                10f, 10f);
            forestTree[1] = CreateMatrix(
                0.1f, 0.15f, 0.12f,
                0f, 0f, 0f,
                100f, 200f);
            forestTree[2] = CreateMatrix(
                0.14f, 0.13f, 0.14f,
                0f, 0f, 0f,
                131f, 40f);
            forestTree[3] = CreateMatrix(
                0.13f, 0.13f, 0.15f,
                0f, 0f, 0f,
                185f, 186f);
            forestTree[4] = CreateMatrix(
                0.08f, 0.08f, 0.08f,
                0f, 0f, 0f,
                50f, 120f);

            // Compute trunks
            forestTrunk = new Matrix[11];
            // Trunks tilt a few degrees about X and Z and turn freely about Y, so the same model
            // looks different at each spot.
            forestTrunk[0] = CreateMatrix(
                0.5f, 0.5f, 0.5f,
                0, 10, 0,
                100, 10);
            forestTrunk[1] = CreateMatrix(
                0.4f, 0.4f, 0.3f,
                0, 90, 0,
                200, 40);
            forestTrunk[2] = CreateMatrix(
                0.39f, 0.58f, 0.44f,
                2f, 123f, 7f,
                150f, 100);
            forestTrunk[3] = CreateMatrix(
                0.44f, 0.38f, 0.34f,
                1f, 180f, 2f,
                280f, 10f);
            forestTrunk[4] = CreateMatrix(
                0.52f, 0.52f, 0.54f,
                -1f, 123f, -1f,
                450f, 30f);
            forestTrunk[5] = CreateMatrix(
                0.43f, 0.48f, 0.54f,
                0f, 113f, 0f,
                200f, 410f);
            forestTrunk[6] = CreateMatrix(
                0.5f, 0.5f, 0.5f,
                -2f, 5f, 4f,
                105f, 320f);
            forestTrunk[7] = CreateMatrix(
                0.4f, 0.4f, 0.3f,
                -2f, 208f, 2f,
                205f, 220f);
            forestTrunk[8] = CreateMatrix(
                0.39f, 0.58f, 0.44f,
                1f, -45f, 7f,
                305f, 20f);
            forestTrunk[9] = CreateMatrix(
                0.44f, 0.38f, 0.34f,
                0f, -29f, -3f,
                445f, 240f);
            forestTrunk[10] = CreateMatrix(
                0.52f, 0.52f, 0.54f,
                -3f, 300f, 1f,
                155f, 120f);

            // Load character model
            VCharacter dwarfChar = new VCharacter(this, graphics.GraphicsDevice, content, skinEffect,
                "resources\\models\\dwarf\\dwarfmodel");
            // The player's character starts by looping idle0, the first entry of idleAnimation.
            dwarfChar.SetAnimation("idle0", true);
            player.ThirdPersonCharacter = dwarfChar;

            // Load another character
            characters = new VCharacter[1];
            // charWorldMatrix is sized from characters so the two arrays stay aligned by index.
            charWorldMatrix = new Matrix[characters.Length];
            characters[0] = new VCharacter(this, graphics.GraphicsDevice, content, skinEffect,
                "resources\\models\\beast\\beast");
            characters[0].SetAnimation("LookAround", true);
            // The second character is scaled 2x, turned 20 degrees about Y, placed on the terrain
            // at (60, 60), then lowered 13 units below that height.
            charWorldMatrix[0] = CreateMatrix(2f, 2f, 2f,
                0, 20, 0,
                60, 60)
                * Matrix.CreateTranslation(0f, -13.0f, 0f);
            
            // Returns false only when the height map fails to load; a failed model load surfaces
            // as an exception instead.
            return true;
        }

        //-----------------------------------------------------------------------------
        // Procedure: ReleaseObjects
        //-----------------------------------------------------------------------------
        private void ReleaseObjects()
        {
            // Release any existing data so that when this function is
            // called when resetting the device, it will not lose our precious data
            this.graphics.GraphicsDevice.Indices = null;
            // Unbinding the index and vertex buffers before the terrain releases its buffers
            // leaves the device holding no reference to them.
            this.graphics.GraphicsDevice.Vertices[0].SetSource(null, 0, 0);
            this.terrain.Release();
        }

        // -----------------------------------------------------------------------------
        // Procedure: Initialize
        // -----------------------------------------------------------------------------
        protected override void Initialize()
        {
            // Setup graphics device and render targets
            SetupXNADevice();
            // SetupXNADevice must run first, because SetupGameState reads the shadow target's size
            // and the device viewport. base.Initialize then calls LoadGraphicsContent(true), which
            // needs the effects loaded here.
            SetupGameState();

            base.Initialize();
        }

        //-----------------------------------------------------------------------------
        // Procedure: LoadGraphicsContent
        //-----------------------------------------------------------------------------
        protected override void LoadGraphicsContent(bool loadAllContent)
        {
            // loadAllContent is true on the first load. Otherwise only the render state and the
            // label activation below are redone.
            if (loadAllContent) {
                try {
                    // Build everything, including the terrain, trees and skybox.
                    if (!this.BuildObjects()) {
                        throw new InvalidOperationException("The height map could not be loaded.");
                    }
                    // Release unused resource(s)
                    GC.Collect();
                    // Collecting and waiting for finalizers after the build reclaims objects let
                    // go by ReleaseObjects and by the build itself.
                    GC.WaitForPendingFinalizers();
                } catch (Exception e) {
                    // Any failure, including the height-map case above, is rethrown as one
                    // InvalidOperationException with the original as its inner exception.
                    throw new InvalidOperationException("Building the scene failed.", e);
                }

                // Load the tree model
                treeModel = content.Load<Model>("resources\\models\\tree\\tree");
                // Swapping in the tree effect is what lets RenderScene set tree and trunk
                // techniques and parameters through ModelMesh.Effects.
                VModelHelper.ChangeModelEffect(graphics.GraphicsDevice, treeModel, treeEffect);

                // Load the trunk model
                trunkModel = content.Load<Model>("resources\\models\\trunk1\\trunk1");
                VModelHelper.ChangeModelEffect(graphics.GraphicsDevice, trunkModel, trunkEffect);

                // Load our skybox model
                skyboxTexture = new Texture2D[6];
                skyboxTexture[0] = content.Load<Texture2D>("resources\\textures\\SkyBox_Front");
                skyboxTexture[1] = content.Load<Texture2D>("resources\\textures\\SkyBox_Back");
                skyboxTexture[2] = content.Load<Texture2D>("resources\\textures\\SkyBox_Left");
                skyboxTexture[3] = content.Load<Texture2D>("resources\\textures\\SkyBox_Right");
                skyboxTexture[4] = content.Load<Texture2D>("resources\\textures\\SkyBox_Top");
                skyboxTexture[5] = content.Load<Texture2D>("resources\\textures\\SkyBox_Bottom");
                // The face order Front, Back, Left, Right, Top, Bottom is passed to VSkyBox as it
                // stands.
                skybox = new VSkyBox(content, graphics.GraphicsDevice, skyboxTexture, 10f);

                // Set up textures
                terrainBase = content.Load<Texture2D>("resources\\textures\\TerrainBaseTexture");
                terrainDetail = content.Load<Texture2D>("resources\\textures\\TerrainDetailTexture");

                // Create intensity map
                byte[] rawPixelData = new byte[INTENSITY_BUFFER_SIZE*INTENSITY_BUFFER_SIZE*4];
                // With a 256 buffer the disk radius R is 128, so R² = 16384. Each texel stores the
                // fraction of the disk's area that lies beyond a straight line at the texel's
                // distance l from the centre.
                float radius_squared = (float)(INTENSITY_BUFFER_SIZE/2)*(INTENSITY_BUFFER_SIZE/2);
                for (int i = 0; i < INTENSITY_BUFFER_SIZE; i++) {
                    for (int j = 0; j < INTENSITY_BUFFER_SIZE; j++) {
                        float intensity = 0;

                        // The +0.5 samples texel centres. For i = j = 128 the point is (0.5, 0.5),
                        // so l ≈ 0.707.
                        float x = j - INTENSITY_BUFFER_SIZE/2 + 0.5f;
                        float y = i - INTENSITY_BUFFER_SIZE/2 + 0.5f;
                        float l = (float)Math.Sqrt(x*x + y*y);
                        // Texels outside the disk, such as the corners, get 0.
                        if (l > INTENSITY_BUFFER_SIZE/2) {
                            intensity = 0;
                        } else {
                            // q is l·√(R² − l²) and v is R²·acos(l/R), so v − q is the area of the
                            // circular segment cut off by a chord at distance l. Dividing by πR²
                            // turns it into a fraction: at l = 0 it is (πR²/2)/(πR²) = 0.5, and at
                            // l = R it is 0, falling steadily in between.
                            float q = l*(float)Math.Sqrt(radius_squared - l*l);
                            float v = radius_squared*(float)Math.Acos(l/Math.Sqrt(radius_squared));
                            float o = v - q;
                            intensity = o/(radius_squared*(float)Math.PI);
                        }

                        // Assign Result
                        rawPixelData[i*INTENSITY_BUFFER_SIZE*4+j*4] = (byte)(intensity*255);
                        // Each texel takes four bytes at offset i·1024 + j·4. The three colour
                        // bytes get the same value, so 0.5 becomes (byte)127.5 = 127, and the
                        // fourth byte is always 255.
                        rawPixelData[i*INTENSITY_BUFFER_SIZE*4+j*4+1] = (byte)(intensity*255);
                        rawPixelData[i*INTENSITY_BUFFER_SIZE*4+j*4+2] = (byte)(intensity*255);
                        rawPixelData[i*INTENSITY_BUFFER_SIZE*4+j*4+3] = 255;
                    }
                }
                // One mip level, Color format and manual management, filled directly with the
                // 256·256·4 = 262144 bytes built above.
                intensityMap = new Texture2D(graphics.GraphicsDevice, INTENSITY_BUFFER_SIZE, INTENSITY_BUFFER_SIZE,
                    1, ResourceUsage.None, SurfaceFormat.Color, ResourceManagementMode.Manual);
                intensityMap.SetData<byte>(rawPixelData);

                // Prepare font renderer
                font = content.Load<Font>("resources\\fonts\\drummon");
                spriteBatch = new SpriteBatch(graphics.GraphicsDevice);
                // The static spriteBatch is shared by every VTextSystem and is assigned here,
                // before any label is created.
                VTextSystem.spriteBatch = spriteBatch;
                textPool = new VTextSystem[1];
                // Only one pooled label exists, and its first text follows the starting
                // shadowMode.
                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE] = new VTextSystem(font, TextAnimationLife.TextAnimationOnce);
                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].SetText(new Vector2(450f, 550f), new Vector4(1f, 1f, 1f, 1f),
                    new Vector4(0f, 0f, 0f, 1f), 1.0f,
                    shadowMode == ShadowMode.StandardShadowMap ? SSM_STRING : 
                    shadowMode == ShadowMode.TrapezoidalShadowMap ? TSM_STRING : JSM_STRING);
                // The three phases get 2, 7 and 2 as their durations: fade in, hold with no
                // effect, fade out.
                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].SetAnimation(TextAnimationState.TextAnimationEnter, TextAnimation.TextFadeIn, 2f);
                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].SetAnimation(TextAnimationState.TextAnimationIdle, TextAnimation.TextNull, 7f);
                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].SetAnimation(TextAnimationState.TextAnimationLeave, TextAnimation.TextFadeOut, 2f);
                // animText has room for 10 indices; insertions into it are guarded by IsActive
                // checks on the single label.
                animText = new int[10];
                numOfAnimText = 0;

                // Construct vertex for the river
                // A single plane over the terrain
                VertexPositionColor[] planeVertices = new VertexPositionColor[4];
                // The corners span 0 to 256 grid units, scaled by the terrain's X and Z scale, all
                // at height 10. They are listed around the perimeter so a two-triangle fan covers
                // the plane.
                planeVertices[0] = new VertexPositionColor(new Vector3(0 * terrain.Scale.X, 10f, 0 * terrain.Scale.Z), Color.CornflowerBlue);
                planeVertices[1] = new VertexPositionColor(new Vector3(256 * terrain.Scale.X, 10f, 0 * terrain.Scale.Z), Color.CornflowerBlue);
                planeVertices[2] = new VertexPositionColor(new Vector3(256 * terrain.Scale.X, 10f, 256 * terrain.Scale.Z), Color.CornflowerBlue);
                planeVertices[3] = new VertexPositionColor(new Vector3(0 * terrain.Scale.X, 10f, 256 * terrain.Scale.Z), Color.CornflowerBlue);
                riverVB = new VertexBuffer(graphics.GraphicsDevice, VertexPositionColor.SizeInBytes * planeVertices.Length,
                    ResourceUsage.None, ResourceManagementMode.Manual);
                riverVB.SetData<VertexPositionColor>(planeVertices);
                riverVertDecl = new VertexDeclaration(graphics.GraphicsDevice, VertexPositionColor.VertexElements);

                // Setup vertex declaration for quad (used for rendering penumbra map and shadow mask)
                VertexPositionColor[] quadVertices = new VertexPositionColor[4];
                // The unit square is also listed around its perimeter, for the same two-triangle
                // fan.
                quadVertices[0] = new VertexPositionColor(new Vector3(0, 0, 0), Color.White);
                quadVertices[1] = new VertexPositionColor(new Vector3(1, 0, 0), Color.White);
                quadVertices[2] = new VertexPositionColor(new Vector3(1, 1, 0), Color.White);
                quadVertices[3] = new VertexPositionColor(new Vector3(0, 1, 0), Color.White);
                quadVB = new VertexBuffer(graphics.GraphicsDevice, VertexPositionColor.SizeInBytes * quadVertices.Length,
                    ResourceUsage.None, ResourceManagementMode.Manual);
                quadVB.SetData<VertexPositionColor>(quadVertices);
                quadVertexDecl = new VertexDeclaration(graphics.GraphicsDevice, VertexPositionColor.VertexElements);
                // An orthographic projection that maps x and y from 0..1 onto −1..1, so the unit
                // square fills the whole render target.
                quadMatrix = Matrix.CreateOrthographicOffCenter(0, 1, 0, 1, -1, 1);

                // Screen Map
                shadowScreenMap = new VScreenMap(graphics, screenMapEffect, 10, 10, 225, 168);
            }

            // Rebuild render state
            this.SetupRenderState();

            // Activate text; a reload while it animates restarts it without listing it twice.
            if (!textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].IsActive()) {
                animText[numOfAnimText++] = TEXTPOOLIDX_SHADOW_TECHNIQUE;
            }
            // Runs on every load, so the label is triggered again after a device reset as well.
            textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].ActivateAnimation();
        }

        //-----------------------------------------------------------------------------
        // Procedure: UnloadGraphicsContent
        //-----------------------------------------------------------------------------
        protected override void UnloadGraphicsContent(bool unloadAllContent)
        {
            // Only a full unload empties the ContentManager, which holds the effects, models,
            // textures and font loaded through it.
            if (unloadAllContent) {
                this.content.Unload();
            }
        }

        //-----------------------------------------------------------------------------
        // Procedure: Update
        //-----------------------------------------------------------------------------
        protected override void Update(GameTime gameTime)
        {
            // Adds this frame's elapsed seconds; once the sum reaches 1, the count is published
            // and both counters restart. total is reset to 0 rather than reduced by 1, so the
            // leftover fraction of a second is dropped.
            total += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (total >= 1.0f) {
                fps = this.internalFps;
                this.internalFps = 0;
                total = 0;
            }
            // Incremented after the check, so the frame that closes a window is counted in the
            // next one.
            this.internalFps++;

            // Check for input first
            GamePadState input = GamePad.GetState(PlayerIndex.One);
            // force collects direction flags from the left stick. It stays DirNone when no pad is
            // connected, which selects the idle animation below.
            VPlayer.Direction force = VPlayer.Direction.DirNone;
            // Turning amount for this frame, scaled so that each frame turns by exactly 1 at 60
            // frames per second. At 30 frames per second, elapsed is 1/30 s and time is 2.
            float time = (float)gameTime.ElapsedGameTime.TotalSeconds * 60f;

            // With no pad connected, button handling, turning, movement and saving the previous
            // state are all skipped; the text, animation and player updates below still run.
            if (input.IsConnected) {
                // Update animation for third person character
                if (player.ThirdPersonCharacter.IsAnimating) {
                    // While a one-shot action plays, UpdateIsAnimating refreshes the flag that
                    // keeps the walk and idle clips below from replacing it.
                    player.ThirdPersonCharacter.UpdateIsAnimating();
                }

                // Have new inputs since last frame
                if (input.PacketNumber != oldInputState.PacketNumber) {
                    // Buttons are handled only when the pad reports a new packet. Each branch
                    // fires on a press edge (pressed now, not pressed in oldInputState), and the
                    // else-if chain handles at most one button per frame, in the order Back, A, B,
                    // X, Y, LB, RB.
                    bool createNewText = false;

                    // Update user input
                    if (input.Buttons.Back == ButtonState.Pressed) {
                        this.Exit();
                    } else if (input.Buttons.A == ButtonState.Pressed &&
                        oldInputState.Buttons.A != ButtonState.Pressed) {
                        // A, B, X and Y each start a non-looping clip and set IsAnimating, which
                        // blocks walking and idle clips until it clears.
                        player.ThirdPersonCharacter.IsAnimating = true;
                        player.ThirdPersonCharacter.SetAnimation("attack3", false);
                    } else if (input.Buttons.B == ButtonState.Pressed &&
                        oldInputState.Buttons.B != ButtonState.Pressed) {
                        player.ThirdPersonCharacter.IsAnimating = true;
                        player.ThirdPersonCharacter.SetAnimation("attack2", false);
                    } else if (input.Buttons.X == ButtonState.Pressed &&
                        oldInputState.Buttons.X != ButtonState.Pressed) {
                        player.ThirdPersonCharacter.IsAnimating = true;
                        player.ThirdPersonCharacter.SetAnimation("attack1", false);
                    } else if (input.Buttons.Y == ButtonState.Pressed &&
                        oldInputState.Buttons.Y != ButtonState.Pressed) {
                        player.ThirdPersonCharacter.IsAnimating = true;
                        player.ThirdPersonCharacter.SetAnimation("jump", false);
                    } else if (input.Buttons.LeftShoulder == ButtonState.Pressed &&
                        oldInputState.Buttons.LeftShoulder != ButtonState.Pressed) {
                        // Switch shadow mode
                        shadowMode = (ShadowMode)((int)(shadowMode + 3 - 1) % 3);
                        // The line above steps back one mode modulo 3, adding 2 instead of
                        // subtracting 1 so the value never goes negative: StandardShadowMap, 0,
                        // becomes (0 + 2) % 3 = 2, JumpShadowMap.
                        createNewText = true;
                    } else if (input.Buttons.RightShoulder == ButtonState.Pressed &&
                        oldInputState.Buttons.RightShoulder != ButtonState.Pressed) {
                        // Switch shadow mode
                        shadowMode = (ShadowMode)((int)(shadowMode + 1) % 3);
                        // The line above steps forward modulo 3, so JumpShadowMap, 2, wraps to (2
                        // + 1) % 3 = 0, StandardShadowMap.
                        createNewText = true;
                    }

                    // Update text string
                    if (createNewText == true) {
                        // Each case sets the thumbnail mode, registers the label if it is not
                        // already animating, replaces its text and triggers its animation.
                        switch (shadowMode) {
                            case ShadowMode.StandardShadowMap:
                                shadowMode = ShadowMode.StandardShadowMap;
                                shadowScreenRenderMode = ScreenMapRenderMode.RenderAlphaStretch;
                                if (!textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].IsActive()) {
                                    animText[numOfAnimText++] = TEXTPOOLIDX_SHADOW_TECHNIQUE;
                                }
                                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].UpdateText(SSM_STRING);
                                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].ActivateAnimation();
                                break;
                            case ShadowMode.TrapezoidalShadowMap:
                                shadowMode = ShadowMode.TrapezoidalShadowMap;
                                shadowScreenRenderMode = ScreenMapRenderMode.RenderAlphaStretch;
                                if (!textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].IsActive()) {
                                    animText[numOfAnimText++] = TEXTPOOLIDX_SHADOW_TECHNIQUE;
                                }
                                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].UpdateText(TSM_STRING);
                                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].ActivateAnimation();
                                break;
                            case ShadowMode.JumpShadowMap:
                                shadowMode = ShadowMode.JumpShadowMap;
                                // The soft mode shows the penumbra map with RenderBlueChannel; the
                                // other two modes show the shadow map with RenderAlphaStretch.
                                shadowScreenRenderMode = ScreenMapRenderMode.RenderBlueChannel;
                                if (!textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].IsActive()) {
                                    animText[numOfAnimText++] = TEXTPOOLIDX_SHADOW_TECHNIQUE;
                                }
                                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].UpdateText(JSM_STRING);
                                textPool[TEXTPOOLIDX_SHADOW_TECHNIQUE].ActivateAnimation();
                                break;
                        }
                    }
                }

                // Update moves for player
                float lx = input.ThumbSticks.Left.X;
                // Any nonzero deflection sets a full direction flag, so movement does not scale
                // with how far the stick is pushed; a diagonal push sets two flags at once.
                float ly = input.ThumbSticks.Left.Y;
                if (lx > 0) {
                    force |= VPlayer.Direction.DirRight;
                }
                if (lx < 0) {
                    force |= VPlayer.Direction.DirLeft;
                }
                if (ly > 0) {
                    force |= VPlayer.Direction.DirForward;
                }
                if (ly < 0) {
                    force |= VPlayer.Direction.DirBackward;
                }

                // Update calculations for changing camera
                float rx = input.ThumbSticks.Right.X;
                // The right stick turns by this frame's time amount: positive X turns by −time
                // about the second axis, and Y tilts about the first.
                float ry = input.ThumbSticks.Right.Y;
                if (rx > 0) {
                    player.Rotate(0, -time, 0);
                }
                if (rx < 0) {
                    player.Rotate(0, time, 0);
                }
                if (ry > 0) {
                    player.Rotate(time, 0, 0);
                }
                if (ry < 0) {
                    player.Rotate(-time, 0, 0);
                }

                // Save old input
                this.oldInputState = input;
            }

            // Update text
            for (int i = 0; i < numOfAnimText; i++) {
                // Walks the live entries. A finished label is swapped with the last live entry and
                // the count shrinks, and i-- re-checks the entry just moved into slot i. Example:
                // entries [0], count 1, label 0 finished gives count 0 and the loop ends.
                int j = animText[i];
                if (textPool[j].Update(gameTime) == false) {
                    // Remove this animation
                    animText[i] = animText[numOfAnimText - 1];
                    animText[numOfAnimText - 1] = j;
                    i--;
                    numOfAnimText--;
                }
            }

            // Update character animation
            if (player.ThirdPersonCharacter.IsAnimating == false) {
                // Walk and idle clips are chosen only when no action clip is playing, and no Move
                // call is made while one plays.
                if (force == VPlayer.Direction.DirNone) {
                    // Use idle animation
                    idleTimeOut += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    // idleTimeOut grows only while the player stands still. Once it passes 5
                    // seconds, a new clip index is drawn, and it may be the same one again.
                    if (idleTimeOut > 5f) {
                        idleTimeOut = 0f;
                        // rand.Next() is never negative, so the modulo gives 0 or 1 for the two
                        // idle clips.
                        currentIdleAnim = rand.Next() % idleAnimation.Length;
                    }
                    // SetAnimation is called on every idle frame with the current clip and looping
                    // on.
                    player.ThirdPersonCharacter.SetAnimation(idleAnimation[currentIdleAnim], true);
                } else {
                    player.ThirdPersonCharacter.SetAnimation("walk", true);
                    if (force != VPlayer.Direction.DirNone) {
                        // The movement amount is 500 times the elapsed seconds, about 500/60 ≈
                        // 8.33 at 60 frames per second.
                        player.Move(force, (float)(500 * gameTime.ElapsedGameTime.TotalSeconds), true);
                    }
                }
            }

            // The player update runs every frame, even with no pad, so the player's own update
            // logic keeps advancing.
            player.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

            // Update inherited classes
            base.Update(gameTime);
        }

        //-----------------------------------------------------------------------------
        // Procedure: RenderScene
        //-----------------------------------------------------------------------------
        private void RenderScene(GameTime gameTime, Matrix trapezoidal, RenderSceneMode renderSceneMode)
        {
            // Rebinds the terrain layout, depth testing and clockwise culling on each call, since
            // earlier draws may have left the quad or river layout, no culling, or
            // counterclockwise culling on the device.
            graphics.GraphicsDevice.VertexDeclaration = terrainVertexDeclaration;

            graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;

            // The depth pass only chooses DepthMap for the terrain. Camera matrices and textures
            // are set just for the two lit modes, which differ only in the soft mode's penumbra
            // and intensity maps.
            switch (renderSceneMode) {
                case RenderSceneMode.RenderDepth:
                    meshEffect.CurrentTechnique = meshEffect.Techniques["DepthMap"];
                    break;
                case RenderSceneMode.RenderHardShadow:
                    meshEffect.CurrentTechnique = meshEffect.Techniques["TrapezoidalShadowMap"];

                    meshEffect.Parameters["World"].SetValue(Matrix.Identity);
                    meshEffect.Parameters["View"].SetValue(player.Camera.GetViewMatrix());
                    meshEffect.Parameters["Projection"].SetValue(player.Camera.GetProjMatrix());

                    meshEffect.Parameters["LightPos"].SetValue(light0.LightPos);
                    meshEffect.Parameters["ShadowMap"].SetValue(shadowMap);
                    meshEffect.Parameters["BasicTexture"].SetValue(terrainBase);
                    meshEffect.Parameters["DetailTexture"].SetValue(terrainDetail);

                    meshEffect.Parameters["DepthFactor"].SetValue(depthFactor);
                    meshEffect.Parameters["DepthConstant"].SetValue(depthConstant);
                    break;
                case RenderSceneMode.RenderSoftShadow:
                    meshEffect.CurrentTechnique = meshEffect.Techniques["JfaLightSoftShadow"];

                    meshEffect.Parameters["World"].SetValue(Matrix.Identity);
                    meshEffect.Parameters["View"].SetValue(player.Camera.GetViewMatrix());
                    meshEffect.Parameters["Projection"].SetValue(player.Camera.GetProjMatrix());

                    meshEffect.Parameters["LightPos"].SetValue(light0.LightPos);
                    meshEffect.Parameters["ShadowMap"].SetValue(shadowMap);
                    meshEffect.Parameters["PenumbraMap"].SetValue(penumbraMap[currentTexture]);
                    meshEffect.Parameters["IntensityMap"].SetValue(intensityMap);
                    meshEffect.Parameters["BasicTexture"].SetValue(terrainBase);
                    meshEffect.Parameters["DetailTexture"].SetValue(terrainDetail);

                    meshEffect.Parameters["DepthFactor"].SetValue(depthFactor);
                    meshEffect.Parameters["DepthConstant"].SetValue(depthConstant);
                    break;
            }
            // Set in every mode. Terrain vertices are already in world space, so the light view
            // alone serves as its light world-view; trapezoidal is the identity in standard mode.
            meshEffect.Parameters["Trapezoidal"].SetValue(trapezoidal);
            meshEffect.Parameters["LightWorldView"].SetValue(light0.View);
            meshEffect.Parameters["LightProjection"].SetValue(light0.Projection);

            // The terrain is drawn once for each pass of the current technique.
            meshEffect.Begin();
            foreach (EffectPass pass in meshEffect.CurrentTechnique.Passes) {
                pass.Begin();
                terrain.Render();
                pass.End();
            }
            meshEffect.End();

            // Change culling direction for the models
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            // Models cull counterclockwise faces, unlike the terrain's clockwise culling. Every
            // trunk instance rewrites its mesh effects' parameters before drawing, because all
            // instances share one model and its effects.
            for (int i = 0; i < forestTrunk.Length; i++) {
                foreach (ModelMesh modelMesh in trunkModel.Meshes) {
                    foreach (Effect effect in modelMesh.Effects) {
                        switch (renderSceneMode) {
                            case RenderSceneMode.RenderDepth:
                                effect.CurrentTechnique = effect.Techniques["TrunkDepth"];
                                break;
                            case RenderSceneMode.RenderHardShadow:
                                effect.Parameters["DepthFactor"].SetValue(depthFactor);
                                effect.Parameters["DepthConstant"].SetValue(depthConstant);
                                effect.CurrentTechnique = effect.Techniques["TrunkHardShadow"];
                                // Unlike the depth technique, the lit techniques need the
                                // instance's world matrix and the camera matrices.
                                effect.Parameters["World"].SetValue(forestTrunk[i]);
                                effect.Parameters["View"].SetValue(player.Camera.GetViewMatrix());
                                effect.Parameters["Projection"].SetValue(player.Camera.GetProjMatrix());
                                effect.Parameters["LightPos"].SetValue(light0.LightPos);
                                effect.Parameters["ShadowMap"].SetValue(shadowMap);

                                // Change fog settings
                                effect.Parameters["FogColor"].SetValue(Vector4.One);
                                effect.Parameters["FogDensity"].SetValue(2f);
                                effect.Parameters["NearPlane"].SetValue(player.Camera.NearClip);
                                effect.Parameters["PlaneDivFactor"].SetValue(1f / (player.Camera.FarClip - player.Camera.NearClip));
                                break;
                            case RenderSceneMode.RenderSoftShadow:
                                effect.CurrentTechnique = effect.Techniques["TrunkSoftShadow"];
                                effect.Parameters["World"].SetValue(forestTrunk[i]);
                                effect.Parameters["View"].SetValue(player.Camera.GetViewMatrix());
                                effect.Parameters["Projection"].SetValue(player.Camera.GetProjMatrix());
                                effect.Parameters["LightPos"].SetValue(light0.LightPos);
                                effect.Parameters["ShadowMap"].SetValue(shadowMap);
                                effect.Parameters["PenumbraMap"].SetValue(penumbraMap[currentTexture]);
                                effect.Parameters["IntensityMap"].SetValue(intensityMap);

                                effect.Parameters["DepthFactor"].SetValue(depthFactor);
                                effect.Parameters["DepthConstant"].SetValue(depthConstant);

                                // Change fog settings
                                effect.Parameters["FogColor"].SetValue(Vector4.One);
                                effect.Parameters["FogDensity"].SetValue(2f);
                                effect.Parameters["NearPlane"].SetValue(player.Camera.NearClip);
                                effect.Parameters["PlaneDivFactor"].SetValue(1f / (player.Camera.FarClip - player.Camera.NearClip));
                                break;
                        }
                        effect.Parameters["Trapezoidal"].SetValue(trapezoidal);
                        // Model vertices are in object space, so each instance passes its own
                        // world matrix times the light view, unlike the terrain's plain light
                        // view.
                        effect.Parameters["LightWorldView"].SetValue(forestTrunk[i] * light0.View);
                        effect.Parameters["LightProjection"].SetValue(light0.Projection);
                    }
                    modelMesh.Draw();
                }
            }

            // Draw trees
            for (int i = 0; i < forestTree.Length; i++) {
                foreach (ModelMesh modelMesh in treeModel.Meshes) {
                    // Hack this!
                    foreach (Effect effect in modelMesh.Effects) {
                        // Trees have only a depth technique and one scene technique used for both
                        // lit modes; neither the shadow map nor the penumbra map is passed to
                        // them.
                        switch (renderSceneMode) {
                            case RenderSceneMode.RenderDepth:
                                effect.CurrentTechnique = effect.Techniques["TreeDepth"];
                                break;
                            default:
                                effect.CurrentTechnique = effect.Techniques["TreeScene"];

                                effect.Parameters["World"].SetValue(forestTree[i]);
                                effect.Parameters["View"].SetValue(player.Camera.GetViewMatrix());
                                effect.Parameters["Projection"].SetValue(player.Camera.GetProjMatrix());
                                effect.Parameters["LightPos"].SetValue(light0.LightPos);

                                // Change fog settings
                                effect.Parameters["FogColor"].SetValue(Vector4.One);
                                effect.Parameters["FogDensity"].SetValue(2f);
                                effect.Parameters["NearPlane"].SetValue(player.Camera.NearClip);
                                effect.Parameters["PlaneDivFactor"].SetValue(1f / (player.Camera.FarClip - player.Camera.NearClip));
                                break;
                        }
                        effect.Parameters["Trapezoidal"].SetValue(trapezoidal);
                        effect.Parameters["LightWorldView"].SetValue(forestTree[i] * light0.View);
                        effect.Parameters["LightProjection"].SetValue(light0.Projection);
                    }
                    modelMesh.Draw();
                }
                // Alpha testing and blending are switched off after each tree instance, so the
                // draws that follow start with both disabled.
                graphics.GraphicsDevice.RenderState.AlphaTestEnable = false;
                graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            }

            // Draw character model
            if (renderSceneMode == RenderSceneMode.RenderDepth) {
                // In the depth pass, the player and the other characters are drawn with the
                // light's matrices and the trapezoidal warp, so they land in the same shadow map
                // as the terrain and models.
                player.Render(gameTime, light0.View, light0.Projection, trapezoidal, true, depthYOffset);

                for (int i = 0; i < characters.Length; i++) {
                    ModelAnimator modelAnimator = characters[i].Animator;
                    // RenderDepth and the view, projection and trapezoidal matrices are set on the
                    // character before its animator draws.
                    characters[i].RenderDepth = true;
                    // Hack
                    characters[i].SetViewProjectionTrapezoidal(light0.View, light0.Projection, trapezoidal);
                    modelAnimator.World = charWorldMatrix[i];
                    modelAnimator.Draw(gameTime);
                }
            } else {
                // The lit pass gives the player the camera matrices for drawing, plus the light's
                // view-projection and the shadow, penumbra and intensity maps; the last flag is
                // true only in the soft mode.
                player.RenderShadow(gameTime, player.Camera.GetViewMatrix(), player.Camera.GetProjMatrix(),
                    trapezoidal, false, renderYOffset, light0.View * light0.Projection, shadowMap,
                    penumbraMap[currentTexture],
                    intensityMap,
                    renderSceneMode == RenderSceneMode.RenderSoftShadow);

                for (int i = 0; i < characters.Length; i++) {
                    ModelAnimator modelAnimator = characters[i].Animator;
                    characters[i].RenderDepth = false;
                    // Hack
                    characters[i].SetViewProjectionTrapezoidal(player.Camera.GetViewMatrix(), player.Camera.GetProjMatrix(),
                        trapezoidal);
                    // Each character's light transform is its world matrix times the light view
                    // times the light projection, combined here on the CPU.
                    characters[i].SetLightWorldViewProjection(charWorldMatrix[i] * light0.View * light0.Projection,
                        shadowMap, penumbraMap[currentTexture], intensityMap, renderSceneMode == RenderSceneMode.RenderSoftShadow);
                    modelAnimator.World = charWorldMatrix[i];
                    modelAnimator.Draw(gameTime);
                }
            }

            // Draw river
            if (renderSceneMode != RenderSceneMode.RenderDepth) {
                // The river is skipped in the depth pass, so it is absent from the shadow map.
                // Culling is disabled so the plane is drawn whichever side faces the camera.
                graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;
                // The river's vertices are already in world coordinates, so the camera view alone
                // serves as its WorldView.
                riverEffect.Parameters["WorldView"].SetValue(player.Camera.GetViewMatrix());
                RenderRiver(riverEffect);
            }
        }

        //-----------------------------------------------------------------------------
        // Procedure: RenderSceneFromLight
        //-----------------------------------------------------------------------------
        private void RenderSceneFromLight(GameTime gameTime)
        {
            graphics.GraphicsDevice.VertexDeclaration = terrainVertexDeclaration;

            graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;

            meshEffect.CurrentTechnique = meshEffect.Techniques["TrapezoidalShadowMap"];
            meshEffect.Parameters["World"].SetValue(Matrix.Identity);
            meshEffect.Parameters["View"].SetValue(light0.View);
            meshEffect.Parameters["Projection"].SetValue(light0.Projection);
            meshEffect.Parameters["LightPos"].SetValue(light0.LightPos);
            meshEffect.Parameters["LightWorldView"].SetValue(light0.View);
            meshEffect.Parameters["LightProjection"].SetValue(light0.Projection);

            meshEffect.Begin();
            foreach (EffectPass pass in meshEffect.CurrentTechnique.Passes) {
                pass.Begin();
                terrain.Render();
                pass.End();
            }
            meshEffect.End();

            player.Render(gameTime, light0.View, light0.Projection,
                Matrix.Identity, false, 0.0f);
        }

        //-----------------------------------------------------------------------------
        // Procedure: RenderQuad
        //-----------------------------------------------------------------------------
        private void RenderQuad(Effect effect)
        {
            // Binds the unit-square buffer and layout, then draws it as a two-triangle fan once
            // per effect pass. Callers set the technique and parameters, including the full-screen
            // quadMatrix, beforehand.
            graphics.GraphicsDevice.VertexDeclaration = quadVertexDecl;
            graphics.GraphicsDevice.Vertices[0].SetSource(quadVB, 0, VertexPositionColor.SizeInBytes);
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes) {
                pass.Begin();
                graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);
                pass.End();
            }
            effect.End();
        }

        //-----------------------------------------------------------------------------
        // Procedure: RenderRiver
        //-----------------------------------------------------------------------------
        private void RenderRiver(Effect effect)
        {
            // Same fan drawing as RenderQuad, but with the river buffer and source-alpha blending,
            // so the effect's output alpha sets how much of the scene shows through.
            graphics.GraphicsDevice.VertexDeclaration = riverVertDecl;
            graphics.GraphicsDevice.Vertices[0].SetSource(riverVB, 0, VertexPositionColor.SizeInBytes);
            graphics.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            graphics.GraphicsDevice.RenderState.AlphaSourceBlend = Blend.SourceAlpha;
            graphics.GraphicsDevice.RenderState.AlphaDestinationBlend = Blend.InverseSourceAlpha;
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes) {
                pass.Begin();
                graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);
                pass.End();
            }
            effect.End();
            // Blending is switched off again so later draws are opaque.
            graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
        }

        //-----------------------------------------------------------------------------
        // Procedure: Draw
        //-----------------------------------------------------------------------------
        protected override void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;

            // Standard mode uses the identity, which leaves light space unwarped in every shader
            // that multiplies by it. The other two modes compute a trapezoidal warp from the
            // camera, the light, tsmFrustumCut, a fixed 80 and the shadow target's height.
            Matrix trapezoidal = shadowMode == ShadowMode.StandardShadowMap ? Matrix.Identity :
                TSM.ComputeTsmMatrix(player.Camera, light0, tsmFrustumCut, 80f, shadowRenderTarget.Height);
            
            // Render the Shadow Map
            graphics.GraphicsDevice.SetRenderTarget(0, shadowRenderTarget);
            // Depth pass: the scene is drawn from the light into the 2048 shadow target after
            // clearing it to black.
            graphics.GraphicsDevice.Clear(Color.Black);
            RenderScene(gameTime, trapezoidal, RenderSceneMode.RenderDepth);
            // The resolve copies the target's contents so that GetTexture returns this frame's
            // depth. shadowMap is then read by every later pass in this frame.
            graphics.GraphicsDevice.ResolveRenderTarget(0);
            shadowMap = shadowRenderTarget.GetTexture();

            // Compute penumbra map
            if (shadowMode == ShadowMode.JumpShadowMap) {
                // Soft mode only: builds the penumbra map. The first pass writes into
                // renderTarget[0] and stores its result in slot 0.
                int currentRT = 0;
                currentTexture = 0;
                graphics.GraphicsDevice.SetRenderTarget(0, renderTarget[currentRT]);
                graphics.GraphicsDevice.Clear(Color.Black);
                graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                findBoundaryEffect.CurrentTechnique = findBoundaryEffect.Techniques["FindBoundary"];
                findBoundaryEffect.Parameters["WorldViewProjection"].SetValue(quadMatrix);
                findBoundaryEffect.Parameters["ShadowMap"].SetValue(shadowMap);
                findBoundaryEffect.Parameters["DeltaZ"].SetValue(0.4f);
                // ShadowMapDelta is one texel in texture coordinates, 1/2048.
                findBoundaryEffect.Parameters["ShadowMapDelta"].SetValue(1.0f / shadowMap.Width);
                RenderQuad(findBoundaryEffect);
                graphics.GraphicsDevice.ResolveRenderTarget(0);
                penumbraMap[currentTexture] = renderTarget[currentRT].GetTexture();

                // Perform pass
                penumbraEffect.CurrentTechnique = penumbraEffect.Techniques["JfaLight_Penumbra"];
                // The penumbra effect's fixed inputs are set once; only SourceTexture and
                // JfaStepLength change from pass to pass.
                penumbraEffect.Parameters["WorldViewProjection"].SetValue(quadMatrix);
                penumbraEffect.Parameters["LightRadius"].SetValue(light0.LightRadius);
                penumbraEffect.Parameters["IntensityTexture"].SetValue(intensityMap);
                penumbraEffect.Parameters["ShadowMap"].SetValue(shadowMap);
                penumbraEffect.Parameters["ShadowMapDelta"].SetValue(1.0f / shadowMap.Width);
                // Seven passes: a step of 1 texel, then 32, 16, 8, 4, 2 and 1 texels. Each is
                // divided by the width to give texture units, so 32 becomes 32/2048 = 0.015625.
                int[] penumbraStepLength = { 1, 32, 16, 8, 4, 2, 1 };
                foreach (int s in penumbraStepLength) {
                    // Both indices flip on every pass, so each pass reads the texture written by
                    // the previous one and writes into the other target. Starting from 0, seven
                    // flips leave currentTexture at 1, which RenderScene and the thumbnail then
                    // read.
                    currentRT = 1 - currentRT;
                    currentTexture = 1 - currentTexture;
                    graphics.GraphicsDevice.SetRenderTarget(0, renderTarget[currentRT]);
                    penumbraEffect.Parameters["SourceTexture"].SetValue(penumbraMap[1 - currentTexture]);
                    penumbraEffect.Parameters["JfaStepLength"].SetValue(s * 1.0f / shadowMap.Width);
                    RenderQuad(penumbraEffect);
                    graphics.GraphicsDevice.ResolveRenderTarget(0);
                    // The resolved texture goes into the slot just written and becomes the source
                    // for the next pass.
                    penumbraMap[currentTexture] = renderTarget[currentRT].GetTexture();
                }
            }

            // Render the Scene
            graphics.GraphicsDevice.SetRenderTarget(0, null);
            // Lit pass to the back buffer: target 0 is set to null and cleared, the skybox is
            // drawn, then the scene with the soft or hard technique matching shadowMode.
            graphics.GraphicsDevice.Clear(Color.Black);
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            skybox.Render(player.Camera);

            if (shadowMode == ShadowMode.JumpShadowMap) {
                RenderScene(gameTime, trapezoidal, RenderSceneMode.RenderSoftShadow);
            } else {
                RenderScene(gameTime, trapezoidal, RenderSceneMode.RenderHardShadow);
            }

            // Display shadow map or penumbra map based on current shadow technique
            if (shadowMode == ShadowMode.JumpShadowMap) {
                // The thumbnail shows the final penumbra texture in soft mode and the shadow map
                // otherwise, using the display mode chosen in Update.
                shadowScreenMap.Render(penumbraMap[currentTexture], shadowScreenRenderMode, 0.5f, 1);
            } else {
                shadowScreenMap.Render(shadowMap, shadowScreenRenderMode, 0.8f, 600);
            }

            // Draw information all over the screen (including GUI)
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            
            // Frame rate counter
            font.DrawArgs(new Vector2(8, 10), 1f, new Color(0, 0, 0), spriteBatch, "FPS:{0}", fps);
            // Each string is drawn four times in black, shifted left, right, up and down around
            // its position (by two pixels for the FPS line, one for the control lines), then once
            // in white on top, which gives it a dark outline.
            font.DrawArgs(new Vector2(12, 10), 1f, new Color(0, 0, 0), spriteBatch, "FPS:{0}", fps);
            font.DrawArgs(new Vector2(10, 8), 1f, new Color(0, 0, 0), spriteBatch, "FPS:{0}", fps);
            font.DrawArgs(new Vector2(10, 12), 1f, new Color(0, 0, 0), spriteBatch, "FPS:{0}", fps);
            font.DrawArgs(new Vector2(10, 10), 1f, Color.White, spriteBatch, "FPS:{0}", fps);

            // Draw instructions
            font.DrawArgs(new Vector2(9, 30), 0.6f, new Color(0, 0, 0), spriteBatch, "Controls:");
            font.DrawArgs(new Vector2(11, 30), 0.6f, new Color(0, 0, 0), spriteBatch, "Controls:");
            font.DrawArgs(new Vector2(10, 29), 0.6f, new Color(0, 0, 0), spriteBatch, "Controls:");
            font.DrawArgs(new Vector2(10, 31), 0.6f, new Color(0, 0, 0), spriteBatch, "Controls:");
            font.DrawArgs(new Vector2(10, 30), 0.6f, Color.White, spriteBatch, "Controls:");

            font.DrawArgs(new Vector2(9, 40), 0.6f, new Color(0, 0, 0), spriteBatch, "Thumbstick: Player Movement");
            font.DrawArgs(new Vector2(11, 40), 0.6f, new Color(0, 0, 0), spriteBatch, "Thumbstick: Player Movement");
            font.DrawArgs(new Vector2(10, 39), 0.6f, new Color(0, 0, 0), spriteBatch, "Thumbstick: Player Movement");
            font.DrawArgs(new Vector2(10, 41), 0.6f, new Color(0, 0, 0), spriteBatch, "Thumbstick: Player Movement");
            font.DrawArgs(new Vector2(10, 40), 0.6f, Color.White, spriteBatch, "Thumbstick: Player Movement");

            font.DrawArgs(new Vector2(9, 50), 0.6f, new Color(0, 0, 0), spriteBatch, "A,B,X,Y: Actions");
            font.DrawArgs(new Vector2(11, 50), 0.6f, new Color(0, 0, 0), spriteBatch, "A,B,X,Y: Actions");
            font.DrawArgs(new Vector2(10, 49), 0.6f, new Color(0, 0, 0), spriteBatch, "A,B,X,Y: Actions");
            font.DrawArgs(new Vector2(10, 51), 0.6f, new Color(0, 0, 0), spriteBatch, "A,B,X,Y: Actions");
            font.DrawArgs(new Vector2(10, 50), 0.6f, Color.White, spriteBatch, "A,B,X,Y: Actions");

            font.DrawArgs(new Vector2(9, 60), 0.6f, new Color(0, 0, 0), spriteBatch, "LB/RB: Change Shadow Mode");
            font.DrawArgs(new Vector2(11, 60), 0.6f, new Color(0, 0, 0), spriteBatch, "LB/RB: Change Shadow Mode");
            font.DrawArgs(new Vector2(10, 59), 0.6f, new Color(0, 0, 0), spriteBatch, "LB/RB: Change Shadow Mode");
            font.DrawArgs(new Vector2(10, 61), 0.6f, new Color(0, 0, 0), spriteBatch, "LB/RB: Change Shadow Mode");
            font.DrawArgs(new Vector2(10, 60), 0.6f, Color.White, spriteBatch, "LB/RB: Change Shadow Mode");

            // Label the shadow map display
            switch (shadowMode) {
                // The label names the space of the map shown: light space when no warp is applied,
                // trapezoidal space otherwise.
                case ShadowMode.StandardShadowMap:
                    font.DrawArgs(new Vector2(14, 400), 0.6f, new Color(0, 0, 0), spriteBatch, "Shadow Map (Light Space)");
                    font.DrawArgs(new Vector2(16, 400), 0.6f, new Color(0, 0, 0), spriteBatch, "Shadow Map (Light Space)");
                    font.DrawArgs(new Vector2(15, 399), 0.6f, new Color(0, 0, 0), spriteBatch, "Shadow Map (Light Space)");
                    font.DrawArgs(new Vector2(15, 401), 0.6f, new Color(0, 0, 0), spriteBatch, "Shadow Map (Light Space)");
                    font.DrawArgs(new Vector2(15, 400), 0.6f, Color.White, spriteBatch, "Shadow Map (Light Space)");
                    break;
                case ShadowMode.TrapezoidalShadowMap:
                    font.DrawArgs(new Vector2(14, 400), 0.6f, new Color(0, 0, 0), spriteBatch, "Shadow Map (Trapezoidal Space)");
                    font.DrawArgs(new Vector2(16, 400), 0.6f, new Color(0, 0, 0), spriteBatch, "Shadow Map (Trapezoidal Space)");
                    font.DrawArgs(new Vector2(15, 399), 0.6f, new Color(0, 0, 0), spriteBatch, "Shadow Map (Trapezoidal Space)");
                    font.DrawArgs(new Vector2(15, 401), 0.6f, new Color(0, 0, 0), spriteBatch, "Shadow Map (Trapezoidal Space)");
                    font.DrawArgs(new Vector2(15, 400), 0.6f, Color.White, spriteBatch, "Shadow Map (Trapezoidal Space)");
                    break;
                case ShadowMode.JumpShadowMap:
                    font.DrawArgs(new Vector2(14, 400), 0.6f, new Color(0, 0, 0), spriteBatch, "Penumbra Map (Trapezoidal Space)");
                    font.DrawArgs(new Vector2(16, 400), 0.6f, new Color(0, 0, 0), spriteBatch, "Penumbra Map (Trapezoidal Space)");
                    font.DrawArgs(new Vector2(15, 399), 0.6f, new Color(0, 0, 0), spriteBatch, "Penumbra Map (Trapezoidal Space)");
                    font.DrawArgs(new Vector2(15, 401), 0.6f, new Color(0, 0, 0), spriteBatch, "Penumbra Map (Trapezoidal Space)");
                    font.DrawArgs(new Vector2(15, 400), 0.6f, Color.White, spriteBatch, "Penumbra Map (Trapezoidal Space)");
                    break;
            }

            // Draws only the labels listed in animText, inside the same sprite batch as the rest
            // of the text.
            for (int i = 0; i < numOfAnimText; i++) {
                textPool[animText[i]].Draw();
            }

            spriteBatch.End();

            // Draw inherited information
            base.Draw(gameTime);
        }
    }
}
