using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceTaxi
{
    /// <summary>
    /// GraphicalObject.cs
    /// 
    /// Purpose: Class to hold information about 3d objects, like their model, position, lights, and targets. 
    /// </summary>
    public class GraphicalObject
    {
        /// <summary>
        /// Neither constant is read by the code here.
        /// </summary>
        private const int EXPERIENCE_RANGE = 1200;
        private const int lightMapCycles = 180;

        /// <summary>
        /// Contains a specific light effect to draw glow my map on the graphical object
        /// </summary>
        protected Effect lightEffect_ = null;

        /// <summary>
        /// Default texture if one is not declared (error textures)
        /// </summary>
        protected static Texture2D defaultTexture_ = null;

        /// <summary>
        /// Contains the texture files of all the meshes
        /// </summary>
        protected List<Texture2D> textures_ = null;

        /// <summary>
        /// Contains lightmaps for cycled effects.
        /// </summary>
        protected Texture2D lightMap1_ = null;
        protected Texture2D lightMap2_ = null;
        protected Texture2D lightMap3_ = null;
        protected Texture2D lightMap4_ = null;
        protected Texture2D lightMap5_ = null;
        protected Texture2D lightMap6_ = null;
        protected Texture2D lightMap7_ = null;
        protected Texture2D lightMap8_ = null;
        protected Texture2D lightMap9_ = null;
        protected Texture2D lightMap10_  = null;

        /// <summary>
        /// Null lightmap to use if no lightmap has been passed in.
        /// </summary>
        static private Texture2D nullLightMap_ = null;

        protected int[] lightMaps_ = null;

        /// <summary>
        /// An assosicated rotation modifier with an object
        /// </summary>
        protected float rotationMod_ = 0.0f;

        /// <summary>
        /// Main Model that the graphical object represents
        /// </summary>
        protected Model model_ = null;

        /// <summary>
        /// Position of the model in 3d space. 
        /// </summary>
        protected Vector3 position_ = Vector3.Zero;

        /// <summary>
        /// Rotation of the model in 3d space
        /// </summary>
        protected Vector3 rotation_ = Vector3.Zero;

        /// <summary>
        /// The point that the model rotates about. Helpful for bank turning POV shots
        /// to make rotation smooth and synced with movement
        /// </summary>
        protected Vector3 rotationPoint_ = Vector3.Zero;

        /// <summary>
        /// Represents the rotation of the model as a quarterion
        /// </summary>
        protected Quaternion rotationQuat_ = Quaternion.Identity;

        /// <summary>
        /// Scale of the model in 3d space
        /// </summary>
        protected float scale_ = 1.0f;

        /// <summary>
        /// Maximum health of the graphical object
        /// </summary>
        protected float maxHealth_;

        /// <summary>
        /// Maximum shields of the graphical object
        /// </summary>
        protected float maxShields_;

        /// <summary>
        /// Vector to hold the vector of a single lighting
        /// </summary>
        protected Vector3 distLight_ = Vector3.Zero;

        /// <summary>
        /// List of GraphicalObjects that this object can target in 3D space.
        /// </summary>
        protected List<GraphicalObject> targets_ = new  List<GraphicalObject>();
        protected List<GraphicalObject> friendlyTargets_ = new List<GraphicalObject>();

        /// <summary>
        /// if the object not is alive or not
        /// </summary>
        protected bool alive_ = true;

        /// <summary>
        /// current health
        /// </summary>
        protected float health_ = 1.0f;

        /// <summary>
        /// Deterimnes if the object is dead
        /// </summary>
        protected bool dead_ = false;

        /// <summary>
        /// Current shields
        /// </summary>
        protected float shield_ = 1.0f;

        /// <summary>
        /// Handles team of graphical object
        /// </summary>
        protected int team_ = 0;

        protected int experienceValue_ = 0;

        protected int moneyValue_ = 10;

        public bool dead
        {
            get { return dead_; }
            set { dead_ = value; }
        }

        public Texture2D lightMap1
        {
            set { lightMap1_ = value; }
        }
        static public void initDefaultTexture(Texture2D texture)
        {
            defaultTexture_ = texture;
        }

        static public void setNullLightmap(Texture2D lightMap)
        {
            nullLightMap_ = lightMap;
        }

        public Model getModel()
        {
            return model_;
        }

        /// <summary>
        /// The textures are rebuilt whenever the model changes, which keeps textures_ aligned with
        /// the new mesh list.
        /// </summary>
        public void setModel(Model model)
        {
            model_ = model;
            loadTextures();
        }

        public List<GraphicalObject> friendlyTargets
        {
            get { return friendlyTargets_; }
            set { friendlyTargets_ = value; }
        }

        public List<GraphicalObject> targets
        {
            get { return targets_; }
            set { targets_ = value; }
        }

        public Vector3 position
        {
            get { return position_; }
            set { position_ = value; }
        }

        public Vector3 RotationPoint
        {
            get { return rotationPoint_; }
            set { rotationPoint_ = value; }
        }

        public Vector3 getRotation()
        {
            return rotation_;
        }

        public void setRotation(Vector3 rotation)
        {
            rotation_ = rotation;
        }

        public float scale
        {
            get { return scale_; }
            set { scale_ = value; }
        }

        public float health
        {
            get { return health_; }
            set { health_ = value; }
        }

        public float shields
        {
            get { return shield_; }
            set
            {
                // Values above maxShields_ are clamped, but no lower bound is applied.
                if (value > maxShields_)
                    shield_ = maxShields_;
                else
                    shield_ = value;
            }
        }

        public bool alive
        {
            get { return alive_; }
            set { alive_ = value; }
        }

        public List<Texture2D> Textures
        {
            get { return textures_; }
            set { textures_ = value; }
        }

        public Effect lightEffect
        {
            get { return lightEffect_; }
            set { lightEffect_ = value; }
        }
 
        //Empty constructor
        public GraphicalObject()
        {
        }

        //Standard Constructor - Requires a lighteffect to setup draw() and a position where the graphical objec should be
        public GraphicalObject(Effect lightEffect, Vector3 position)
        {
            lightEffect_ = lightEffect;
            position_ = position;
        }

        public void load(string contentFile)
        {
        }

        public void loadTextures()
        {
            textures_ = new List<Texture2D>();

            // Builds one texture per mesh, in mesh order, from the first effect of each mesh. A
            // mesh with no texture gets the shared default, so draw always has an entry to bind.
            for (int i = 0; i < model_.Meshes.Count; i++)
            {
                BasicEffect currentEffect = (BasicEffect)model_.Meshes[i].Effects[0];
                if (currentEffect.Texture == null)
                {
                    textures_.Add(defaultTexture_);
                }
                else
                {
                    textures_.Add(currentEffect.Texture);
                }
            }
        }
        
        /// <summary>
        /// Main method that draws the graphicla object on the screen. Will pass in a list of poitn lights and the maximum number of lights 
        /// this object can accept. 
        /// </summary>
        public void draw(List<PointLight> lightList, int maxLights)
        {

            //See if graphical obhec has a lightmap to blend.
            if (lightMap1_ == null)
            {
                //If no, use null filter
                lightEffect_.Parameters["lightMap1"].SetValue(nullLightMap_);
            }
            else lightEffect_.Parameters["lightMap1"].SetValue(lightMap1_);

            //Get the point lights for this object 
            List<PointLight> lights = getLights(lightList, maxLights);

            // The shader gets a light array indexed 0..count-1 plus numLights. maxLights must not
            // exceed the array length declared in the effect. numLights is set here too, so an
            // empty list does not keep the last object's count.
            lightEffect_.Parameters["numLights"].SetValue(lights.Count);
            for (int i = 0; i < lights.Count; i++)
            {
                setLight(lights[i], i, lights.Count);
            }

            for (int i = 0; i < model_.Meshes.Count; i++)
            {
                ModelMesh mesh = model_.Meshes[i];


                // textures_ is indexed per mesh, so it must have been built by loadTextures for
                // this same model, or the index can run past the list.
                lightEffect_.Parameters["myTexture"].SetValue(textures_[i]);

                Matrix transformMat = mesh.ParentBone.Transform;

                // The mesh is first shifted so rotationPoint_ sits at the origin, rotated there,
                // then shifted back, so it turns about that point instead of the model origin.
                // Scale and world position come last, so the rotation point is given in unscaled
                // model space.
                Matrix m = Matrix.CreateTranslation(-rotationPoint_) * Matrix.CreateFromYawPitchRoll(rotation_.Z, rotation_.Y, -rotation_.X) * transformMat *
                    Matrix.CreateTranslation(rotationPoint_) * Matrix.CreateScale(scale_) *
                    Matrix.CreateTranslation(position_);

                lightEffect_.Parameters["World"].SetValue(m);

                //Draw the model
                Effect holdEffect = model_.Meshes[i].MeshParts[0].Effect;
                model_.Meshes[i].MeshParts[0].Effect = lightEffect_;
                model_.Meshes[i].Draw();
                model_.Meshes[i].MeshParts[0].Effect = holdEffect;
            }
                     
        }

        /// <summary>
        /// Method to select the max number of lights graphical objects recieve. Can take lights away if the object is far away. If no 
        /// lights need to be taken away it will return all of them without doing any math
        /// </summary>
        private List<PointLight> getLights(List<PointLight> lightList, int maxLights)
        {
            // When there are fewer lights than maxLights the caller's own list comes back, not a
            // copy. When the counts are equal, the ranking below still runs.
            if (maxLights > lightList.Count)
            {
                return lightList;
            }
            else
            {
                List<PointLight> lights = new List<PointLight>();
                List<float> lightStrength = new List<float>();
                float m = 0;

                foreach (PointLight light in lightList)
                {
                    distLight_.X = position_.X - light.Position.X;
                    distLight_.Y = position_.Y - light.Position.Y;
                    distLight_.Z = position_.Z - light.Position.Z;

                    float mag = distLight_.Length();
                    // Strength falls linearly with distance: range 20, falloff 2 at distance 6
                    // gives 20 - 12 = 8. The value can go negative, and it still competes in the
                    // ranking.
                    float effectOnObject = light.RangeValue - mag * light.FalloffValue;
                    lightStrength.Add(effectOnObject);
                }
                lightStrength.Sort();

                // After the ascending sort this is the weakest strength that still makes the top
                // maxLights. With strengths [1, 3, 5, 8] and maxLights 2, compare is 5.
                float compare = lightStrength[lightStrength.Count - maxLights];

                foreach (PointLight light in lightList)
                {
                    distLight_.X = position_.X - light.Position.X;
                    distLight_.Y = position_.Y - light.Position.Y;
                    distLight_.Z = position_.Z - light.Position.Z;

                    float mag = distLight_.Length();
                    float effectOnObject = light.RangeValue - mag * light.FalloffValue;
                    // Ties at the cutoff can put more than maxLights lights over the threshold, so
                    // m caps the count. When that happens, the first lights in list order win.
                    if (effectOnObject >= compare && m < maxLights)
                    {
                        lights.Add(light);
                        m++;
                    }
                }


                return lights;
            }
        }

        //Helper method to pass information to the shader about point lights
        private void setLight(PointLight light, int index, int numLights)
        {
            EffectParameter lightParam = lightEffect_.Parameters["lights"].Elements[index];
            lightParam.StructureMembers["position"].SetValue(light.Position);
            lightParam.StructureMembers["range"].SetValue(light.RangeValue);
            lightParam.StructureMembers["falloff"].SetValue(light.FalloffValue);
            lightParam.StructureMembers["color"].SetValue(light.Color.ToVector4());

            // numLights is rewritten on every call with the same value; only the last write
            // matters.
            lightEffect_.Parameters["numLights"].SetValue(numLights);
        }
    }
}
