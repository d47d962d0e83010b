// Stand-ins for XNA Framework 3.1's effects: a parameter made on first use by name keeps the last
// value set (its elements and structure members likewise); techniques are indexable, each with one
// pass; nothing is drawn.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Effect
    {
        internal Effect()
        {
            Parameters = new EffectParameterCollection();
            // Every effect gets three techniques of one pass each, whatever the asset, while XNA
            // takes an effect's techniques from its compiled shader.
            Techniques = new List<EffectTechnique> { new EffectTechnique(), new EffectTechnique(), new EffectTechnique() };
            CurrentTechnique = Techniques[0];
        }

        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }

        /// <summary>The game's sprite shader picks techniques 0 to 2.</summary>
        public List<EffectTechnique> Techniques { get; private set; }

        public void Begin() { }
        public void End() { }
    }

    public class EffectPool { }

    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device, EffectPool pool) { }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public bool TextureEnabled { get; set; }
        public Texture2D Texture { get; set; }
        public Vector3 AmbientLightColor { get; set; }

        public void EnableDefaultLighting() { }
    }

    public class EffectTechnique
    {
        internal EffectTechnique() { Passes = new List<EffectPass> { new EffectPass() }; }

        public List<EffectPass> Passes { get; private set; }
    }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    public class EffectParameter
    {
        public EffectParameter()
        {
            Elements = new EffectParameterCollection();
            StructureMembers = new EffectParameterCollection();
        }

        public object Value { get; private set; }
        public EffectParameterCollection Elements { get; private set; }
        public EffectParameterCollection StructureMembers { get; private set; }

        public void SetValue(object value) { Value = value; }
    }

    public class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> parameters_ = new Dictionary<string, EffectParameter>();

        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                // An unknown name makes a new parameter here, while XNA's collection returns null
                // for a name the effect does not declare.
                if (!parameters_.TryGetValue(name, out parameter))
                    parameters_[name] = parameter = new EffectParameter();
                return parameter;
            }
        }

        public EffectParameter this[int index] { get { return this[index.ToString()]; } }
    }
}
