// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics models (bones and meshes from the placeholder; nothing is drawn).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class ModelBone
    {
        internal ModelBone(string name, int index, Matrix transform)
        {
            Name = name;
            Index = index;
            Transform = transform;
            Children = new ModelBoneCollection(new List<ModelBone>());
        }

        public string Name { get; private set; }
        public int Index { get; private set; }
        public ModelBone Parent { get; internal set; }
        public ModelBoneCollection Children { get; internal set; }
        public Matrix Transform { get; set; }
    }

    public sealed class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> list)
            : base(list)
        {
        }

        public ModelBone this[string boneName]
        {
            get
            {
                ModelBone bone;
                if (!TryGetValue(boneName, out bone))
                    throw new KeyNotFoundException("No bone named " + boneName + ".");
                return bone;
            }
        }

        public bool TryGetValue(string boneName, out ModelBone value)
        {
            foreach (ModelBone bone in this)
            {
                if (bone.Name == boneName)
                {
                    value = bone;
                    return true;
                }
            }
            value = null;
            return false;
        }
    }

    public sealed class ModelMeshPart
    {
        private readonly ModelMesh mMesh;
        private Effect mEffect;

        internal ModelMeshPart(ModelMesh mesh, VertexDeclaration declaration, int vertexStride)
        {
            mMesh = mesh;
            VertexDeclaration = declaration;
            VertexStride = vertexStride;
        }

        /// <summary>
        /// The part's effect; setting it also changes the mesh's Effects list.
        /// </summary>
        public Effect Effect
        {
            get { return mEffect; }
            set
            {
                mEffect = value;
                mMesh.RebuildEffects();
            }
        }

        public int BaseVertex { get; internal set; }
        public int NumVertices { get; internal set; }
        public int PrimitiveCount { get; internal set; }
        public int StartIndex { get; internal set; }
        public int StreamOffset { get; internal set; }
        public int VertexStride { get; private set; }
        public VertexDeclaration VertexDeclaration { get; private set; }
        public object Tag { get; set; }
    }

    public sealed class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> list)
            : base(list)
        {
        }
    }

    public sealed class ModelEffectCollection : ReadOnlyCollection<Effect>
    {
        internal ModelEffectCollection(IList<Effect> list)
            : base(list)
        {
        }
    }

    public sealed class ModelMesh
    {
        private readonly List<Effect> mEffects = new List<Effect>();

        internal ModelMesh(string name, ModelBone parentBone, VertexBuffer vertexBuffer, IndexBuffer indexBuffer)
        {
            Name = name;
            ParentBone = parentBone;
            VertexBuffer = vertexBuffer;
            IndexBuffer = indexBuffer;
            Effects = new ModelEffectCollection(mEffects);
        }

        public string Name { get; private set; }
        public ModelBone ParentBone { get; private set; }
        public BoundingSphere BoundingSphere { get; internal set; }
        public ModelEffectCollection Effects { get; private set; }
        public ModelMeshPartCollection MeshParts { get; internal set; }
        public VertexBuffer VertexBuffer { get; private set; }
        public IndexBuffer IndexBuffer { get; private set; }
        public object Tag { get; set; }

        // Effects holds each distinct part effect once, in part order.
        internal void RebuildEffects()
        {
            mEffects.Clear();
            if (MeshParts == null)
                return;
            foreach (ModelMeshPart part in MeshParts)
            {
                if (part.Effect != null && !mEffects.Contains(part.Effect))
                    mEffects.Add(part.Effect);
            }
        }

        public void Draw()
        {
            Draw(SaveStateMode.None);
        }

        /// <summary>
        /// This stub draws nothing. XNA renders each part of the mesh with its effect.
        /// </summary>
        public void Draw(SaveStateMode saveStateMode)
        {
        }
    }

    public sealed class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> list)
            : base(list)
        {
        }

        public ModelMesh this[string meshName]
        {
            get
            {
                ModelMesh mesh;
                if (!TryGetValue(meshName, out mesh))
                    throw new KeyNotFoundException("No mesh named " + meshName + ".");
                return mesh;
            }
        }

        public bool TryGetValue(string meshName, out ModelMesh value)
        {
            foreach (ModelMesh mesh in this)
            {
                if (mesh.Name == meshName)
                {
                    value = mesh;
                    return true;
                }
            }
            value = null;
            return false;
        }
    }

    /// <summary>
    /// A model: bones (each with a parent-relative transform), meshes with their parts, and a
    /// Tag made by the placeholder's content reader.
    /// </summary>
    public sealed class Model
    {
        internal Model(List<ModelBone> bones, List<ModelMesh> meshes)
        {
            Bones = new ModelBoneCollection(bones);
            Meshes = new ModelMeshCollection(meshes);
            Root = bones.Count > 0 ? bones[0] : null;
        }

        public ModelBoneCollection Bones { get; private set; }
        public ModelMeshCollection Meshes { get; private set; }
        public ModelBone Root { get; private set; }
        public object Tag { get; set; }

        public void CopyBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            if (destinationBoneTransforms == null)
                throw new ArgumentNullException("destinationBoneTransforms");
            if (destinationBoneTransforms.Length < Bones.Count)
                throw new ArgumentOutOfRangeException("destinationBoneTransforms");
            for (int i = 0; i < Bones.Count; i++)
                destinationBoneTransforms[i] = Bones[i].Transform;
        }

        public void CopyBoneTransformsFrom(Matrix[] sourceBoneTransforms)
        {
            if (sourceBoneTransforms == null)
                throw new ArgumentNullException("sourceBoneTransforms");
            if (sourceBoneTransforms.Length < Bones.Count)
                throw new ArgumentOutOfRangeException("sourceBoneTransforms");
            for (int i = 0; i < Bones.Count; i++)
                Bones[i].Transform = sourceBoneTransforms[i];
        }

        /// <summary>
        /// Each bone's transform times its parent's absolute transform (bones come parents first).
        /// </summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            if (destinationBoneTransforms == null)
                throw new ArgumentNullException("destinationBoneTransforms");
            if (destinationBoneTransforms.Length < Bones.Count)
                throw new ArgumentOutOfRangeException("destinationBoneTransforms");
            for (int i = 0; i < Bones.Count; i++)
            {
                ModelBone bone = Bones[i];
                if (bone.Parent == null)
                    destinationBoneTransforms[i] = bone.Transform;
                else
                    destinationBoneTransforms[i] = Matrix.Multiply(bone.Transform, destinationBoneTransforms[bone.Parent.Index]);
            }
        }

        public void Draw(Matrix world, Matrix view, Matrix projection)
        {
        }
    }
}
