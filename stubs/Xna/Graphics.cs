// Stand-in for XNA Framework 1.0's graphics (Microsoft.Xna.Framework.Graphics). Nothing is rendered:
// the device keeps the state the game sets, records the technique of every draw and the text that
// sprite batches draw, and when a presented frame differs from the last one printed, prints it as
// one line: the frame's number, the techniques in order (a run of one technique once, with xN) and
// each text once.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SurfaceFormat { Color, HalfVector4 }
    public enum DepthFormat { Depth24Stencil8 }
    public enum MultiSampleType { None }
    public enum ResourceUsage { None }
    public enum ResourceManagementMode { Manual }
    public enum CreateOptions { HardwareVertexProcessing }
    public enum PrimitiveType { TriangleList, TriangleFan }
    public enum CullMode { None, CullClockwiseFace, CullCounterClockwiseFace }
    public enum FillMode { Solid }
    public enum Blend { SourceAlpha, InverseSourceAlpha }
    public enum IndexElementSize { ThirtyTwoBits }
    public enum VertexElementFormat { Vector2, Vector3, Color }
    public enum VertexElementMethod { Default }
    public enum VertexElementUsage { Position, Normal, TextureCoordinate, Color }
    public enum SpriteBlendMode { AlphaBlend }
    public enum SpriteSortMode { Deferred }
    public enum SaveStateMode { None }
    public enum SpriteEffects { None }

    public struct Color
    {
        private Vector4 rgba;

        public Color(byte r, byte g, byte b)
        {
            this.rgba = new Vector4(r / 255f, g / 255f, b / 255f, 1f);
        }

        public Color(Vector4 color)
        {
            // The vector is kept exactly as given, unlike XNA's Color, which clamps each channel
            // to 0–1 and packs it into a byte.
            this.rgba = color;
        }

        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color CornflowerBlue { get { return new Color(100, 149, 237); } }
    }

    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class GraphicsDeviceCreationParameters
    {
        public CreateOptions CreationOptions { get { return CreateOptions.HardwareVertexProcessing; } }
    }

    public class RenderState
    {
        public bool DepthBufferEnable { get; set; }
        public FillMode FillMode { get; set; }
        public CullMode CullMode { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public Blend AlphaSourceBlend { get; set; }
        public Blend AlphaDestinationBlend { get; set; }
        public bool AlphaTestEnable { get; set; }
    }

    public class VertexStream
    {
        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
        {
        }
    }

    public class VertexStreamCollection
    {
        private VertexStream[] streams = { new VertexStream(), new VertexStream() };

        public VertexStream this[int index] { get { return this.streams[index]; } }
    }

    public class GraphicsDevice
    {
        private RenderState renderState = new RenderState();
        private VertexStreamCollection vertices = new VertexStreamCollection();
        private GraphicsDeviceCreationParameters creationParameters = new GraphicsDeviceCreationParameters();
        private List<string> drawnTechniques = new List<string>();
        private List<string> drawnTexts = new List<string>();
        private string passTechnique;
        private string lastPrinted;
        private int frameNumber;

        internal GraphicsDevice(int width, int height)
        {
            ResizeBackBuffer(width, height);
        }

        internal void ResizeBackBuffer(int width, int height)
        {
            Viewport viewport = new Viewport();
            viewport.Width = width;
            viewport.Height = height;
            this.Viewport = viewport;
            this.DepthStencilBuffer = new DepthStencilBuffer(this, width, height, DepthFormat.Depth24Stencil8, MultiSampleType.None, 0);
        }

        public DepthStencilBuffer DepthStencilBuffer { get; set; }
        public RenderState RenderState { get { return this.renderState; } }
        public VertexDeclaration VertexDeclaration { get; set; }
        public VertexStreamCollection Vertices { get { return this.vertices; } }
        public IndexBuffer Indices { get; set; }
        public Viewport Viewport { get; set; }
        public GraphicsDeviceCreationParameters CreationParameters { get { return this.creationParameters; } }

        /// <summary>
        /// Render targets are never switched here, unlike XNA. Every draw is recorded on the one
        /// device whatever target is set, and a target's texture never receives anything.
        /// </summary>
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
        }

        public void ResolveRenderTarget(int renderTargetIndex)
        {
        }

        public void Clear(Color color)
        {
        }

        /// <summary>
        /// Only the technique of the pass in progress is recorded. The primitive type, start vertex
        /// and count are ignored.
        /// </summary>
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
            RecordDraw();
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex,
            int numVertices, int startIndex, int primitiveCount)
        {
            RecordDraw();
        }

        internal void BeginPass(EffectTechnique technique)
        {
            this.passTechnique = technique.Name;
        }

        internal void EndPass()
        {
            this.passTechnique = null;
        }

        private void RecordDraw()
        {
            // There are no fixed-function draws in XNA: every draw needs an effect pass.
            if (this.passTechnique == null) {
                throw new InvalidOperationException("Draw call with no effect pass begun.");
            }
            this.drawnTechniques.Add(this.passTechnique);
        }

        internal void RecordText(string text)
        {
            if (!this.drawnTexts.Contains(text)) {
                this.drawnTexts.Add(text);
            }
        }

        public void Present()
        {
            this.frameNumber++;
            StringBuilder frame = new StringBuilder();
            // Consecutive equal techniques collapse into one entry with a count. For example,
            // drawn techniques A, A, B, A give "A x2 B A".
            for (int i = 0; i < this.drawnTechniques.Count; ) {
                int run = 1;
                while (i + run < this.drawnTechniques.Count && this.drawnTechniques[i + run] == this.drawnTechniques[i]) {
                    run++;
                }
                frame.Append(i == 0 ? "" : " ").Append(this.drawnTechniques[i]).Append(run > 1 ? " x" + run : "");
                i += run;
            }
            foreach (string text in this.drawnTexts) {
                frame.Append(" | ").Append(text);
            }
            this.drawnTechniques.Clear();
            this.drawnTexts.Clear();

            // A frame identical to the last printed one is not printed, but frameNumber still
            // counts it, so the printed numbers show on which frame each change appeared.
            if (frame.ToString() != this.lastPrinted) {
                this.lastPrinted = frame.ToString();
                Console.WriteLine(this.frameNumber + ": " + this.lastPrinted);
            }
        }
    }

    public class DepthStencilBuffer
    {
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format,
            MultiSampleType multiSampleType, int multiSampleQuality)
        {
            this.Format = format;
            this.MultiSampleType = multiSampleType;
            this.MultiSampleQuality = multiSampleQuality;
        }

        public DepthFormat Format { get; private set; }
        public MultiSampleType MultiSampleType { get; private set; }
        public int MultiSampleQuality { get; private set; }

        public void Dispose()
        {
        }
    }

    public abstract class Texture
    {
    }

    public class Texture2D : Texture
    {
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels,
            ResourceUsage usage, SurfaceFormat format, ResourceManagementMode resourceManagementMode)
        {
            this.Width = width;
            this.Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public void SetData<T>(T[] data) where T : struct
        {
            // Nothing is rendered, so the data is not kept.
        }
    }

    public class RenderTarget2D
    {
        private Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
        {
            this.texture = new Texture2D(graphicsDevice, width, height, numberLevels, ResourceUsage.None, format,
                ResourceManagementMode.Manual);
        }

        public int Width { get { return this.texture.Width; } }
        public int Height { get { return this.texture.Height; } }

        public Texture2D GetTexture()
        {
            return this.texture;
        }
    }

    public class VertexBuffer
    {
        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, ResourceUsage usage,
            ResourceManagementMode resourceManagementMode)
        {
        }

        public void SetData<T>(T[] data) where T : struct
        {
            // Nothing is rendered, so the data is not kept.
        }
    }

    public class IndexBuffer
    {
        public IndexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, ResourceUsage usage,
            ResourceManagementMode resourceManagementMode, IndexElementSize elementSize)
        {
        }

        public void SetData<T>(T[] data) where T : struct
        {
            // Nothing is rendered, so the data is not kept.
        }
    }

    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat,
            VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
        }
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
        }
    }

    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public VertexPositionColor(Vector3 position, Color color)
        {
            this.Position = position;
            this.Color = color;
        }

        public const int SizeInBytes = 16;
        public static readonly VertexElement[] VertexElements = {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
        };
    }

    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;

        public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
        {
            this.Position = position;
            this.TextureCoordinate = textureCoordinate;
        }

        public const int SizeInBytes = 20;
        public static readonly VertexElement[] VertexElements = {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };
    }

    //-----------------------------------------------------------------------------
    // Effects: read from .fx files for their technique, pass and parameter declarations; no shader
    // code runs. A name the file does not declare gives null, as in XNA.
    //-----------------------------------------------------------------------------
    public class EffectParameter
    {
        internal EffectParameter(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
        internal object Value { get; private set; }

        public void SetValue(float value) { this.Value = value; }
        public void SetValue(Vector4 value) { this.Value = value; }
        public void SetValue(Matrix value) { this.Value = value; }
        public void SetValue(Texture value) { this.Value = value; }
    }

    public class EffectParameterCollection : KeyedCollection<string, EffectParameter>
    {
        public new EffectParameter this[string name]
        {
            get { EffectParameter parameter; return TryGetValue(name, out parameter) ? parameter : null; }
        }

        protected override string GetKeyForItem(EffectParameter item) { return item.Name; }
    }

    public class EffectPass
    {
        private EffectTechnique technique;

        internal EffectPass(EffectTechnique technique)
        {
            this.technique = technique;
        }

        public void Begin()
        {
            this.technique.Effect.GraphicsDevice.BeginPass(this.technique);
        }

        public void End()
        {
            this.technique.Effect.GraphicsDevice.EndPass();
        }
    }

    public class EffectPassCollection : Collection<EffectPass>
    {
    }

    public class EffectTechnique
    {
        private EffectPassCollection passes = new EffectPassCollection();

        internal EffectTechnique(Effect effect, string name)
        {
            this.Effect = effect;
            this.Name = name;
        }

        internal Effect Effect { get; private set; }
        public string Name { get; private set; }
        public EffectPassCollection Passes { get { return this.passes; } }
    }

    public class EffectTechniqueCollection : KeyedCollection<string, EffectTechnique>
    {
        public new EffectTechnique this[string name]
        {
            get { EffectTechnique technique; return TryGetValue(name, out technique) ? technique : null; }
        }

        protected override string GetKeyForItem(EffectTechnique item) { return item.Name; }
    }

    public class Effect
    {
        private EffectParameterCollection parameters = new EffectParameterCollection();
        private EffectTechniqueCollection techniques = new EffectTechniqueCollection();

        internal Effect(GraphicsDevice graphicsDevice, string source)
        {
            this.GraphicsDevice = graphicsDevice;
            source = Regex.Replace(source, @"//[^\n]*|/\*.*?\*/", "", RegexOptions.Singleline);
            // A technique is found only if the braces inside it nest no more than one level deep.
            // Each "pass name" inside it adds a pass; XNA instead reads techniques and passes from
            // the compiled effect.
            foreach (Match technique in Regex.Matches(source, @"technique\s+(\w+)\s*\{((?:[^{}]|\{[^{}]*\})*)\}")) {
                EffectTechnique effectTechnique = new EffectTechnique(this, technique.Groups[1].Value);
                foreach (Match pass in Regex.Matches(technique.Groups[2].Value, @"pass\s+(\w+)")) {
                    effectTechnique.Passes.Add(new EffectPass(effectTechnique));
                }
                this.techniques.Add(effectTechnique);
            }
            // A parameter is found only when it is declared as a type and name alone on a line,
            // such as "float Alpha;". A declaration with an initializer, semantic, array size or
            // sampler block is not found, so Parameters gives null for it where XNA would list it.
            foreach (Match parameter in Regex.Matches(source, @"^\s*\w+\s+(\w+)\s*;", RegexOptions.Multiline)) {
                this.parameters.Add(new EffectParameter(parameter.Groups[1].Value));
            }
            this.CurrentTechnique = this.techniques.Count > 0 ? this.techniques[0] : null;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public EffectParameterCollection Parameters { get { return this.parameters; } }
        public EffectTechniqueCollection Techniques { get { return this.techniques; } }
        public EffectTechnique CurrentTechnique { get; set; }

        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    //-----------------------------------------------------------------------------
    // Models: read from the stand-in's plain text form (see ContentManager).
    //-----------------------------------------------------------------------------
    public class ModelMeshPart
    {
        internal ModelMeshPart(int numVertices, int primitiveCount)
        {
            this.NumVertices = numVertices;
            this.PrimitiveCount = primitiveCount;
        }

        public Effect Effect { get; set; }
        public int NumVertices { get; private set; }
        public int PrimitiveCount { get; private set; }
    }

    public class ModelMeshPartCollection : Collection<ModelMeshPart>
    {
    }

    public class ModelEffectCollection : ReadOnlyCollection<Effect>
    {
        internal ModelEffectCollection(IList<Effect> effects) : base(effects)
        {
        }
    }

    public class ModelMesh
    {
        private ModelMeshPartCollection meshParts = new ModelMeshPartCollection();

        public ModelMeshPartCollection MeshParts { get { return this.meshParts; } }

        /// <summary>
        /// The distinct effects of the mesh's parts.
        /// </summary>
        public ModelEffectCollection Effects
        {
            get {
                List<Effect> effects = new List<Effect>();
                foreach (ModelMeshPart part in this.meshParts) {
                    if (part.Effect != null && !effects.Contains(part.Effect)) {
                        effects.Add(part.Effect);
                    }
                }
                return new ModelEffectCollection(effects);
            }
        }

        /// <summary>
        /// Draws each part with every pass of its effect's current technique.
        /// </summary>
        public void Draw()
        {
            foreach (ModelMeshPart part in this.meshParts) {
                part.Effect.Begin();
                foreach (EffectPass pass in part.Effect.CurrentTechnique.Passes) {
                    pass.Begin();
                    part.Effect.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                        part.NumVertices, 0, part.PrimitiveCount);
                    pass.End();
                }
                part.Effect.End();
            }
        }
    }

    public class ModelMeshCollection : Collection<ModelMesh>
    {
    }

    public class Model
    {
        private ModelMeshCollection meshes = new ModelMeshCollection();

        public ModelMeshCollection Meshes { get { return this.meshes; } }

        /// <summary>
        /// Set by the content reader: for an animated model, its clips' names and lengths.
        /// </summary>
        public object Tag { get; set; }
    }

    //-----------------------------------------------------------------------------
    // Sprites
    //-----------------------------------------------------------------------------
    public class SpriteFont
    {
        internal SpriteFont()
        {
        }
    }

    public class SpriteBatch
    {
        private GraphicsDevice graphicsDevice;
        private List<string> batch;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// Calling Begin again before End starts a new batch and drops the earlier one here,
        /// whereas XNA throws InvalidOperationException.
        /// </summary>
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            // The states that sprites draw with; SaveStateMode.None leaves them set after End.
            this.graphicsDevice.RenderState.DepthBufferEnable = false;
            this.graphicsDevice.RenderState.CullMode = CullMode.None;
            this.graphicsDevice.RenderState.AlphaBlendEnable = true;
            this.batch = new List<string>();
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation,
            Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            if (this.batch == null) {
                throw new InvalidOperationException("DrawString before Begin.");
            }
            // Only the text is kept; font, position, colour and the other arguments are ignored.
            this.batch.Add(text);
        }

        /// <summary>
        /// End without Begin fails here with NullReferenceException on the null batch, where XNA
        /// throws InvalidOperationException.
        /// </summary>
        public void End()
        {
            // Deferred: the batch is drawn at End.
            foreach (string text in this.batch) {
                this.graphicsDevice.RecordText(text);
            }
            this.batch = null;
        }
    }
}
