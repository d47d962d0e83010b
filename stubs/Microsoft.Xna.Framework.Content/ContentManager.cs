// Stand-in for XNA Framework 3.1's ContentManager. Asset names take \, \\, // or / as separators and
// match files without regard to case; each asset is loaded once per manager. A Model is read from
// <RootDirectory>/<name>.xml (no file: a model with no meshes); every other asset is a blank
// placeholder named after the asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager : IDisposable
    {
        private readonly Dictionary<string, object> loaded_ = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public ContentManager(IServiceProvider services) { RootDirectory = ""; }

        public string RootDirectory { get; set; }

        public T Load<T>(string assetName)
        {
            string name = Regex.Replace(assetName, @"[\\/]+", "/");
            object asset;
            if (!loaded_.TryGetValue(name, out asset))
                loaded_[name] = asset = Create(typeof(T), name);
            return (T)asset;
        }

        private object Create(Type type, string name)
        {
            if (type == typeof(Model))
                return ReadModel(FindFile(RootDirectory + "/" + name + ".xml"));
            if (type == typeof(Texture2D))
                return new Texture2D(name);
            if (type == typeof(SoundEffect))
                return new SoundEffect();
            if (type == typeof(SpriteFont))
                return new SpriteFont();
            if (type == typeof(CustomAvatarAnimationData))
                return new CustomAvatarAnimationData(name);
            return new Effect();
        }

        /// <summary>Finds the file whose path matches without regard to case, or null.</summary>
        private static string FindFile(string path)
        {
            string found = ".";
            foreach (string part in path.Split('/').Where(p => p != ""))
            {
                if (!Directory.Exists(found))
                    return null;
                found = Directory.EnumerateFileSystemEntries(found)
                    .FirstOrDefault(entry => string.Equals(Path.GetFileName(entry), part, StringComparison.OrdinalIgnoreCase));
                if (found == null)
                    return null;
            }
            return File.Exists(found) ? found : null;
        }

        /// <summary>
        /// Each Mesh has a name, a position and a scale (bone transform: scale, then translation),
        /// Vertices (x y z triples, stored with a zero normal: 24 bytes a vertex) and Triangles (16-bit
        /// indices); its effect is a BasicEffect with no texture.
        /// </summary>
        private static Model ReadModel(string file)
        {
            Model model = new Model();
            if (file == null)
                return model;
            foreach (XElement element in XDocument.Load(file).Root.Elements("Mesh"))
            {
                float[] position = Numbers((string)element.Attribute("position") ?? "0 0 0");
                float[] vertices = Numbers((string)element.Element("Vertices") ?? "");
                short[] indices = Numbers((string)element.Element("Triangles") ?? "").Select(i => (short)i).ToArray();
                float[] vertexData = new float[vertices.Length * 2];
                for (int i = 0; i < vertices.Length; i++)
                    vertexData[i / 3 * 6 + i % 3] = vertices[i];

                ModelMesh mesh = new ModelMesh();
                mesh.Name = (string)element.Attribute("name");
                mesh.ParentBone.Transform = Matrix.CreateScale(Numbers((string)element.Attribute("scale") ?? "1")[0]) *
                    Matrix.CreateTranslation(new Vector3(position[0], position[1], position[2]));
                mesh.VertexBuffer = new VertexBuffer(MemoryMarshal.AsBytes(vertexData.AsSpan()).ToArray());
                mesh.IndexBuffer = new IndexBuffer(MemoryMarshal.AsBytes(indices.AsSpan()).ToArray());
                BasicEffect effect = new BasicEffect(null, null);
                mesh.MeshParts.Add(new ModelMeshPart { NumVertices = vertices.Length / 3, VertexStride = 24, Effect = effect });
                mesh.Effects.Add(effect);
                model.Meshes.Add(mesh);
            }
            return model;
        }

        private static float[] Numbers(string text)
        {
            return text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Select(n => float.Parse(n, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }

        public void Dispose() { loaded_.Clear(); }
    }
}
