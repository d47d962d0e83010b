using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceTaxi
{
    /// <summary>
    /// A width by height rectangle centred on origin, facing along normal with up towards its top
    /// edge: four vertices textured 0 to 1 and the indexes of its two triangles.
    /// </summary>
    public struct Quad
    {
        public VertexPositionNormalTexture[] Vertices;
        public int[] Indexes;

        public Quad(Vector3 origin, Vector3 normal, Vector3 up, float width, float height)
        {
            Vector3 halfLeft = Vector3.Cross(normal, up) * (width / 2);
            Vector3 halfUp = up * (height / 2);
            Vertices = new VertexPositionNormalTexture[]
            {
                new VertexPositionNormalTexture(origin + halfLeft + halfUp, normal, new Vector2(0, 0)),
                new VertexPositionNormalTexture(origin - halfLeft + halfUp, normal, new Vector2(1, 0)),
                new VertexPositionNormalTexture(origin + halfLeft - halfUp, normal, new Vector2(0, 1)),
                new VertexPositionNormalTexture(origin - halfLeft - halfUp, normal, new Vector2(1, 1))
            };
            Indexes = new int[] { 0, 1, 2, 2, 1, 3 };
        }
    }
}
