/*
 * Batches textured quads by texture path and draws them through a shared sprite shader. Static
 * sprites are baked once into per-path vertex and index arrays by addStaticSprite. Pooled sprites
 * are grouped by path in addSprite and rebuilt into one indexed batch per group every frame.
 * Unpooled sprites draw themselves one by one. The draw order is: static batches, then unpooled
 * sprites, then non-additive pooled groups, and finally additive groups, so additive sprites land
 * on top. Before each batch, the shader's World, myTexture and spriteAlpha parameters are set.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceTaxi
{
    public class SpriteManager
    {
        /// <summary>
        /// A static batch's vertex array holds 15000 quads at four vertices each. Its 60000-entry
        /// index array, at six indexes per quad, fits only 10000.
        /// </summary>
        private const int STATIC_BUFFER_VERTEX_SIZE = 60000;
        
        /// <summary>
        /// There is one baked batch per distinct texture path, searched linearly by path.
        /// </summary>
        List<SpriteData> staticBuffers_ = new List<SpriteData>();

        /// <summary>
        /// A baked batch takes its texture and alpha from the first sprite added with that path.
        /// spriteCount_ counts the quads written so far and gives the next free slot.
        /// </summary>
        private class SpriteData
        {
            public Texture2D texture_;
            public VertexPositionNormalTexture[] vertices_ = new VertexPositionNormalTexture[STATIC_BUFFER_VERTEX_SIZE];
            public int[] indexes_ = new int[60000];
            public int spriteCount_ = 0;
            public string texturePath_ = "";
            public float alpha_ = 0;
        };

        /// <summary>
        /// Each static batch is drawn with one indexed call per shader pass. For example, with
        /// spriteCount_ 3 the call covers 12 vertices and 6 triangles.
        /// </summary>
        private void drawStaticSprites()
        {
            for (int i = 0; i < staticBuffers_.Count; i++)
            {
                spriteShader_.Parameters["World"].SetValue(world);
                spriteShader_.Parameters["myTexture"].SetValue(staticBuffers_[i].texture_);
                spriteShader_.Parameters["spriteAlpha"].SetValue(staticBuffers_[i].alpha_);
                Game1.graphics.GraphicsDevice.VertexDeclaration = quadVertexDecl_;
                spriteShader_.Begin();
                {
                    foreach (EffectPass pass in spriteShader_.CurrentTechnique.Passes)
                    {
                        pass.Begin();
                        Game1.graphics.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, staticBuffers_[i].vertices_, 0, staticBuffers_[i].spriteCount_ * 4, staticBuffers_[i].indexes_, 0, staticBuffers_[i].spriteCount_ * 2);
                        pass.End();
                    }
                }

                spriteShader_.End();
            }
        }

        Effect spriteShader_;
        public Effect SpriteShader
        {
            get { return spriteShader_; }
            set { spriteShader_ = value; }
        }

        /// <summary>
        /// Each inner list holds the pooled sprites that share a TexturePath, and element [0]
        /// decides the texture, alpha and blending for the whole group. A list is never left empty,
        /// because removeSprite drops a group once it empties, so reading [0] is valid.
        /// </summary>
        List<List<Sprite>> buffers_ = new List<List<Sprite>>();
        List<Sprite> unPooledBuffer_ = new List<Sprite>();
        Matrix world = Matrix.Identity;
        BasicEffect basicEffect;
        /// <summary>
        /// These scratch arrays are shared by every pooled batch and rewritten each frame. At six
        /// indexes per sprite, one group can hold at most 10000 sprites.
        /// </summary>
        VertexPositionNormalTexture[] vertexBuffer_ = new VertexPositionNormalTexture[60000];
        int[] indexBuffer_ = new int[60000];
        /// <summary>
        /// These receive one sprite's getDrawData output and are cleared before each call.
        /// </summary>
        List<VertexPositionNormalTexture> tempVertices = new List<VertexPositionNormalTexture>();
        List<int> tempIndexes = new List<int>();
        VertexDeclaration quadVertexDecl_;
        /// <summary>
        /// These are scratch lists used only by addStaticSprite.
        /// </summary>
        List<VertexPositionNormalTexture> vertices = new List<VertexPositionNormalTexture>();
        List<int> indexes = new List<int>();


        /// <summary>
        /// Game1.graphics.GraphicsDevice must already exist, because the vertex declaration is
        /// created from it here.
        /// </summary>
        public SpriteManager(Effect spriteShader)
        {
            spriteShader_ = spriteShader;
            quadVertexDecl_ = new VertexDeclaration(Game1.graphics.GraphicsDevice, VertexPositionNormalTexture.VertexElements);
            basicEffect = new BasicEffect(Game1.graphics.GraphicsDevice, null);
            basicEffect.EnableDefaultLighting();
            basicEffect.AmbientLightColor = new Vector3(1.0f, 1.0f, 1.0f);
        }

        public void draw()
        {
            drawStaticSprites();

            for (int i = 0; i < unPooledBuffer_.Count; ++i)
            {
                unPooledBuffer_[i].draw();
            }

            spriteShader_.Parameters["World"].SetValue(world);

            for (int bufferIndex = 0; bufferIndex < buffers_.Count; ++bufferIndex)
            {
                // This counts sprites, not vertices. Each sprite takes four vertex slots and six
                // index slots.
                int vertexIndex = 0;
                // Groups whose first sprite is additive are skipped here and drawn in the later
                // loop.
                if (!buffers_[bufferIndex][0].AdditiveBlending)
                {
                    spriteShader_.Parameters["myTexture"].SetValue(buffers_[bufferIndex][0].Texture);
                    for (int spriteIndex = 0; spriteIndex < buffers_[bufferIndex].Count; ++spriteIndex)
                    {
                        tempVertices.Clear();
                        tempIndexes.Clear();
                        buffers_[bufferIndex][spriteIndex].getDrawData(tempVertices, tempIndexes);

                        // getDrawData is expected to yield four vertices and six indexes per
                        // sprite, a quad as two triangles.
                        vertexBuffer_[vertexIndex * 4]      = tempVertices[0];
                        vertexBuffer_[vertexIndex * 4 + 1]  = tempVertices[1];
                        vertexBuffer_[vertexIndex * 4 + 2]  = tempVertices[2];
                        vertexBuffer_[vertexIndex * 4 + 3]  = tempVertices[3];

                        // Local indexes 0 to 3 are shifted past the quads already written. For
                        // example, with vertexIndex 1 a local index of 2 becomes 6.
                        indexBuffer_[vertexIndex * 6]       = tempIndexes[0] + vertexIndex * 4;
                        indexBuffer_[vertexIndex * 6 + 1]   = tempIndexes[1] + vertexIndex * 4;
                        indexBuffer_[vertexIndex * 6 + 2]   = tempIndexes[2] + vertexIndex * 4;
                        indexBuffer_[vertexIndex * 6 + 3]   = tempIndexes[3] + vertexIndex * 4;
                        indexBuffer_[vertexIndex * 6 + 4]   = tempIndexes[4] + vertexIndex * 4;
                        indexBuffer_[vertexIndex * 6 + 5]   = tempIndexes[5] + vertexIndex * 4;

                        ++vertexIndex;
                    }

                    Game1.graphics.GraphicsDevice.VertexDeclaration = quadVertexDecl_;
                    // The group's alpha comes from its first sprite only.
                    spriteShader_.Parameters["spriteAlpha"].SetValue(buffers_[bufferIndex][0].Alpha);
                    spriteShader_.Begin();
                    {
                        foreach (EffectPass pass in spriteShader_.CurrentTechnique.Passes)
                        {
                            pass.Begin();
                            // The counts are vertexIndex*4 vertices and vertexIndex*2 triangles.
                            Game1.graphics.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertexBuffer_, 0, vertexIndex * 4, indexBuffer_, 0, vertexIndex * 2);
                            pass.End();
                        }
                    }
                    spriteShader_.End();
                }
            }

            for (int bufferIndex = 0; bufferIndex < buffers_.Count; ++bufferIndex)
            {
                // Additive groups are not batched. The group's texture and alpha are set on the
                // shader, then each sprite draws itself.
                if (buffers_[bufferIndex][0].AdditiveBlending)
                {
                    spriteShader_.Parameters["myTexture"].SetValue(buffers_[bufferIndex][0].Texture);
                    spriteShader_.Parameters["spriteAlpha"].SetValue(buffers_[bufferIndex][0].Alpha);

                    for (int spriteIndex = 0; spriteIndex < buffers_[bufferIndex].Count; ++spriteIndex)
                    {
                        buffers_[bufferIndex][spriteIndex].draw();
                    }
                }
            }
        }

        /// <summary>
        /// The sprite joins the first group whose first member has the same TexturePath; if none
        /// matches, it starts a new group.
        /// </summary>
        public void addSprite(Sprite spriteToAdd)
        {
            for (int i = 0; i < buffers_.Count; ++i)
            {
                if (spriteToAdd.TexturePath == buffers_[i][0].TexturePath)
                {
                    buffers_[i].Add(spriteToAdd);
                    return;
                }
            }
            List<Sprite> li = new List<Sprite>();
            li.Add(spriteToAdd);
            buffers_.Add(li);
        }

        public void addUnpooledSprite(Sprite spriteToAdd)
        {
            unPooledBuffer_.Add(spriteToAdd);
        }

        /// <summary>
        /// This returns after the first group whose path matches. As a result, the unpooled list is
        /// searched only when no pooled group shares the sprite's path.
        /// </summary>
        public void removeSprite(Sprite spriteToRemove)
        {
            for (int i = 0; i < buffers_.Count; ++i)
            {
                if (spriteToRemove.TexturePath == buffers_[i][0].TexturePath)
                {
                    buffers_[i].Remove(spriteToRemove);
                    if (buffers_[i].Count == 0)
                    {
                        buffers_.Remove(buffers_[i]);
                    }
                    return;
                }
            }
            // Each pass of the loop removes at most one occurrence of the sprite.
            for (int i = 0; i < unPooledBuffer_.Count; ++i)
            {
                unPooledBuffer_.Remove(spriteToRemove);
            }
        }

        /// <summary>
        /// The quad goes into the next free slot of the batch with the same path, or into a new
        /// batch if no batch has that path.
        /// </summary>
        public void addStaticSprite(Sprite spriteToAdd)
        {
            vertices.Clear();
            indexes.Clear();
            spriteToAdd.getDrawData(vertices, indexes);

            for (int i = 0; i < staticBuffers_.Count; ++i)
            {
                if (spriteToAdd.TexturePath == staticBuffers_[i].texturePath_)
                {
                    // For example, with spriteCount_ 2 this writes vertices 8 to 11 and indexes 12
                    // to 17, and each index is increased by 8.
                    staticBuffers_[i].vertices_[staticBuffers_[i].spriteCount_ * 4] = vertices[0];
                    staticBuffers_[i].vertices_[staticBuffers_[i].spriteCount_ * 4 + 1] = vertices[1];
                    staticBuffers_[i].vertices_[staticBuffers_[i].spriteCount_ * 4 + 2] = vertices[2];
                    staticBuffers_[i].vertices_[staticBuffers_[i].spriteCount_ * 4 + 3] = vertices[3];
                    staticBuffers_[i].indexes_[staticBuffers_[i].spriteCount_ * 6] = indexes[0] + staticBuffers_[i].spriteCount_ * 4;
                    staticBuffers_[i].indexes_[staticBuffers_[i].spriteCount_ * 6 + 1] = indexes[1] + staticBuffers_[i].spriteCount_ * 4;
                    staticBuffers_[i].indexes_[staticBuffers_[i].spriteCount_ * 6 + 2] = indexes[2] + staticBuffers_[i].spriteCount_ * 4;
                    staticBuffers_[i].indexes_[staticBuffers_[i].spriteCount_ * 6 + 3] = indexes[3] + staticBuffers_[i].spriteCount_ * 4;
                    staticBuffers_[i].indexes_[staticBuffers_[i].spriteCount_ * 6 + 4] = indexes[4] + staticBuffers_[i].spriteCount_ * 4;
                    staticBuffers_[i].indexes_[staticBuffers_[i].spriteCount_ * 6 + 5] = indexes[5] + staticBuffers_[i].spriteCount_ * 4;
                    ++staticBuffers_[i].spriteCount_;
                    return;
                }
            }

            // A new batch takes this sprite's path, texture and alpha. Its first quad sits at slot
            // 0, so its indexes need no offset.
            SpriteData sd = new SpriteData();
            sd.texturePath_ = spriteToAdd.TexturePath;
            sd.texture_ = spriteToAdd.Texture;
            sd.alpha_ = spriteToAdd.Alpha;
            sd.vertices_[0] = vertices[0];
            sd.vertices_[1] = vertices[1];
            sd.vertices_[2] = vertices[2];
            sd.vertices_[3] = vertices[3];
            sd.indexes_[0] = indexes[0];
            sd.indexes_[1] = indexes[1];
            sd.indexes_[2] = indexes[2];
            sd.indexes_[3] = indexes[3];
            sd.indexes_[4] = indexes[4];
            sd.indexes_[5] = indexes[5];
            ++sd.spriteCount_;
            staticBuffers_.Add(sd);
        }
    }
}
