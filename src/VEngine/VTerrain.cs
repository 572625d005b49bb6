using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ShadowMap.VEngine
{
    /// <summary>
    /// The height-map terrain: a grid of MAP_SIZE by MAP_SIZE samples, Scale apart, drawn from a
    /// vertex and an index buffer. Its callbacks keep the player and the camera above the ground.
    /// </summary>
    public class VTerrain
    {
        public const int MAP_SIZE = 256;
        /// <summary>
        /// How many times the detail texture repeats across the terrain.
        /// </summary>
        private const float DETAIL_REPEAT = 32f;

        /// <summary>
        /// The world size of one height-map step; Y scales the 8-bit samples.
        /// </summary>
        public Vector3 Scale = new Vector3(2f, 0.5f, 2f);

        private GraphicsDevice device;
        private bool useNormalizedNormal;
        private byte[] heightMap;
        private VertexBuffer vertexBuffer;
        private IndexBuffer indexBuffer;

        //-----------------------------------------------------------------------------
        // Procedure: SetDevice
        //-----------------------------------------------------------------------------
        public void SetDevice(GraphicsDevice device, bool useNormalizedNormal)
        {
            this.device = device;
            this.useNormalizedNormal = useNormalizedNormal;
        }

        //-----------------------------------------------------------------------------
        // Procedure: LoadHeightMap
        //-----------------------------------------------------------------------------
        public bool LoadHeightMap(ContentManager content)
        {
            // 8-bit raw samples, row by row along Z.
            string path = Path.Combine(AppContext.BaseDirectory, content.RootDirectory, "resources", "terrain", "heightmap.raw");
            byte[] samples;
            try {
                samples = File.ReadAllBytes(path);
            } catch (IOException) {
                return false;
            }
            if (samples.Length != MAP_SIZE * MAP_SIZE) {
                return false;
            }
            this.heightMap = samples;
            BuildBuffers();
            return true;
        }

        private float Sample(int x, int z)
        {
            x = Math.Max(0, Math.Min(MAP_SIZE - 1, x));
            z = Math.Max(0, Math.Min(MAP_SIZE - 1, z));
            return this.heightMap[z * MAP_SIZE + x] * this.Scale.Y;
        }

        //-----------------------------------------------------------------------------
        // Procedure: BuildBuffers
        //-----------------------------------------------------------------------------
        private void BuildBuffers()
        {
            VVertex[] vertices = new VVertex[MAP_SIZE * MAP_SIZE];
            for (int z = 0; z < MAP_SIZE; z++) {
                for (int x = 0; x < MAP_SIZE; x++) {
                    VVertex vertex = new VVertex();
                    vertex.Position = new Vector3(x * this.Scale.X, Sample(x, z), z * this.Scale.Z);
                    // The cross product of the slopes across Z and across X, pointing up.
                    Vector3 alongX = new Vector3(2 * this.Scale.X, Sample(x + 1, z) - Sample(x - 1, z), 0);
                    Vector3 alongZ = new Vector3(0, Sample(x, z + 1) - Sample(x, z - 1), 2 * this.Scale.Z);
                    vertex.Normal = Vector3.Cross(alongZ, alongX);
                    if (this.useNormalizedNormal) {
                        vertex.Normal = Vector3.Normalize(vertex.Normal);
                    }
                    float u = x / (float)(MAP_SIZE - 1);
                    float v = z / (float)(MAP_SIZE - 1);
                    vertex.BaseTextureCoordinate = new Vector2(u, v);
                    vertex.DetailTextureCoordinate = new Vector2(u * DETAIL_REPEAT, v * DETAIL_REPEAT);
                    vertices[z * MAP_SIZE + x] = vertex;
                }
            }

            // Two triangles a cell.
            int[] indices = new int[(MAP_SIZE - 1) * (MAP_SIZE - 1) * 6];
            int n = 0;
            for (int z = 0; z < MAP_SIZE - 1; z++) {
                for (int x = 0; x < MAP_SIZE - 1; x++) {
                    int corner = z * MAP_SIZE + x;
                    indices[n++] = corner;
                    indices[n++] = corner + MAP_SIZE;
                    indices[n++] = corner + 1;
                    indices[n++] = corner + 1;
                    indices[n++] = corner + MAP_SIZE;
                    indices[n++] = corner + MAP_SIZE + 1;
                }
            }

            this.vertexBuffer = new VertexBuffer(this.device, VVertex.SizeInBytes * vertices.Length,
                ResourceUsage.None, ResourceManagementMode.Manual);
            this.vertexBuffer.SetData<VVertex>(vertices);
            this.indexBuffer = new IndexBuffer(this.device, sizeof(int) * indices.Length,
                ResourceUsage.None, ResourceManagementMode.Manual, IndexElementSize.ThirtyTwoBits);
            this.indexBuffer.SetData<int>(indices);
        }

        //-----------------------------------------------------------------------------
        // Procedure: GetHeight
        //-----------------------------------------------------------------------------
        /// <summary>
        /// The ground's height at a world position; off the map, that of the nearest edge. With
        /// interpolate, bilinear between the four nearest samples, else the sample of the cell.
        /// </summary>
        public float GetHeight(float x, float z, bool interpolate)
        {
            float fx = Math.Max(0f, Math.Min(MAP_SIZE - 1, x / this.Scale.X));
            float fz = Math.Max(0f, Math.Min(MAP_SIZE - 1, z / this.Scale.Z));
            int x0 = (int)fx;
            int z0 = (int)fz;
            if (!interpolate) {
                return Sample(x0, z0);
            }
            float tx = fx - x0;
            float tz = fz - z0;
            float near = Sample(x0, z0) + (Sample(x0 + 1, z0) - Sample(x0, z0)) * tx;
            float far = Sample(x0, z0 + 1) + (Sample(x0 + 1, z0 + 1) - Sample(x0, z0 + 1)) * tx;
            return near + (far - near) * tz;
        }

        //-----------------------------------------------------------------------------
        // Procedure: Render
        //-----------------------------------------------------------------------------
        public void Render()
        {
            this.device.Indices = this.indexBuffer;
            this.device.Vertices[0].SetSource(this.vertexBuffer, 0, VVertex.SizeInBytes);
            this.device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, MAP_SIZE * MAP_SIZE, 0,
                (MAP_SIZE - 1) * (MAP_SIZE - 1) * 2);
        }

        //-----------------------------------------------------------------------------
        // Procedure: Release
        //-----------------------------------------------------------------------------
        public void Release()
        {
            this.vertexBuffer = null;
            this.indexBuffer = null;
        }

        //-----------------------------------------------------------------------------
        // Procedure: UpdatePlayerCallback
        //-----------------------------------------------------------------------------
        /// <summary>
        /// Keeps the player's feet, the bottom of its volume, on the ground.
        /// </summary>
        public static void UpdatePlayerCallback(object context, VPlayer player)
        {
            float lowest = ((VTerrain)context).LowestY(player.Position, player.VolumeInfo);
            if (player.Position.Y < lowest) {
                player.Position.Y = lowest;
                player.Velocity.Y = 0;
            }
        }

        //-----------------------------------------------------------------------------
        // Procedure: UpdateCameraCallback
        //-----------------------------------------------------------------------------
        /// <summary>
        /// Keeps the bottom of the camera's volume above the ground.
        /// </summary>
        public static void UpdateCameraCallback(object context, VCamera camera)
        {
            camera.Position.Y = Math.Max(camera.Position.Y, ((VTerrain)context).LowestY(camera.Position, camera.VolumeInfo));
        }

        /// <summary>
        /// The lowest height at which a volume's bottom stays on the ground.
        /// </summary>
        private float LowestY(Vector3 position, BoundingBox volume)
        {
            return GetHeight(position.X, position.Z, true) - volume.Min.Y;
        }
    }
}
