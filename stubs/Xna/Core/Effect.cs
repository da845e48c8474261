// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics effects (parameters and techniques are kept; nothing is drawn).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class EffectPool : IDisposable
    {
        /// <summary>
        /// Does nothing here, so effects made with one pool share no parameters, unlike XNA, where
        /// a pool shares the parameters marked shared.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// An effect answers for any technique or parameter name: a name is made on first use and
    /// keeps what is set on it.
    /// </summary>
    public class Effect : GraphicsResource
    {
        private readonly EffectParameterCollection mParameters = new EffectParameterCollection();
        private readonly EffectTechniqueCollection mTechniques;
        private EffectTechnique mCurrentTechnique;

        internal Effect(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
            mTechniques = new EffectTechniqueCollection(this);
        }

        /// <summary>
        /// The byte code, compiler options and pool are all ignored, so the effect starts with no
        /// parameters or techniques; XNA builds them from the compiled effectCode.
        /// </summary>
        public Effect(GraphicsDevice graphicsDevice, byte[] effectCode, CompilerOptions options, EffectPool pool)
            : this(graphicsDevice)
        {
        }

        protected Effect(GraphicsDevice graphicsDevice, Effect cloneSource)
            : this(graphicsDevice)
        {
            foreach (EffectParameter p in cloneSource.mParameters)
                mParameters[p.Name].CopyFrom(p);
            foreach (EffectTechnique t in cloneSource.mTechniques)
            {
                EffectTechnique made = mTechniques[t.Name];
            }
            if (cloneSource.mCurrentTechnique != null)
                mCurrentTechnique = mTechniques[cloneSource.mCurrentTechnique.Name];
        }

        public EffectParameterCollection Parameters { get { return mParameters; } }
        public EffectTechniqueCollection Techniques { get { return mTechniques; } }
        /// <summary>
        /// Always null here, even when a pool was passed to the constructor.
        /// </summary>
        public EffectPool EffectPool { get { return null; } }
        public string Creator { get { return ""; } }

        /// <summary>
        /// The technique in use; by default the first one (one named "Default" is made when the
        /// effect has none yet).
        /// </summary>
        public EffectTechnique CurrentTechnique
        {
            get
            {
                if (mCurrentTechnique == null)
                    mCurrentTechnique = mTechniques.Count > 0 ? mTechniques[0] : mTechniques["Default"];
                return mCurrentTechnique;
            }
            set { mCurrentTechnique = value; }
        }

        public bool IsActive { get; private set; }

        public void Begin()
        {
            Begin(SaveStateMode.None);
        }

        /// <summary>
        /// saveStateMode is ignored and no device state is saved or restored; only IsActive
        /// changes.
        /// </summary>
        public void Begin(SaveStateMode saveStateMode)
        {
            IsActive = true;
        }

        public void End()
        {
            IsActive = false;
        }

        /// <summary>
        /// Does nothing here, while in XNA it sends parameter values changed inside a pass to the
        /// device.
        /// </summary>
        public void CommitChanges()
        {
        }

        public virtual Effect Clone(GraphicsDevice device)
        {
            return new Effect(device, this);
        }
    }

    public sealed class EffectParameterCollection : IEnumerable<EffectParameter>
    {
        private readonly List<EffectParameter> mList = new List<EffectParameter>();
        private readonly Dictionary<string, EffectParameter> mByName = new Dictionary<string, EffectParameter>();

        internal EffectParameterCollection()
        {
        }

        public int Count { get { lock (mList) { return mList.Count; } } }

        public EffectParameter this[int index] { get { lock (mList) { return mList[index]; } } }

        /// <summary>
        /// A name not seen yet adds a new parameter here, where XNA returns null for a name the
        /// shader does not declare.
        /// </summary>
        public EffectParameter this[string name]
        {
            get
            {
                lock (mList)
                {
                    EffectParameter p;
                    if (!mByName.TryGetValue(name, out p))
                    {
                        p = new EffectParameter(name);
                        mByName.Add(name, p);
                        mList.Add(p);
                    }
                    return p;
                }
            }
        }

        /// <summary>
        /// Every Semantic is empty in this stub, so a non-empty semantic never matches and an empty
        /// one gives the first parameter, if there is one.
        /// </summary>
        public EffectParameter GetParameterBySemantic(string semantic)
        {
            lock (mList)
            {
                foreach (EffectParameter p in mList)
                {
                    if (p.Semantic == semantic)
                        return p;
                }
            }
            return null;
        }

        public IEnumerator<EffectParameter> GetEnumerator()
        {
            lock (mList)
            {
                return new List<EffectParameter>(mList).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A parameter keeps the last value set; the GetValue methods return it (or the type's
    /// default when nothing of that kind was set).
    /// </summary>
    public sealed class EffectParameter
    {
        private object mValue;

        internal EffectParameter(string name)
        {
            Name = name;
            Semantic = "";
        }

        public string Name { get; private set; }
        public string Semantic { get; private set; }

        internal void CopyFrom(EffectParameter other)
        {
            mValue = other.mValue;
        }

        /// <summary>
        /// A stored value of another type gives the type's default here, while XNA throws
        /// InvalidCastException on a type mismatch.
        /// </summary>
        private T Get<T>()
        {
            return mValue is T ? (T)mValue : default(T);
        }

        public void SetValue(bool value) { mValue = value; }
        public void SetValue(bool[] value) { mValue = Copy(value); }
        public void SetValue(int value) { mValue = value; }
        public void SetValue(int[] value) { mValue = Copy(value); }
        public void SetValue(float value) { mValue = value; }
        public void SetValue(float[] value) { mValue = Copy(value); }
        public void SetValue(string value) { mValue = value; }
        public void SetValue(Vector2 value) { mValue = value; }
        public void SetValue(Vector2[] value) { mValue = Copy(value); }
        public void SetValue(Vector3 value) { mValue = value; }
        public void SetValue(Vector3[] value) { mValue = Copy(value); }
        public void SetValue(Vector4 value) { mValue = value; }
        public void SetValue(Vector4[] value) { mValue = Copy(value); }
        public void SetValue(Quaternion value) { mValue = value; }
        public void SetValue(Quaternion[] value) { mValue = Copy(value); }
        public void SetValue(Matrix value) { mValue = value; }
        public void SetValue(Matrix[] value) { mValue = Copy(value); }
        public void SetValue(Texture value) { mValue = value; }

        public void SetValueTranspose(Matrix value) { mValue = Matrix.Transpose(value); }

        private static T[] Copy<T>(T[] value)
        {
            return value == null ? null : (T[])value.Clone();
        }

        public bool GetValueBoolean() { return Get<bool>(); }
        public int GetValueInt32() { return Get<int>(); }
        public float GetValueSingle() { return Get<float>(); }
        public string GetValueString() { return Get<string>(); }
        public Vector2 GetValueVector2() { return Get<Vector2>(); }
        public Vector3 GetValueVector3() { return Get<Vector3>(); }
        public Vector4 GetValueVector4() { return Get<Vector4>(); }
        public Quaternion GetValueQuaternion() { return Get<Quaternion>(); }
        public Matrix GetValueMatrix() { return Get<Matrix>(); }
        public Texture2D GetValueTexture2D() { return Get<Texture2D>(); }
        public TextureCube GetValueTextureCube() { return Get<TextureCube>(); }

        public Matrix[] GetValueMatrixArray(int count) { return Take(Get<Matrix[]>(), count); }
        public Vector4[] GetValueVector4Array(int count) { return Take(Get<Vector4[]>(), count); }
        public Vector3[] GetValueVector3Array(int count) { return Take(Get<Vector3[]>(), count); }
        public Vector2[] GetValueVector2Array(int count) { return Take(Get<Vector2[]>(), count); }
        public float[] GetValueSingleArray(int count) { return Take(Get<float[]>(), count); }
        public int[] GetValueInt32Array(int count) { return Take(Get<int[]>(), count); }
        public bool[] GetValueBooleanArray(int count) { return Take(Get<bool[]>(), count); }

        private static T[] Take<T>(T[] value, int count)
        {
            T[] result = new T[count];
            if (value != null)
                Array.Copy(value, result, Math.Min(count, value.Length));
            return result;
        }
    }

    public sealed class EffectTechniqueCollection : IEnumerable<EffectTechnique>
    {
        private readonly Effect mEffect;
        private readonly List<EffectTechnique> mList = new List<EffectTechnique>();

        internal EffectTechniqueCollection(Effect effect)
        {
            mEffect = effect;
        }

        public int Count { get { lock (mList) { return mList.Count; } } }

        public EffectTechnique this[int index] { get { lock (mList) { return mList[index]; } } }

        /// <summary>
        /// An unknown name adds a new technique here, whereas XNA returns null for it.
        /// </summary>
        public EffectTechnique this[string name]
        {
            get
            {
                lock (mList)
                {
                    foreach (EffectTechnique t in mList)
                    {
                        if (t.Name == name)
                            return t;
                    }
                    EffectTechnique made = new EffectTechnique(mEffect, name);
                    mList.Add(made);
                    return made;
                }
            }
        }

        public IEnumerator<EffectTechnique> GetEnumerator()
        {
            lock (mList)
            {
                return new List<EffectTechnique>(mList).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class EffectTechnique
    {
        private readonly EffectPassCollection mPasses;

        internal EffectTechnique(Effect effect, string name)
        {
            Name = name;
            mPasses = new EffectPassCollection(this);
        }

        public string Name { get; private set; }
        public EffectPassCollection Passes { get { return mPasses; } }

        /// <summary>
        /// Always true here, while XNA checks whether the device can run the technique.
        /// </summary>
        public bool Validate()
        {
            return true;
        }
    }

    /// <summary>
    /// A technique's passes: one pass, "P0", to start; another is made when a new name is asked for.
    /// </summary>
    public sealed class EffectPassCollection : IEnumerable<EffectPass>
    {
        private readonly List<EffectPass> mList = new List<EffectPass>();

        /// <summary>
        /// Every technique starts with the single pass P0 whatever the effect declares, and the
        /// technique argument is not used.
        /// </summary>
        internal EffectPassCollection(EffectTechnique technique)
        {
            mList.Add(new EffectPass("P0"));
        }

        public int Count { get { lock (mList) { return mList.Count; } } }

        public EffectPass this[int index] { get { lock (mList) { return mList[index]; } } }

        /// <summary>
        /// An unknown name adds a new pass here, whereas XNA returns null for it.
        /// </summary>
        public EffectPass this[string name]
        {
            get
            {
                lock (mList)
                {
                    foreach (EffectPass p in mList)
                    {
                        if (p.Name == name)
                            return p;
                    }
                    EffectPass made = new EffectPass(name);
                    mList.Add(made);
                    return made;
                }
            }
        }

        public IEnumerator<EffectPass> GetEnumerator()
        {
            lock (mList)
            {
                return new List<EffectPass>(mList).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class EffectPass
    {
        internal EffectPass(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Begin and End do nothing here, while XNA's pass Begin sets the pass's shaders and render
        /// states on the device.
        /// </summary>
        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    public sealed class BasicDirectionalLight
    {
        internal BasicDirectionalLight()
        {
            Direction = new Vector3(0f, 0f, -1f);
            DiffuseColor = Vector3.One;
        }

        public bool Enabled { get; set; }
        public Vector3 Direction { get; set; }
        public Vector3 DiffuseColor { get; set; }
        public Vector3 SpecularColor { get; set; }
    }

    /// <summary>
    /// The fixed-function effect: its settings are kept (World, View, Projection, Texture,
    /// colours, lights, fog).
    /// </summary>
    public class BasicEffect : Effect
    {
        /// <summary>
        /// effectPool is ignored.
        /// </summary>
        public BasicEffect(GraphicsDevice device, EffectPool effectPool)
            : base(device)
        {
            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
            DiffuseColor = Vector3.One;
            SpecularColor = Vector3.One;
            SpecularPower = 16f;
            Alpha = 1f;
            FogEnd = 1f;
            DirectionalLight0 = new BasicDirectionalLight();
            DirectionalLight1 = new BasicDirectionalLight();
            DirectionalLight2 = new BasicDirectionalLight();
            DirectionalLight0.Enabled = true;
            CurrentTechnique = Techniques["BasicEffect"];
        }

        /// <summary>
        /// These settings are plain properties that never appear in Parameters, while XNA's
        /// BasicEffect keeps them in its effect parameters.
        /// </summary>
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Texture2D Texture { get; set; }
        public bool TextureEnabled { get; set; }
        public bool VertexColorEnabled { get; set; }
        public bool LightingEnabled { get; set; }
        public bool PreferPerPixelLighting { get; set; }
        public Vector3 DiffuseColor { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        public Vector3 EmissiveColor { get; set; }
        public Vector3 SpecularColor { get; set; }
        public float SpecularPower { get; set; }
        public float Alpha { get; set; }
        public bool FogEnabled { get; set; }
        public Vector3 FogColor { get; set; }
        public float FogStart { get; set; }
        public float FogEnd { get; set; }
        public BasicDirectionalLight DirectionalLight0 { get; private set; }
        public BasicDirectionalLight DirectionalLight1 { get; private set; }
        public BasicDirectionalLight DirectionalLight2 { get; private set; }

        /// <summary>
        /// XNA's standard three-light rig.
        /// </summary>
        public void EnableDefaultLighting()
        {
            LightingEnabled = true;
            AmbientLightColor = new Vector3(0.05333332f, 0.09882354f, 0.1819608f);
            DirectionalLight0.Direction = new Vector3(-0.5265408f, -0.5735765f, -0.6275069f);
            DirectionalLight0.DiffuseColor = new Vector3(1f, 0.9607844f, 0.8078432f);
            DirectionalLight0.SpecularColor = new Vector3(1f, 0.9607844f, 0.8078432f);
            DirectionalLight0.Enabled = true;
            DirectionalLight1.Direction = new Vector3(0.7198464f, 0.3420201f, 0.6040227f);
            DirectionalLight1.DiffuseColor = new Vector3(0.9647059f, 0.7607844f, 0.4078432f);
            DirectionalLight1.SpecularColor = Vector3.Zero;
            DirectionalLight1.Enabled = true;
            DirectionalLight2.Direction = new Vector3(0.4545195f, -0.7660444f, 0.4545195f);
            DirectionalLight2.DiffuseColor = new Vector3(0.3231373f, 0.3607844f, 0.3937255f);
            DirectionalLight2.SpecularColor = new Vector3(0.3231373f, 0.3607844f, 0.3937255f);
            DirectionalLight2.Enabled = true;
        }

        public override Effect Clone(GraphicsDevice device)
        {
            // The three directional lights and the entries in Parameters are not copied, so the
            // clone has the constructor's lights and no parameters, whereas XNA's clone keeps all
            // of the effect's state.
            BasicEffect e = new BasicEffect(device, null);
            e.World = World;
            e.View = View;
            e.Projection = Projection;
            e.Texture = Texture;
            e.TextureEnabled = TextureEnabled;
            e.VertexColorEnabled = VertexColorEnabled;
            e.LightingEnabled = LightingEnabled;
            e.PreferPerPixelLighting = PreferPerPixelLighting;
            e.DiffuseColor = DiffuseColor;
            e.AmbientLightColor = AmbientLightColor;
            e.EmissiveColor = EmissiveColor;
            e.SpecularColor = SpecularColor;
            e.SpecularPower = SpecularPower;
            e.Alpha = Alpha;
            e.FogEnabled = FogEnabled;
            e.FogColor = FogColor;
            e.FogStart = FogStart;
            e.FogEnd = FogEnd;
            return e;
        }
    }
}
