// Stand-ins for XNA Framework 3.1's models and vertex data. Meshes keep real vertex and index data
// (the game reads collision lines and marker positions from them); drawing does nothing.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Model
    {
        public Model() { Meshes = new List<ModelMesh>(); }

        public List<ModelMesh> Meshes { get; private set; }
    }

    public class ModelBone
    {
        public Matrix Transform { get; set; }
    }

    public class ModelMesh
    {
        public ModelMesh()
        {
            ParentBone = new ModelBone();
            MeshParts = new List<ModelMeshPart>();
            Effects = new List<Effect>();
        }

        public string Name { get; set; }
        public ModelBone ParentBone { get; private set; }
        public VertexBuffer VertexBuffer { get; set; }
        public IndexBuffer IndexBuffer { get; set; }
        public List<ModelMeshPart> MeshParts { get; private set; }
        public List<Effect> Effects { get; private set; }

        public void Draw() { }
    }

    public class ModelMeshPart
    {
        public int NumVertices { get; set; }
        public int VertexStride { get; set; }
        public Effect Effect { get; set; }
    }

    /// <summary>Holds raw bytes and hands them back as any element type.</summary>
    public class VertexBuffer
    {
        private readonly byte[] data_;

        public VertexBuffer(byte[] data) { data_ = data; }

        public void GetData<T>(T[] data) where T : struct
        {
            data_.AsSpan(0, Math.Min(data_.Length, data.Length * Marshal.SizeOf<T>())).CopyTo(MemoryMarshal.AsBytes(data.AsSpan()));
        }
    }

    /// <summary>
    /// Derives from VertexBuffer to share GetData, while in XNA both classes derive from
    /// GraphicsResource instead.
    /// </summary>
    public class IndexBuffer : VertexBuffer
    {
        public IndexBuffer(byte[] data) : base(data) { SizeInBytes = data.Length; }

        public int SizeInBytes { get; private set; }
    }

    public struct VertexElement { }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice device, VertexElement[] elements) { }
    }

    public struct VertexPositionNormalTexture
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;

        public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
        {
            Position = position;
            Normal = normal;
            TextureCoordinate = textureCoordinate;
        }

        /// <summary>
        /// Empty here, so a declaration made from it describes nothing, while XNA lists position,
        /// normal and texture coordinate elements.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[0];
    }
}
