/*
 * Moves a level obstacle through a scripted list of translation and rotation steps, and keeps a 2D
 * collision outline of it in step with what is drawn. The constructor reads the outline from a
 * collision mesh and the steps from a per-mesh XML file. update is called each frame: it advances
 * the current step and rebuilds collisionData_ from originalMeshData_ using the current position
 * and yaw. updateMove turns the obstacle's spin into a push vector for a point touching it. draw
 * renders the mesh with the strongest lights, using the same pivot, yaw and position as the
 * outline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using static SpaceTaxi.Game;

namespace SpaceTaxi
{
    public class MovingObstacle
    {
        public enum MOVE_TYPE
        {
            ROTATION,
            TRANSLATION,
            PAUSE
        };        

        /// <summary>
        /// One scripted step. For TRANSLATION, mov is the target position in scaled world units.
        /// For ROTATION, mov is the pivot in unscaled model units, and rotationAmount is the total
        /// yaw in radians at which the step ends. loop sends the sequence back to step 0 once this
        /// step finishes.
        /// </summary>
        private struct Movement
        {
            public MOVE_TYPE moveType;
            public Vector3 mov;
            public float speed;
            public float rotationAmount;
            public bool loop;            
        }

        /// <summary>
        /// Model-to-world factor. The drawn mesh is scaled by it, translation targets are
        /// multiplied by it on load, and pivots are multiplied by it when the collision matrices
        /// are built.
        /// </summary>
        float scale_ = 100.0f;
        ModelMesh graphics_;

        /// <summary>
        /// Outline segments in model space (already scaled by 100) that are never changed after
        /// loading. collisionData_ holds the same segments, at the same indices, moved to the
        /// current pose, so the two lists must stay equal in length.
        /// </summary>
        List<LineSegment> originalMeshData_;
        List<LineSegment> collisionData_;
        public List<LineSegment> CollisionData { get { return collisionData_; } }

        Vector3 pos_;
        Vector3 originalPos_;
        /// <summary>
        /// Yaw about the Z axis, summed over all rotation steps. It is never reset, so each
        /// rotation continues from where the previous one left the obstacle.
        /// </summary>
        float yaw_;
        float prevYaw_;
        /// <summary>
        /// Yaw added during the current rotation step only; it is compared against rotationAmount
        /// to end the step.
        /// </summary>
        float yawTotal_;
        int currentMovement_;

        /// <summary>
        /// Per-frame displacement read by callers. It holds the translation step of the frame, the
        /// doubled push from updateMove during a rotation, or zero once a step completes.
        /// </summary>
        Vector2 movVector_;
        public Vector2 MovVector { get { return movVector_; } }

        /// <summary>
        /// Pivot of the most recent rotation step, kept so the outline and the drawn mesh stay
        /// turned about it after the step ends.
        /// </summary>
        Vector3 rotationPoint_;
        /// <summary>
        /// Only X is set, holding yaw_; draw passes it as the roll angle.
        /// </summary>
        Vector3 rotation_;

        Texture2D texture_;

        List<Movement> movements_;

        /// <summary>
        /// The start position is the collision mesh's bone translation. The texture comes from the
        /// mesh's BasicEffect or, when that has none, from the level's MovableObjects textures
        /// folder. The XML file named after the mesh must exist, and each Movement element's type
        /// must be Translation, Rotation or Pause. Any other type throws, and a missing attribute
        /// or an unparsable number also makes the constructor throw.
        /// </summary>
        public MovingObstacle(Game1 loader, string levelName, ModelMesh mesh, ModelMesh collisionMesh)
        {
            currentMovement_ = 0;
            yaw_ = 0;
            prevYaw_ = 0;

            movVector_ = Vector2.Zero;
            graphics_ = mesh;
            pos_ = collisionMesh.ParentBone.Transform.Translation;
            originalPos_ = pos_;

            movements_ = new List<Movement>();
            originalMeshData_ = new List<LineSegment>();
            collisionData_ = new List<LineSegment>();

            BasicEffect effect = (BasicEffect)mesh.Effects[0];
            if (effect.Texture != null)
            {
                texture_ = effect.Texture;
            }
            else
            {
                texture_ = loader.loadTexture(@"LevelData\" + levelName + @"\MovableObjects\textures\" + mesh.Name);
            }

            loadCollisionLines(collisionMesh);

            // Load the movements from the Xml file
            XmlDocument doc = new XmlDocument();
            doc.Load( @"Content/LevelData/" + levelName + @"/MovableObjects/Movements/" + mesh.Name + ".xml" );

            XmlNodeList animationNode = doc.GetElementsByTagName("Movement");

            for (int i = 0; i < animationNode.Count; i++)
            {
                XmlNode node = animationNode[i];

                string moveType = node.Attributes["type"].Value;

                if (moveType == "Translation")
                {
                    // Targets are multiplied by scale_ here so that update can compare them
                    // directly with pos_.
                    addMovement(MOVE_TYPE.TRANSLATION, new Vector3(float.Parse(node.Attributes["posX"].Value) * scale_, float.Parse(node.Attributes["posY"].Value) * scale_, 0),
                        float.Parse(node.Attributes["speed"].Value), bool.Parse(node.Attributes["loop"].Value), 0);
                }
                else if (moveType == "Rotation")
                {
                    // The pivot stays in model units: the collision matrices multiply it by scale_
                    // themselves, and draw applies it before the model scale.
                    addMovement(MOVE_TYPE.ROTATION, new Vector3(float.Parse(node.Attributes["posX"].Value),
                        float.Parse(node.Attributes["posY"].Value), 0),
                        float.Parse(node.Attributes["speed"].Value), bool.Parse(node.Attributes["loop"].Value),
                        float.Parse(node.Attributes["rotationAmount"].Value));
                }
                else if (moveType == "Pause")
                {
                    
                }
                else
                {
                    throw new SystemException("No movement type specified in movement");
                }
            }            
        }

        /// <summary>
        /// Appends a step to the end of the sequence, and steps run in the order they were added.
        /// movPos is a target or a pivot, depending on the type.
        /// </summary>
        public void addMovement(MOVE_TYPE type, Vector3 movPos, float speed, bool loop, float rotationAmount)
        {
            Movement mov;
            mov.moveType = type;
            mov.mov = movPos;            
            mov.speed = speed;
            mov.loop = loop;
            mov.rotationAmount = rotationAmount;
            movements_.Add(mov);
        }

        /// <summary>
        /// Scratch vector reused by getLights for each light-to-obstacle offset.
        /// </summary>
        Vector3 distLight = new Vector3();
        /// <summary>
        /// Builds the outline from the three edges of every triangle, projected and scaled by 100.
        /// An edge that Game.checkDuplicateLines finds already in the list is removed rather than
        /// added, so edges shared by two triangles cancel out and only the boundary remains. For a
        /// quad made of two triangles, the shared diagonal is added and then removed, leaving four
        /// edges.
        /// </summary>
        private void loadCollisionLines(ModelMesh mesh)
        {
            float scale = 100;

            // Populate original collision data from mesh file
            VertexBuffer vertexBuffer = mesh.VertexBuffer;
            
            // The vertex data is read as raw Vector3s, so each vertex spans VertexStride/12 of
            // them. The lookups below double the index, which takes each vertex to span two
            // Vector3s (a 24-byte stride) with its position first.
            Vector3[] vertices = new Vector3[mesh.MeshParts[0].NumVertices * mesh.MeshParts[0].VertexStride / 12];
            vertexBuffer.GetData<Vector3>(vertices);

            IndexBuffer indexBuffer = mesh.IndexBuffer;

            // Indices are read as 16-bit values, two bytes each.
            short[] indices = new short[mesh.IndexBuffer.SizeInBytes / 2];
            indexBuffer.GetData<short>(indices);

            int numIndices = indices.Length / 3;
            for (int i = 0; i < numIndices; ++i)
            {
                LineSegment ls;
                ls = new LineSegment();

                // Model X becomes outline X and model Z becomes outline Y; the model's Y is
                // dropped.
                ls.a.X = vertices[indices[(i * 3) + 0] * 2].X * scale;
                ls.a.Y = vertices[indices[(i * 3) + 0] * 2].Z * scale;
                ls.b.X = vertices[indices[(i * 3) + 1] * 2].X * scale;
                ls.b.Y = vertices[indices[(i * 3) + 1] * 2].Z * scale;

                int dupIndex = Game.checkDuplicateLines(ls, originalMeshData_);

                if (dupIndex == -1)
                {
                    originalMeshData_.Add(ls);
                    collisionData_.Add(ls);
                }

                else
                {                 
                    // Removing at the same index in both lists keeps them aligned for the
                    // index-by-index rebuilds.
                    originalMeshData_.RemoveAt(dupIndex);
                    collisionData_.RemoveAt(dupIndex);
                }

                //Line 2
                ls.a.X = vertices[indices[(i * 3) + 1] * 2].X * scale;
                ls.a.Y = vertices[indices[(i * 3) + 1] * 2].Z * scale;
                ls.b.X = vertices[indices[(i * 3) + 2] * 2].X * scale;
                ls.b.Y = vertices[indices[(i * 3) + 2] * 2].Z * scale;

                dupIndex = Game.checkDuplicateLines(ls, originalMeshData_);

                if (dupIndex == -1)
                {
                    originalMeshData_.Add(ls);
                    collisionData_.Add(ls);
                }
                else
                {
                    originalMeshData_.RemoveAt(dupIndex);
                    collisionData_.RemoveAt(dupIndex);
                }

                //Line 3
                ls.a.X = vertices[indices[(i * 3) + 2] * 2].X * scale;
                ls.a.Y = vertices[indices[(i * 3) + 2] * 2].Z * scale;
                ls.b.X = vertices[indices[(i * 3) + 0] * 2].X * scale;
                ls.b.Y = vertices[indices[(i * 3) + 0] * 2].Z * scale;

                dupIndex = Game.checkDuplicateLines(ls, originalMeshData_);

                if (dupIndex == -1)
                {
                    originalMeshData_.Add(ls);
                    collisionData_.Add(ls);
                }
                else
                {
                    originalMeshData_.RemoveAt(dupIndex);
                    collisionData_.RemoveAt(dupIndex);
                }
                }
        }

        /// <summary>
        /// Rebuilds the outline for a rotation step. Each model-space segment is moved so the
        /// scaled pivot is at the origin, turned by yaw_ about Z, moved back, then placed at pos_,
        /// with the matrices applied left to right. Example: with pivot (1,0), scale 100, yaw π/2
        /// and pos_ at zero, the point (200,0) goes to (100,0), turns to (0,100), and ends at
        /// (100,100).
        /// </summary>
        void rotateCollisionData(Movement currMove)
        {
            Matrix rot = Matrix.CreateTranslation(-currMove.mov * scale_) * Matrix.CreateFromYawPitchRoll(0, 0, yaw_) * Matrix.CreateTranslation(currMove.mov * scale_) * Matrix.CreateTranslation(pos_);
            for (int i = 0; i < originalMeshData_.Count; ++i)
            {
                LineSegment temp;
                temp.a = Vector2.Transform(originalMeshData_[i].a, rot);
                temp.b = Vector2.Transform(originalMeshData_[i].b, rot);
                collisionData_[i] = temp;
            }
        }

        /// <summary>
        /// The same rebuild as rotateCollisionData, but about rotationPoint_, which update sets
        /// after each rotation step.
        /// </summary>
        void translateCollisionData()
        {
            // Keeps the yaw reached by the last rotation about its pivot, as draw does.
            Matrix trans = Matrix.CreateTranslation(-rotationPoint_ * scale_) * Matrix.CreateFromYawPitchRoll(0, 0, yaw_) * Matrix.CreateTranslation(rotationPoint_ * scale_) * Matrix.CreateTranslation(pos_);
            for (int i = 0; i < originalMeshData_.Count; ++i)
            {
                LineSegment temp;
                temp.a = Vector2.Transform(originalMeshData_[i].a, trans);
                temp.b = Vector2.Transform(originalMeshData_[i].b, trans);
                collisionData_[i] = temp;
            }
        }

        

        /// <summary>
        /// During a rotation step, works out how far a point touching the obstacle would be carried
        /// by the next frame of spin, and stores that distance, doubled, in movVector_. The point
        /// is taken back to model space by inverting the current pose, then placed again with one
        /// more speed of yaw. For other step types, movVector_ keeps whatever update last set.
        /// Example: with pivot and pos_ at the origin, yaw 0, speed 0.1 and point (100,0), the
        /// point moves to about (99.5,9.98), so movVector_ becomes about (-1.0,20.0).
        /// </summary>
        public void updateMove(Vector2 point)
        {
            // if object doesn't move at all, ignore
            if (movements_.Count == 0)
                return;

            Movement currMove = movements_[currentMovement_];

            // If the object rotates, we need to pretend taxi collides too
            if (currMove.moveType == MOVE_TYPE.ROTATION)
            {
                // Rotate point backwards
                Matrix rot = Matrix.CreateTranslation(-pos_) * (Matrix.CreateTranslation(-currMove.mov * scale_) * Matrix.CreateFromYawPitchRoll(0, 0, -yaw_) * Matrix.CreateTranslation(currMove.mov * scale_));
                Vector2 rotatedPoint = Vector2.Transform(point, rot);
                // Rotate point forwards
                rot = Matrix.CreateTranslation(-currMove.mov * scale_) * Matrix.CreateFromYawPitchRoll(0, 0, (yaw_ + currMove.speed)) * Matrix.CreateTranslation(currMove.mov * scale_) * Matrix.CreateTranslation(pos_);
                rotatedPoint = Vector2.Transform(rotatedPoint, rot);

                // Calculate difference between points, that's how much we need to move
                movVector_ = rotatedPoint - point;

                // X2 because thrust speed is slower, this seems to cancel that out fairly well
                movVector_ *= 2;
            }
        }

        /// <summary>
        /// Advances the current step by one frame. A step ends when it reaches its target or its
        /// rotation amount. The index then moves on, wrapping to 0 after the last step or whenever
        /// the finished step has loop set, so a looping step restarts the whole list, not only
        /// itself.
        /// </summary>
        public void update()
        {
            // Resets the outline to the current pose at pos_ every frame. A rotation step
            // overwrites it straight after; a pause keeps it.
            translateCollisionData();

            // Don't do anything if there's no movement!
            if (movements_.Count == 0)
                return;

            Movement currMove = movements_[currentMovement_];

            switch (currMove.moveType)
            {
                case MOVE_TYPE.TRANSLATION:
                    // Each frame moves speed units along the direction to the target. Normalizing
                    // is skipped at zero length so the vector is not divided by zero.
                    movVector_.X = currMove.mov.X - pos_.X;
                    movVector_.Y = currMove.mov.Y - pos_.Y;
                    
                    if (movVector_.LengthSquared() != 0)
                    {
                        movVector_.Normalize();
                    }

                    movVector_ *= currMove.speed;

                    pos_.X += movVector_.X;
                    pos_.Y += movVector_.Y;

                    // Arrival is declared once less than one step remains, and pos_ is left where
                    // it is rather than snapped to the target. Example: with speed 2, target X 100
                    // and pos_.X 97, pos_.X moves to 99; the remaining 1 squared is under 4, so
                    // the step ends.
                    if ((pos_ - currMove.mov).LengthSquared() < movVector_.LengthSquared())
                    {
                        movVector_.X = 0;
                        movVector_.Y = 0;

                        ++currentMovement_;

                        if (currentMovement_ >= movements_.Count || currMove.loop)
                        {
                            currentMovement_ = 0;
                        }
                    }

                    // Rebuilt again after the move so the outline matches the new pos_ in this
                    // frame.
                    translateCollisionData();
                    break;

                case MOVE_TYPE.ROTATION:
                    // yaw_ is advanced before the outline is rebuilt, so collision data reflects
                    // the new angle in this same frame.
                    prevYaw_ = yaw_;
                    yaw_ += currMove.speed;                    
                    yawTotal_ += currMove.speed;
                    rotateCollisionData(currMove);
                    // Stored for translateCollisionData and draw, which keep turning about this
                    // pivot after the step ends.
                    rotationPoint_ = currMove.mov;

                    rotation_ = new Vector3(yaw_, 0, 0);

                    // The sign of rotationAmount picks the direction of the test, so a negative
                    // amount works with a negative speed. Example: speed 0.05 and amount 1.57 end
                    // after 32 frames at 1.6, since 31 frames reach only 1.55.
                    if ((currMove.rotationAmount >= 0 && yawTotal_ >= currMove.rotationAmount) || 
                        (currMove.rotationAmount < 0 && yawTotal_ <= currMove.rotationAmount))
                    {
                        movVector_.X = 0;
                        movVector_.Y = 0;
                        // The next rotation counts its own amount from zero.
                        yawTotal_ = 0;

                        ++currentMovement_;

                        if (currentMovement_ >= movements_.Count || currMove.loop)
                        {
                            currentMovement_ = 0;
                        }
                    }
                    break;

                case MOVE_TYPE.PAUSE:
                    break;
            }
        }

        /// <summary>
        /// Renders the mesh with the shared lightEffect. It fills in up to maxLights lights and the
        /// texture, builds the world matrix, then puts the effect on the first mesh part for this
        /// draw only and restores the previous effect afterwards.
        /// </summary>
        public void draw(List<PointLight> lightList, int maxLights)
        {
            List<PointLight> calcLights = getLights(lightList, maxLights);
            Game1.lightEffect.Parameters["numLights"].SetValue(calcLights.Count);

            for (int i = 0; i < calcLights.Count; i++)
            {
                setLight(calcLights[i], i, calcLights.Count);
            }

            // Create rotation matrix
            Matrix rot = Matrix.CreateFromAxisAngle(new Vector3(1, 0, 0), rotation_.Z) * Matrix.CreateRotationY(rotation_.Y);
                
            Game1.lightEffect.Parameters["myTexture"].SetValue(texture_);

            // Move-rotate-move
            Matrix temp = graphics_.ParentBone.Transform;
            // The rotation about rotationPoint_ happens in model units, before the scale and the
            // move to pos_, which matches the outline's pivot times scale_. rotation_.X (the yaw)
            // is passed as the roll, a turn about Z, the same axis the collision matrices use.
            Matrix world = temp * (Matrix.CreateTranslation(-rotationPoint_) * Matrix.CreateFromYawPitchRoll(rotation_.Z, rotation_.Y, rotation_.X) * Matrix.CreateTranslation(rotationPoint_)) * Matrix.CreateScale(scale_) * Matrix.CreateTranslation(pos_);
            Game1.lightEffect.Parameters["World"].SetValue(world);

            // Draw
            Effect oldEffect = graphics_.MeshParts[0].Effect;
            graphics_.MeshParts[0].Effect = Game1.lightEffect;

            graphics_.Draw();

            graphics_.MeshParts[0].Effect = oldEffect;
        }

        /// <summary>
        /// Returns the input list itself when it already fits within maxLights. Otherwise each
        /// light is scored as RangeValue minus distance times FalloffValue. Lights scoring at least
        /// the maxLights-th highest score are kept, in list order, up to maxLights. Example: scores
        /// 5, 9, 2 and 7 with maxLights 2 sort to 2, 5, 7, 9, so the cutoff is 7 and the lights
        /// scoring 9 and 7 are returned.
        /// </summary>
        private List<PointLight> getLights(List<PointLight> lightList, int maxLights)
        {
            if (maxLights >= lightList.Count)
            {
                return lightList;
            }

            List<PointLight> tempList = new List<PointLight>();
            List<float> intensities = new List<float>();
            float num = 0;

            foreach (PointLight light in lightList)
            {
                distLight.X = pos_.X - light.Position.X;
                distLight.Y = pos_.Y - light.Position.Y;
                distLight.Z = pos_.Z - light.Position.Z;
                float dist = distLight.Length();
                float intensity = light.RangeValue - (dist * light.FalloffValue);
                intensities.Add(intensity);
            }

            intensities.Sort();
            float cutoff = intensities[intensities.Count - maxLights];
            foreach (PointLight light in lightList)
            {
                distLight.X = pos_.X - light.Position.X;
                distLight.Y = pos_.Y - light.Position.Y;
                distLight.Z = pos_.Z - light.Position.Z;
                float dist = distLight.Length();
                float intensity = light.RangeValue - (dist * light.FalloffValue);

                // The count check caps the result when several lights tie at the cutoff.
                if (intensity >= cutoff && num < maxLights)
                {
                    tempList.Add(light);
                    ++num;
                }
            }

            return tempList;
        }

        /// <summary>
        /// Copies one light into element index of the effect's lights array; the structure member
        /// names must match those in the shader. It also sets numLights, to the same value draw has
        /// already set.
        /// </summary>
        private void setLight(PointLight light, int index, int numLights)
        {
            EffectParameter ep = Game1.lightEffect.Parameters["lights"].Elements[index];
            ep.StructureMembers["position"].SetValue(light.Position);
            ep.StructureMembers["range"].SetValue(light.RangeValue);
            ep.StructureMembers["falloff"].SetValue(light.FalloffValue);
            ep.StructureMembers["color"].SetValue(light.Color.ToVector4());


            Game1.lightEffect.Parameters["numLights"].SetValue(numLights);
        }
    }
}
