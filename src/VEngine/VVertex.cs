/*
 * Defines the terrain's vertex layout and the matching declaration that tells the device where
 * each field sits in the vertex buffer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ShadowMap.VEngine
{
    /// <summary>
    /// The terrain's vertex: position, normal, and texture coordinates for the base and the detail
    /// texture.
    /// </summary>
    public struct VVertex
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 BaseTextureCoordinate;
        public Vector2 DetailTextureCoordinate;

        /// <summary>
        /// The size is 12 + 12 + 8 + 8 bytes. It must match the struct's layout and the offsets
        /// below, or vertices are read misaligned.
        /// </summary>
        public const int SizeInBytes = 40;

        public static readonly VertexElement[] VertexElements = {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(0, 32, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1)
        };
    }
}
