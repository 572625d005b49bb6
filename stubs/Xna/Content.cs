// Stand-in for XNA Framework 1.0's ContentManager (Microsoft.Xna.Framework.Content). It reads each
// asset's file below the program's folder, a backslash in the name being a separator: effects from
// .fx (technique, pass and parameter declarations), models from .model (plain text), textures from
// .png (blank placeholder images: only the size is read) and the font from .font.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        private IServiceProvider serviceProvider;
        private Dictionary<string, object> loadedAssets = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
            this.RootDirectory = "";
        }

        public string RootDirectory { get; set; }

        private GraphicsDevice Device
        {
            get { return ((IGraphicsDeviceService)this.serviceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice; }
        }

        public T Load<T>(string assetName)
        {
            object asset;
            if (!this.loadedAssets.TryGetValue(assetName, out asset)) {
                string path = Path.Combine(AppContext.BaseDirectory, this.RootDirectory, assetName.Replace('\\', '/'));
                if (typeof(T) == typeof(Effect)) {
                    asset = new Effect(this.Device, File.ReadAllText(path + ".fx"));
                } else if (typeof(T) == typeof(Model)) {
                    asset = ReadModel(File.ReadAllLines(path + ".model"));
                } else if (typeof(T) == typeof(Texture2D)) {
                    // A PNG file's width and height are big-endian integers at bytes 16 and 20.
                    byte[] png = File.ReadAllBytes(path + ".png");
                    int width = (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19];
                    int height = (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23];
                    asset = new Texture2D(this.Device, width, height, 1, ResourceUsage.None, SurfaceFormat.Color,
                        ResourceManagementMode.Manual);
                } else if (typeof(T) == typeof(FontRenderer.Font)) {
                    File.ReadAllText(path + ".font");
                    asset = new FontRenderer.Font(new SpriteFont());
                } else {
                    throw new NotSupportedException("No reader for " + typeof(T).Name);
                }
                this.loadedAssets[assetName] = asset;
            }
            return (T)asset;
        }

        /// <summary>
        /// Lines "mesh name vertices triangles" and, for an animated model, "clip name seconds".
        /// </summary>
        private static Model ReadModel(string[] lines)
        {
            Model model = new Model();
            Dictionary<string, TimeSpan> clips = new Dictionary<string, TimeSpan>();
            foreach (string line in lines) {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 4 && words[0] == "mesh") {
                    ModelMesh mesh = new ModelMesh();
                    mesh.MeshParts.Add(new ModelMeshPart(int.Parse(words[2]), int.Parse(words[3])));
                    model.Meshes.Add(mesh);
                } else if (words.Length == 3 && words[0] == "clip") {
                    clips[words[1]] = TimeSpan.FromSeconds(double.Parse(words[2], CultureInfo.InvariantCulture));
                }
            }
            model.Tag = clips.Count > 0 ? clips : null;
            return model;
        }

        public void Unload()
        {
            this.loadedAssets.Clear();
        }
    }
}
