// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Content (loads small text placeholders instead of compiled assets).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException()
        {
        }

        public ContentLoadException(string message)
            : base(message)
        {
        }

        public ContentLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Reads the text that follows a model placeholder's tag line: BaseStream holds it as UTF-8.
    /// </summary>
    public sealed class ContentReader : BinaryReader
    {
        /// <summary>
        /// Only BinaryReader's own methods are offered over the placeholder text, whereas XNA's
        /// ContentReader also reads vectors, matrices and nested objects through ReadObject and
        /// similar methods.
        /// </summary>
        private readonly ContentManager mContentManager;
        private readonly string mAssetName;

        internal ContentReader(ContentManager contentManager, Stream input, string assetName)
            : base(input, Encoding.UTF8)
        {
            mContentManager = contentManager;
            mAssetName = assetName;
        }

        public ContentManager ContentManager { get { return mContentManager; } }
        public string AssetName { get { return mAssetName; } }
    }

    public abstract class ContentTypeReader
    {
        private readonly Type mTargetType;

        protected ContentTypeReader(Type targetType)
        {
            mTargetType = targetType;
        }

        public Type TargetType { get { return mTargetType; } }

        protected internal abstract object Read(ContentReader input, object existingInstance);
    }

    public abstract class ContentTypeReader<T> : ContentTypeReader
    {
        protected ContentTypeReader()
            : base(typeof(T))
        {
        }

        protected internal override object Read(ContentReader input, object existingInstance)
        {
            T existing = existingInstance == null ? default(T) : (T)existingInstance;
            return Read(input, existing);
        }

        protected internal abstract T Read(ContentReader input, T existingInstance);
    }

    /// <summary>
    /// Loads "&lt;root&gt;/&lt;asset&gt;.xnb" placeholders (root: RootDirectory under the executable's
    /// folder). The first line names the type:
    ///   Texture2D W H | TextureCube SIZE | SpriteFont CELLWIDTH LINESPACING | Effect | Model
    /// A Model's next lines are "bone NAME PARENTINDEX" (in order, -1 for the root),
    /// "mesh NAME BONEINDEX PARTS", and optionally "tag FULL.READER.TYPE.NAME": every line after
    /// the tag goes to that ContentTypeReader and what it reads becomes Model.Tag.
    /// Asset names may use '\' or '/' and any case. Each asset is loaded once per manager.
    /// </summary>
    public class ContentManager : IDisposable
    {
        private readonly IServiceProvider mServiceProvider;
        private readonly Dictionary<string, object> mLoaded = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly List<IDisposable> mDisposables = new List<IDisposable>();
        private string mRootDirectory = "";

        public ContentManager(IServiceProvider serviceProvider)
            : this(serviceProvider, "")
        {
        }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            if (serviceProvider == null)
                throw new ArgumentNullException("serviceProvider");
            if (rootDirectory == null)
                throw new ArgumentNullException("rootDirectory");
            mServiceProvider = serviceProvider;
            mRootDirectory = rootDirectory;
        }

        public IServiceProvider ServiceProvider { get { return mServiceProvider; } }

        public string RootDirectory
        {
            get { return mRootDirectory; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                lock (mLoaded)
                {
                    if (mLoaded.Count > 0)
                        throw new InvalidOperationException("RootDirectory cannot be changed after content has been loaded.");
                    mRootDirectory = value;
                }
            }
        }

        public virtual T Load<T>(string assetName)
        {
            if (string.IsNullOrEmpty(assetName))
                throw new ArgumentNullException("assetName");
            string key = assetName.Replace('\\', '/');
            object asset;
            lock (mLoaded)
            {
                if (!mLoaded.TryGetValue(key, out asset))
                {
                    asset = ReadAsset(assetName, key);
                    mLoaded.Add(key, asset);
                    IDisposable disposable = asset as IDisposable;
                    if (disposable != null)
                        mDisposables.Add(disposable);
                }
            }
            if (!(asset is T))
                throw new ContentLoadException("Error loading \"" + assetName + "\". File contains " + asset.GetType() + " but trying to load as " + typeof(T) + ".");
            return (T)asset;
        }

        public virtual void Unload()
        {
            lock (mLoaded)
            {
                foreach (IDisposable disposable in mDisposables)
                    disposable.Dispose();
                mDisposables.Clear();
                mLoaded.Clear();
            }
        }

        public void Dispose()
        {
            Unload();
            GC.SuppressFinalize(this);
        }

        private GraphicsDevice Device
        {
            get
            {
                IGraphicsDeviceService service = mServiceProvider.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
                return service == null ? null : service.GraphicsDevice;
            }
        }

        // Finds the placeholder file, matching each folder and the file name without regard to case.
        private string FindFile(string key)
        {
            string path = Path.IsPathRooted(mRootDirectory)
                ? mRootDirectory
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, mRootDirectory);
            List<string> parts = new List<string>();
            parts.AddRange(key.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            parts[parts.Count - 1] = parts[parts.Count - 1] + ".xnb";
            for (int i = 0; i < parts.Count; i++)
            {
                bool last = i == parts.Count - 1;
                string next = Path.Combine(path, parts[i]);
                if (parts[i] == "..")
                {
                    path = next;
                    continue;
                }
                if (last ? File.Exists(next) : Directory.Exists(next))
                {
                    path = next;
                    continue;
                }
                if (!Directory.Exists(path))
                    return null;
                string found = null;
                string[] entries = last ? Directory.GetFiles(path) : Directory.GetDirectories(path);
                foreach (string entry in entries)
                {
                    if (string.Equals(Path.GetFileName(entry), parts[i], StringComparison.OrdinalIgnoreCase))
                    {
                        found = entry;
                        break;
                    }
                }
                if (found == null)
                    return null;
                path = found;
            }
            return path;
        }

        private object ReadAsset(string assetName, string key)
        {
            string file = FindFile(key);
            if (file == null)
                throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.");
            string[] lines = File.ReadAllLines(file, Encoding.UTF8);
            if (lines.Length == 0)
                throw new ContentLoadException("Error loading \"" + assetName + "\". The placeholder is empty.");
            string[] head = Words(lines[0]);
            try
            {
                // Textures, fonts and effects are built from the header numbers alone and hold no
                // pixel, glyph or shader data, whereas XNA reads all of these from the compiled
                // asset.
                switch (head.Length > 0 ? head[0] : "")
                {
                    case "Texture2D":
                        return new Texture2D(Device, Int(head, 1), Int(head, 2));
                    case "TextureCube":
                        return new TextureCube(Device, Int(head, 1), 1, TextureUsage.None, SurfaceFormat.Color);
                    case "SpriteFont":
                        return new SpriteFont(Int(head, 1), Int(head, 2));
                    case "Effect":
                        return new Effect(Device, null, CompilerOptions.None, null);
                    case "Model":
                        return ReadModel(assetName, lines);
                    default:
                        throw new ContentLoadException("Error loading \"" + assetName + "\". Unknown placeholder type \"" + lines[0] + "\".");
                }
            }
            catch (ContentLoadException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ContentLoadException("Error loading \"" + assetName + "\". " + e.Message, e);
            }
        }

        private static string[] Words(string line)
        {
            return line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static int Int(string[] words, int index)
        {
            if (index >= words.Length)
                throw new FormatException("\"" + string.Join(" ", words) + "\" needs " + index + " numbers.");
            return int.Parse(words[index], CultureInfo.InvariantCulture);
        }

        private Model ReadModel(string assetName, string[] lines)
        {
            GraphicsDevice device = Device;
            List<ModelBone> bones = new List<ModelBone>();
            List<int> parents = new List<int>();
            List<string[]> meshLines = new List<string[]>();
            string readerName = null;
            int tagLine = lines.Length;
            for (int i = 1; i < lines.Length; i++)
            {
                string[] w = Words(lines[i]);
                if (w.Length == 0)
                    continue;
                if (w[0] == "bone")
                {
                    // Every bone's transform is the identity matrix here, while XNA's bones carry
                    // the transforms stored in the model.
                    bones.Add(new ModelBone(w[1], bones.Count, Matrix.Identity));
                    parents.Add(Int(w, 2));
                }
                else if (w[0] == "mesh")
                {
                    meshLines.Add(w);
                }
                else if (w[0] == "tag")
                {
                    readerName = w[1];
                    tagLine = i;
                    break;
                }
                else
                {
                    throw new FormatException("Unknown model line \"" + lines[i] + "\".");
                }
            }

            for (int i = 0; i < bones.Count; i++)
            {
                List<ModelBone> children = new List<ModelBone>();
                for (int j = 0; j < bones.Count; j++)
                {
                    if (parents[j] == i)
                        children.Add(bones[j]);
                }
                bones[i].Children = new ModelBoneCollection(children);
                bones[i].Parent = parents[i] >= 0 ? bones[parents[i]] : null;
            }

            List<ModelMesh> meshes = new List<ModelMesh>();
            foreach (string[] w in meshLines)
            {
                int boneIndex = Int(w, 2);
                int partCount = w.Length > 3 ? Int(w, 3) : 1;
                ModelBone parentBone = boneIndex >= 0 && boneIndex < bones.Count ? bones[boneIndex] : null;
                ModelMesh mesh = new ModelMesh(w[1], parentBone,
                    new VertexBuffer(device, 0, BufferUsage.WriteOnly),
                    new IndexBuffer(device, 0, BufferUsage.WriteOnly, IndexElementSize.SixteenBits));
                VertexDeclaration declaration = new VertexDeclaration(device, VertexPositionNormalTexture.VertexElements);
                List<ModelMeshPart> parts = new List<ModelMeshPart>();
                for (int p = 0; p < partCount; p++)
                    parts.Add(new ModelMeshPart(mesh, declaration, VertexPositionNormalTexture.SizeInBytes));
                mesh.MeshParts = new ModelMeshPartCollection(parts);
                // Each part gets its own new BasicEffect, whereas XNA gives parts the effects
                // stored with the model.
                foreach (ModelMeshPart part in parts)
                    part.Effect = new BasicEffect(device, null);
                // The bounding sphere is always radius 1 around the origin, and the buffers above
                // hold no vertices or indices, while XNA loads geometry and bounds from the model.
                mesh.BoundingSphere = new BoundingSphere(Vector3.Zero, 1f);
                meshes.Add(mesh);
            }

            Model model = new Model(bones, meshes);
            if (readerName != null)
            {
                StringBuilder rest = new StringBuilder();
                for (int i = tagLine + 1; i < lines.Length; i++)
                    rest.Append(lines[i]).Append('\n');
                ContentTypeReader reader = MakeReader(readerName);
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(rest.ToString())))
                using (ContentReader input = new ContentReader(this, stream, assetName))
                {
                    model.Tag = reader.Read(input, null);
                }
            }
            return model;
        }

        private static ContentTypeReader MakeReader(string fullName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullName, false);
                if (type != null && typeof(ContentTypeReader).IsAssignableFrom(type))
                    return (ContentTypeReader)Activator.CreateInstance(type, true);
            }
            throw new ContentLoadException("Cannot find ContentTypeReader " + fullName + ".");
        }
    }
}
