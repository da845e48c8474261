// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics device and resources (no picture is drawn).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class GraphicsResource : IDisposable
    {
        private GraphicsDevice mDevice;
        private bool mIsDisposed;

        public event EventHandler Disposing;

        /// <summary>
        /// A null device is accepted here, so nothing fails for a resource built without one; XNA's
        /// resource constructors throw ArgumentNullException for a null device.
        /// </summary>
        internal GraphicsResource(GraphicsDevice graphicsDevice)
        {
            mDevice = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice { get { return mDevice; } internal set { mDevice = value; } }
        public bool IsDisposed { get { return mIsDisposed; } }
        public string Name { get; set; }
        public object Tag { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (mIsDisposed)
                return;
            if (disposing && Disposing != null)
                Disposing(this, EventArgs.Empty);
            mIsDisposed = true;
        }
    }

    /// <summary>
    /// Bytes kept for a texture or buffer: SetData writes elements of any plain struct type,
    /// GetData reads them back (zeros where nothing was written).
    /// </summary>
    internal sealed class DataStore
    {
        private byte[] mBytes;

        internal DataStore(int sizeInBytes)
        {
            mBytes = new byte[Math.Max(0, sizeInBytes)];
        }

        internal int Size { get { return mBytes.Length; } }

        internal void Set<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int strideInBytes) where T : struct
        {
            if (data == null)
                throw new ArgumentNullException("data");
            if (startIndex < 0 || elementCount < 0 || startIndex + elementCount > data.Length)
                throw new ArgumentOutOfRangeException("elementCount");
            int size = Marshal.SizeOf(typeof(T));
            if (strideInBytes <= 0)
                strideInBytes = size;
            int needed = elementCount == 0 ? 0 : offsetInBytes + (elementCount - 1) * strideInBytes + size;
            // A write past the end grows the store, so buffers and textures here accept any amount
            // of data; XNA's SetData rejects writes beyond the resource's size.
            if (needed > mBytes.Length)
                Array.Resize(ref mBytes, needed);
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                IntPtr basePtr = handle.AddrOfPinnedObject();
                for (int i = 0; i < elementCount; i++)
                {
                    Marshal.Copy(IntPtr.Add(basePtr, (startIndex + i) * size), mBytes, offsetInBytes + i * strideInBytes, size);
                }
            }
            finally
            {
                handle.Free();
            }
        }

        internal void Get<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int strideInBytes) where T : struct
        {
            if (data == null)
                throw new ArgumentNullException("data");
            if (startIndex < 0 || elementCount < 0 || startIndex + elementCount > data.Length)
                throw new ArgumentOutOfRangeException("elementCount");
            int size = Marshal.SizeOf(typeof(T));
            if (strideInBytes <= 0)
                strideInBytes = size;
            byte[] element = new byte[size];
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                IntPtr basePtr = handle.AddrOfPinnedObject();
                for (int i = 0; i < elementCount; i++)
                {
                    int from = offsetInBytes + i * strideInBytes;
                    Array.Clear(element, 0, size);
                    // Bytes past the end of the store read back as zeros instead of failing,
                    // unlike XNA's GetData, which rejects reads beyond the resource's size.
                    if (from < mBytes.Length)
                        Array.Copy(mBytes, from, element, 0, Math.Min(size, mBytes.Length - from));
                    Marshal.Copy(element, 0, IntPtr.Add(basePtr, (startIndex + i) * size), size);
                }
            }
            finally
            {
                handle.Free();
            }
        }
    }

    public class DisplayMode
    {
        internal DisplayMode(int width, int height, int refreshRate, SurfaceFormat format)
        {
            Width = width;
            Height = height;
            RefreshRate = refreshRate;
            Format = format;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int RefreshRate { get; private set; }
        public SurfaceFormat Format { get; private set; }
        public float AspectRatio { get { return Height == 0 ? 0f : (float)Width / (float)Height; } }
    }

    /// <summary>
    /// The one adapter: a 1280x720 display.
    /// </summary>
    public sealed class GraphicsAdapter
    {
        private static readonly GraphicsAdapter sDefault = new GraphicsAdapter();
        /// <summary>
        /// The mode is fixed at 1280x720, 60 Hz, Color, whatever the machine has; XNA's adapter
        /// reports the monitor's actual current mode.
        /// </summary>
        private readonly DisplayMode mMode = new DisplayMode(1280, 720, 60, SurfaceFormat.Color);

        private GraphicsAdapter()
        {
        }

        public static GraphicsAdapter DefaultAdapter { get { return sDefault; } }
        public DisplayMode CurrentDisplayMode { get { return mMode; } }
        public bool IsDefaultAdapter { get { return this == sDefault; } }
    }

    public class PresentationParameters
    {
        public PresentationParameters()
        {
            BackBufferFormat = SurfaceFormat.Color;
            AutoDepthStencilFormat = DepthFormat.Depth24;
            BackBufferCount = 1;
            SwapEffect = SwapEffect.Discard;
        }

        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
        public int BackBufferCount { get; set; }
        public DepthFormat AutoDepthStencilFormat { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
        public bool IsFullScreen { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
        public PresentInterval PresentationInterval { get; set; }
        public SwapEffect SwapEffect { get; set; }
        public RenderTargetUsage RenderTargetUsage { get; set; }
        public IntPtr DeviceWindowHandle { get; set; }
        public int FullScreenRefreshRateInHz { get; set; }

        public PresentationParameters Clone()
        {
            return (PresentationParameters)MemberwiseClone();
        }
    }

    public struct GraphicsDeviceCreationParameters
    {
        private readonly GraphicsAdapter mAdapter;
        private readonly DeviceType mDeviceType;

        public GraphicsDeviceCreationParameters(GraphicsAdapter adapter, DeviceType deviceType, IntPtr windowHandle)
        {
            mAdapter = adapter;
            mDeviceType = deviceType;
        }

        public GraphicsAdapter Adapter { get { return mAdapter; } }
        public DeviceType DeviceType { get { return mDeviceType; } }
    }

    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float MinDepth { get; set; }
        public float MaxDepth { get; set; }

        public float AspectRatio { get { return Height == 0 ? 0f : (float)Width / (float)Height; } }
        public Rectangle TitleSafeArea { get { return new Rectangle(X, Y, Width, Height); } }

        /// <summary>
        /// World point to screen: through world, view and projection, divided by w, then mapped
        /// to the viewport's pixels and depth range.
        /// </summary>
        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix m = Matrix.Multiply(Matrix.Multiply(world, view), projection);
            Vector3 v = Vector3.Transform(source, m);
            float w = source.X * m.M14 + source.Y * m.M24 + source.Z * m.M34 + m.M44;
            if (Math.Abs(w - 1f) > float.Epsilon)
                v = v / w;
            v.X = (v.X + 1f) * 0.5f * Width + X;
            v.Y = (-v.Y + 1f) * 0.5f * Height + Y;
            v.Z = v.Z * (MaxDepth - MinDepth) + MinDepth;
            return v;
        }

        public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix m = Matrix.Invert(Matrix.Multiply(Matrix.Multiply(world, view), projection));
            source.X = (source.X - X) / Width * 2f - 1f;
            source.Y = -((source.Y - Y) / Height * 2f - 1f);
            source.Z = (source.Z - MinDepth) / (MaxDepth - MinDepth);
            Vector3 v = Vector3.Transform(source, m);
            float w = source.X * m.M14 + source.Y * m.M24 + source.Z * m.M34 + m.M44;
            if (Math.Abs(w - 1f) > float.Epsilon)
                v = v / w;
            return v;
        }
    }

    /// <summary>
    /// The device's render states, kept as set (XNA's defaults to start).
    /// </summary>
    public sealed class RenderState
    {
        internal RenderState()
        {
            AlphaBlendOperation = BlendFunction.Add;
            SourceBlend = Blend.One;
            DestinationBlend = Blend.Zero;
            AlphaSourceBlend = Blend.One;
            AlphaDestinationBlend = Blend.Zero;
            AlphaBlendOperation = BlendFunction.Add;
            BlendFunction = BlendFunction.Add;
            BlendFactor = Color.White;
            AlphaFunction = CompareFunction.Always;
            CullMode = CullMode.CullCounterClockwiseFace;
            DepthBufferEnable = true;
            DepthBufferWriteEnable = true;
            DepthBufferFunction = CompareFunction.LessEqual;
            FillMode = FillMode.Solid;
            StencilFunction = CompareFunction.Always;
            StencilPass = StencilOperation.Keep;
            StencilFail = StencilOperation.Keep;
            StencilDepthBufferFail = StencilOperation.Keep;
            CounterClockwiseStencilFunction = CompareFunction.Always;
            CounterClockwiseStencilPass = StencilOperation.Keep;
            CounterClockwiseStencilFail = StencilOperation.Keep;
            CounterClockwiseStencilDepthBufferFail = StencilOperation.Keep;
            StencilMask = -1;
            StencilWriteMask = -1;
            ColorWriteChannels = ColorWriteChannels.All;
            ColorWriteChannels1 = ColorWriteChannels.All;
            ColorWriteChannels2 = ColorWriteChannels.All;
            ColorWriteChannels3 = ColorWriteChannels.All;
            MultiSampleAntiAlias = true;
            MultiSampleMask = -1;
            PointSize = 1f;
            PointSizeMax = 64f;
            PointSizeMin = 1f;
            FogDensity = 1f;
            FogEnd = 1f;
        }

        public bool AlphaBlendEnable { get; set; }
        public BlendFunction AlphaBlendOperation { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public bool SeparateAlphaBlendEnabled { get; set; }
        public Blend AlphaSourceBlend { get; set; }
        public Blend AlphaDestinationBlend { get; set; }
        public BlendFunction BlendFunction { get; set; }
        public Color BlendFactor { get; set; }
        public bool AlphaTestEnable { get; set; }
        public CompareFunction AlphaFunction { get; set; }
        public int ReferenceAlpha { get; set; }
        public CullMode CullMode { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public CompareFunction DepthBufferFunction { get; set; }
        public float DepthBias { get; set; }
        public float SlopeScaleDepthBias { get; set; }
        public FillMode FillMode { get; set; }
        public bool StencilEnable { get; set; }
        public CompareFunction StencilFunction { get; set; }
        public StencilOperation StencilPass { get; set; }
        public StencilOperation StencilFail { get; set; }
        public StencilOperation StencilDepthBufferFail { get; set; }
        public bool TwoSidedStencilMode { get; set; }
        public CompareFunction CounterClockwiseStencilFunction { get; set; }
        public StencilOperation CounterClockwiseStencilPass { get; set; }
        public StencilOperation CounterClockwiseStencilFail { get; set; }
        public StencilOperation CounterClockwiseStencilDepthBufferFail { get; set; }
        public int ReferenceStencil { get; set; }
        public int StencilMask { get; set; }
        public int StencilWriteMask { get; set; }
        public ColorWriteChannels ColorWriteChannels { get; set; }
        public ColorWriteChannels ColorWriteChannels1 { get; set; }
        public ColorWriteChannels ColorWriteChannels2 { get; set; }
        public ColorWriteChannels ColorWriteChannels3 { get; set; }
        public bool ScissorTestEnable { get; set; }
        public bool MultiSampleAntiAlias { get; set; }
        public int MultiSampleMask { get; set; }
        public float PointSize { get; set; }
        public float PointSizeMax { get; set; }
        public float PointSizeMin { get; set; }
        public bool PointSpriteEnable { get; set; }
        public bool FogEnable { get; set; }
        public Color FogColor { get; set; }
        public float FogDensity { get; set; }
        public float FogStart { get; set; }
        public float FogEnd { get; set; }
    }

    public sealed class SamplerState
    {
        internal SamplerState()
        {
            AddressU = TextureAddressMode.Wrap;
            AddressV = TextureAddressMode.Wrap;
            AddressW = TextureAddressMode.Wrap;
            MagFilter = TextureFilter.Linear;
            MinFilter = TextureFilter.Linear;
            MipFilter = TextureFilter.Linear;
            MaxAnisotropy = 1;
        }

        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
        public TextureAddressMode AddressW { get; set; }
        public TextureFilter MagFilter { get; set; }
        public TextureFilter MinFilter { get; set; }
        public TextureFilter MipFilter { get; set; }
        public int MaxAnisotropy { get; set; }
        public int MaxMipLevel { get; set; }
        public float MipMapLevelOfDetailBias { get; set; }
        public Color BorderColor { get; set; }
    }

    public sealed class SamplerStateCollection
    {
        private readonly SamplerState[] mStates = new SamplerState[16];

        internal SamplerStateCollection()
        {
            for (int i = 0; i < mStates.Length; i++)
                mStates[i] = new SamplerState();
        }

        public SamplerState this[int index] { get { return mStates[index]; } }
    }

    public sealed class TextureCollection
    {
        private readonly Texture[] mTextures = new Texture[16];

        internal TextureCollection()
        {
        }

        public Texture this[int index]
        {
            get { return mTextures[index]; }
            set { mTextures[index] = value; }
        }
    }

    public sealed class VertexStream
    {
        internal VertexStream()
        {
        }

        public VertexBuffer VertexBuffer { get; private set; }
        public int OffsetInBytes { get; private set; }
        public int VertexStride { get; private set; }

        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride)
        {
            if (offsetInBytes < 0)
                throw new ArgumentOutOfRangeException("offsetInBytes");
            VertexBuffer = vb;
            OffsetInBytes = offsetInBytes;
            VertexStride = vertexStride;
        }
    }

    public sealed class VertexStreamCollection
    {
        private readonly VertexStream[] mStreams = new VertexStream[16];

        internal VertexStreamCollection()
        {
            for (int i = 0; i < mStreams.Length; i++)
                mStreams[i] = new VertexStream();
        }

        public VertexStream this[int index] { get { return mStreams[index]; } }
    }

    /// <summary>
    /// The device: keeps its states, bound resources and render targets. Drawing calls draw
    /// nothing; Clear and Present drive the terminal screen (see Screen).
    /// </summary>
    public class GraphicsDevice : IDisposable
    {
        private readonly GraphicsDeviceCreationParameters mCreationParameters;
        private PresentationParameters mPresentationParameters;
        private readonly RenderState mRenderState = new RenderState();
        private readonly SamplerStateCollection mSamplerStates = new SamplerStateCollection();
        private readonly TextureCollection mTextures = new TextureCollection();
        private readonly VertexStreamCollection mVertices = new VertexStreamCollection();
        private readonly RenderTarget[] mRenderTargets = new RenderTarget[4];
        private DepthStencilBuffer mDepthStencilBuffer;
        private Viewport mViewport;
        private bool mIsDisposed;

        public event EventHandler DeviceLost;
        public event EventHandler DeviceReset;
        public event EventHandler DeviceResetting;
        public event EventHandler Disposing;

        public GraphicsDevice(GraphicsAdapter adapter, DeviceType deviceType, IntPtr renderWindowHandle, PresentationParameters presentationParameters)
        {
            if (presentationParameters == null)
                throw new ArgumentNullException("presentationParameters");
            mCreationParameters = new GraphicsDeviceCreationParameters(adapter, deviceType, renderWindowHandle);
            mPresentationParameters = presentationParameters.Clone();
            MakeDefaultBuffers();
        }

        private void MakeDefaultBuffers()
        {
            PresentationParameters pp = mPresentationParameters;
            mDepthStencilBuffer = pp.EnableAutoDepthStencil
                ? new DepthStencilBuffer(this, pp.BackBufferWidth, pp.BackBufferHeight, pp.AutoDepthStencilFormat)
                : null;
            SetViewportToSize(pp.BackBufferWidth, pp.BackBufferHeight);
        }

        private void SetViewportToSize(int width, int height)
        {
            Viewport v = new Viewport();
            v.Width = width;
            v.Height = height;
            v.MinDepth = 0f;
            v.MaxDepth = 1f;
            mViewport = v;
        }

        public GraphicsDeviceCreationParameters CreationParameters { get { return mCreationParameters; } }
        public PresentationParameters PresentationParameters { get { return mPresentationParameters; } }
        public DisplayMode DisplayMode { get { return mCreationParameters.Adapter.CurrentDisplayMode; } }
        /// <summary>
        /// Always Normal, so a lost or not-reset device is never reported and DeviceLost is never
        /// raised here; XNA reports Lost or NotReset when the device is lost.
        /// </summary>
        public GraphicsDeviceStatus GraphicsDeviceStatus { get { return GraphicsDeviceStatus.Normal; } }
        public RenderState RenderState { get { return mRenderState; } }
        public SamplerStateCollection SamplerStates { get { return mSamplerStates; } }
        public TextureCollection Textures { get { return mTextures; } }
        /// <summary>
        /// Returns the same collection as Textures, so a vertex texture set here also shows up as a
        /// pixel texture and the reverse; in XNA these are separate collections.
        /// </summary>
        public TextureCollection VertexTextures { get { return mTextures; } }
        public VertexStreamCollection Vertices { get { return mVertices; } }
        public IndexBuffer Indices { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public Rectangle ScissorRectangle { get; set; }
        public bool IsDisposed { get { return mIsDisposed; } }

        public Viewport Viewport
        {
            get { return mViewport; }
            set { mViewport = value; }
        }

        public DepthStencilBuffer DepthStencilBuffer
        {
            get { return mDepthStencilBuffer; }
            set { mDepthStencilBuffer = value; }
        }

        public void Reset()
        {
            Reset(mPresentationParameters);
        }

        public void Reset(PresentationParameters presentationParameters)
        {
            if (DeviceResetting != null)
                DeviceResetting(this, EventArgs.Empty);
            mPresentationParameters = presentationParameters.Clone();
            for (int i = 0; i < mRenderTargets.Length; i++)
                mRenderTargets[i] = null;
            MakeDefaultBuffers();
            if (DeviceReset != null)
                DeviceReset(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets a render target (null: the back buffer); the viewport takes the target's size.
        /// Text drawn afterwards goes onto that target.
        /// </summary>
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            if (renderTargetIndex < 0 || renderTargetIndex >= mRenderTargets.Length)
                throw new ArgumentOutOfRangeException("renderTargetIndex");
            mRenderTargets[renderTargetIndex] = renderTarget;
            if (renderTargetIndex == 0)
            {
                if (renderTarget == null)
                    SetViewportToSize(mPresentationParameters.BackBufferWidth, mPresentationParameters.BackBufferHeight);
                else
                {
                    SetViewportToSize(renderTarget.Width, renderTarget.Height);
                    Screen.TargetSet(renderTarget);
                }
            }
        }

        public RenderTarget GetRenderTarget(int renderTargetIndex)
        {
            return mRenderTargets[renderTargetIndex];
        }

        // The target text now goes to: a 2D render target, or null for the back buffer.
        internal RenderTarget2D CurrentTarget2D { get { return mRenderTargets[0] as RenderTarget2D; } }
        internal bool DrawingToBackBuffer { get { return mRenderTargets[0] == null; } }

        public void Clear(Color color)
        {
            Clear(ClearOptions.Target | ClearOptions.DepthBuffer | ClearOptions.Stencil, color, 1f, 0);
        }

        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
            // Only a Target clear has an effect, and that effect is the Screen notice; no colour,
            // depth or stencil value is stored anywhere, unlike XNA, which fills the buffers.
            if ((options & ClearOptions.Target) != 0)
                Screen.Cleared(this);
        }

        public void Clear(ClearOptions options, Vector4 color, float depth, int stencil)
        {
            if ((options & ClearOptions.Target) != 0)
                Screen.Cleared(this);
        }

        /// <summary>
        /// Empty: no vertices are read and no argument is checked, so bad counts or missing buffers
        /// pass silently; XNA draws and throws on invalid input. The same holds for the three
        /// DrawUser calls below.
        /// </summary>
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
        {
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
        {
        }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, short[] indexData, int indexOffset, int primitiveCount) where T : struct
        {
        }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, int[] indexData, int indexOffset, int primitiveCount) where T : struct
        {
        }

        /// <summary>
        /// Empty: the resolve texture keeps whatever data it had; XNA copies the back buffer's
        /// contents into it.
        /// </summary>
        public void ResolveBackBuffer(ResolveTexture2D resolveTarget)
        {
        }

        /// <summary>
        /// Ends the frame: prints the frame's text on standard output when it changed.
        /// </summary>
        public void Present()
        {
            Screen.Present(Game.StepNumber);
        }

        public void Dispose()
        {
            if (mIsDisposed)
                return;
            if (Disposing != null)
                Disposing(this, EventArgs.Empty);
            mIsDisposed = true;
            GC.SuppressFinalize(this);
        }
    }

    public class DepthStencilBuffer : GraphicsResource
    {
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format)
            : this(graphicsDevice, width, height, format, MultiSampleType.None, 0)
        {
        }

        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
            : base(graphicsDevice)
        {
            Width = width;
            Height = height;
            Format = format;
            MultiSampleType = multiSampleType;
            MultiSampleQuality = multiSampleQuality;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public DepthFormat Format { get; private set; }
        public MultiSampleType MultiSampleType { get; private set; }
        public int MultiSampleQuality { get; private set; }
        /// <summary>
        /// Always false here; in XNA the content can be reported lost after the device is lost.
        /// </summary>
        public bool IsContentLost { get { return false; } }
    }

    public abstract class Texture : GraphicsResource
    {
        internal Texture(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
            LevelCount = 1;
        }

        public int LevelCount { get; internal set; }
        public int LevelOfDetail { get; set; }
        public TextureUsage TextureUsage { get; internal set; }
        public TextureFilter GenerateMipMapFilter { get; set; }

        /// <summary>
        /// Empty: no lower levels are built, and levels other than 0 hold no data in this stub; XNA
        /// fills the mip chain from level 0.
        /// </summary>
        public void GenerateMipMaps()
        {
        }
    }

    /// <summary>
    /// A blank texture of its size; SetData's data is kept and GetData returns it. A texture
    /// from a render target also carries the text drawn onto that target.
    /// </summary>
    public class Texture2D : Texture, System.Xml.Serialization.IXmlSerializable
    {
        private readonly DataStore mData;
        internal RenderTarget2D mSourceTarget;

        /// <summary>
        /// For XmlSerializer: the game's saved types hold textures, which are written as empty
        /// elements and read back as blank 1x1 textures.
        /// </summary>
        private Texture2D()
            : this(null, 1, 1)
        {
        }

        System.Xml.Schema.XmlSchema System.Xml.Serialization.IXmlSerializable.GetSchema()
        {
            return null;
        }

        void System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader reader)
        {
            reader.Skip();
        }

        void System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter writer)
        {
        }

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
            : this(graphicsDevice, width, height, 1, TextureUsage.None, SurfaceFormat.Color)
        {
        }

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
            : base(graphicsDevice)
        {
            if (width <= 0)
                throw new ArgumentOutOfRangeException("width");
            if (height <= 0)
                throw new ArgumentOutOfRangeException("height");
            Width = width;
            Height = height;
            Format = format;
            TextureUsage = usage;
            // Zero or fewer levels gives exactly one level here; XNA treats zero as a request for
            // the full mip chain down to 1x1, so its LevelCount is then larger.
            LevelCount = numberLevels <= 0 ? 1 : numberLevels;
            mData = new DataStore(width * height * BytesPerPixel(format));
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public SurfaceFormat Format { get; private set; }

        internal static int BytesPerPixel(SurfaceFormat format)
        {
            switch (format)
            {
                case SurfaceFormat.Alpha8:
                case SurfaceFormat.Luminance8:
                case SurfaceFormat.Palette8:
                case SurfaceFormat.Bgr233:
                case SurfaceFormat.Dxt1:
                case SurfaceFormat.Dxt2:
                case SurfaceFormat.Dxt3:
                case SurfaceFormat.Dxt4:
                case SurfaceFormat.Dxt5:
                    return 1;
                case SurfaceFormat.Bgr565:
                case SurfaceFormat.Bgra5551:
                case SurfaceFormat.Bgr555:
                case SurfaceFormat.Bgra4444:
                case SurfaceFormat.Bgr444:
                case SurfaceFormat.Bgra2338:
                case SurfaceFormat.HalfSingle:
                case SurfaceFormat.Luminance16:
                case SurfaceFormat.LuminanceAlpha8:
                case SurfaceFormat.NormalizedByte2:
                    return 2;
                case SurfaceFormat.Rgba64:
                case SurfaceFormat.NormalizedShort4:
                case SurfaceFormat.HalfVector4:
                case SurfaceFormat.Vector2:
                    return 8;
                case SurfaceFormat.Vector4:
                    return 16;
                default:
                    return 4;
            }
        }

        public void SetData<T>(T[] data) where T : struct
        {
            SetData(0, null, data, 0, data.Length, SetDataOptions.None);
        }

        public void SetData<T>(T[] data, int startIndex, int elementCount, SetDataOptions options) where T : struct
        {
            SetData(0, null, data, startIndex, elementCount, options);
        }

        public void SetData<T>(int level, Rectangle? rect, T[] data, int startIndex, int elementCount, SetDataOptions options) where T : struct
        {
            // Data for any level but 0 is dropped without error; XNA writes it into that mip
            // level.
            if (level != 0)
                return;
            if (rect == null)
            {
                mData.Set(0, data, startIndex, elementCount, 0);
                return;
            }
            Rectangle r = rect.Value;
            int size = Marshal.SizeOf(typeof(T));
            int bpp = BytesPerPixel(Format);
            int perRow = r.Width * bpp / size;
            for (int row = 0; row < r.Height && perRow > 0; row++)
            {
                int count = Math.Min(perRow, elementCount - row * perRow);
                if (count <= 0)
                    break;
                mData.Set(((r.Y + row) * Width + r.X) * bpp, data, startIndex + row * perRow, count, 0);
            }
        }

        public void GetData<T>(T[] data) where T : struct
        {
            GetData(0, null, data, 0, data.Length);
        }

        public void GetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            GetData(0, null, data, startIndex, elementCount);
        }

        public void GetData<T>(int level, Rectangle? rect, T[] data, int startIndex, int elementCount) where T : struct
        {
            // The level argument is ignored, so every level reads level 0's bytes; XNA reads the
            // requested mip level.
            if (rect == null)
            {
                mData.Get(0, data, startIndex, elementCount, 0);
                return;
            }
            Rectangle r = rect.Value;
            int size = Marshal.SizeOf(typeof(T));
            int bpp = BytesPerPixel(Format);
            int perRow = r.Width * bpp / size;
            for (int row = 0; row < r.Height && perRow > 0; row++)
            {
                int count = Math.Min(perRow, elementCount - row * perRow);
                if (count <= 0)
                    break;
                mData.Get(((r.Y + row) * Width + r.X) * bpp, data, startIndex + row * perRow, count, 0);
            }
        }
    }

    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(graphicsDevice, width, height, numberLevels, TextureUsage.None, format)
        {
        }
    }

    public class TextureCube : Texture
    {
        public TextureCube(GraphicsDevice graphicsDevice, int size, int numberLevels, TextureUsage usage, SurfaceFormat format)
            : base(graphicsDevice)
        {
            Size = size;
            Format = format;
            TextureUsage = usage;
            // As in Texture2D, zero levels yields one here rather than XNA's full mip chain.
            LevelCount = numberLevels <= 0 ? 1 : numberLevels;
        }

        public int Size { get; private set; }
        public SurfaceFormat Format { get; private set; }
    }

    public abstract class RenderTarget : GraphicsResource
    {
        internal RenderTarget(GraphicsDevice graphicsDevice, int width, int height, SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality, RenderTargetUsage usage)
            : base(graphicsDevice)
        {
            Width = width;
            Height = height;
            Format = format;
            MultiSampleType = multiSampleType;
            MultiSampleQuality = multiSampleQuality;
            RenderTargetUsage = usage;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public SurfaceFormat Format { get; private set; }
        public MultiSampleType MultiSampleType { get; private set; }
        public int MultiSampleQuality { get; private set; }
        public RenderTargetUsage RenderTargetUsage { get; private set; }
        /// <summary>
        /// Always false in this stub; XNA can report a render target's content as lost after a
        /// device loss.
        /// </summary>
        public bool IsContentLost { get { return false; } }
    }

    public class RenderTarget2D : RenderTarget
    {
        private Texture2D mTexture;
        // Text drawn onto this target since it was last set or cleared (see Screen).
        internal readonly List<string> mLines = new List<string>();

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : this(graphicsDevice, width, height, numberLevels, format, MultiSampleType.None, 0, RenderTargetUsage.DiscardContents)
        {
        }

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, RenderTargetUsage usage)
            : this(graphicsDevice, width, height, numberLevels, format, MultiSampleType.None, 0, usage)
        {
        }

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
            : this(graphicsDevice, width, height, numberLevels, format, multiSampleType, multiSampleQuality, RenderTargetUsage.DiscardContents)
        {
        }

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality, RenderTargetUsage usage)
            : base(graphicsDevice, width, height, format, multiSampleType, multiSampleQuality, usage)
        {
        }

        /// <summary>
        /// The target's picture as a texture (the same object on every call).
        /// </summary>
        public Texture2D GetTexture()
        {
            if (mTexture == null)
            {
                mTexture = new Texture2D(GraphicsDevice, Width, Height, 1, TextureUsage.None, Format);
                mTexture.mSourceTarget = this;
            }
            return mTexture;
        }
    }

    public class VertexBuffer : GraphicsResource
    {
        private readonly DataStore mData;

        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
            : base(graphicsDevice)
        {
            SizeInBytes = sizeInBytes;
            BufferUsage = usage;
            mData = new DataStore(sizeInBytes);
        }

        public VertexBuffer(GraphicsDevice graphicsDevice, Type vertexType, int elementCount, BufferUsage usage)
            : this(graphicsDevice, Marshal.SizeOf(vertexType) * elementCount, usage)
        {
        }

        public int SizeInBytes { get; private set; }
        public BufferUsage BufferUsage { get; private set; }

        public void SetData<T>(T[] data) where T : struct
        {
            mData.Set(0, data, 0, data.Length, 0);
        }

        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            mData.Set(0, data, startIndex, elementCount, 0);
        }

        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
        {
            mData.Set(offsetInBytes, data, startIndex, elementCount, vertexStride);
        }

        public void GetData<T>(T[] data) where T : struct
        {
            mData.Get(0, data, 0, data.Length, 0);
        }

        public void GetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            mData.Get(0, data, startIndex, elementCount, 0);
        }

        public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
        {
            mData.Get(offsetInBytes, data, startIndex, elementCount, vertexStride);
        }
    }

    public class DynamicVertexBuffer : VertexBuffer
    {
        public event EventHandler ContentLost;

        public DynamicVertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
            : base(graphicsDevice, sizeInBytes, usage)
        {
        }

        public DynamicVertexBuffer(GraphicsDevice graphicsDevice, Type vertexType, int elementCount, BufferUsage usage)
            : base(graphicsDevice, vertexType, elementCount, usage)
        {
        }

        /// <summary>
        /// Always false, and ContentLost is never raised here; XNA raises it and sets this flag
        /// when the device is lost.
        /// </summary>
        public bool IsContentLost { get { return false; } }
    }

    public class IndexBuffer : GraphicsResource
    {
        private readonly DataStore mData;

        public IndexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage, IndexElementSize elementSize)
            : base(graphicsDevice)
        {
            SizeInBytes = sizeInBytes;
            BufferUsage = usage;
            IndexElementSize = elementSize;
            mData = new DataStore(sizeInBytes);
        }

        public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int elementCount, BufferUsage usage)
            : this(graphicsDevice, Marshal.SizeOf(indexType) * elementCount, usage,
                Marshal.SizeOf(indexType) == 2 ? IndexElementSize.SixteenBits : IndexElementSize.ThirtyTwoBits)
        {
        }

        public int SizeInBytes { get; private set; }
        public BufferUsage BufferUsage { get; private set; }
        public IndexElementSize IndexElementSize { get; private set; }

        public void SetData<T>(T[] data) where T : struct
        {
            mData.Set(0, data, 0, data.Length, 0);
        }

        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            mData.Set(0, data, startIndex, elementCount, 0);
        }

        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount) where T : struct
        {
            mData.Set(offsetInBytes, data, startIndex, elementCount, 0);
        }

        public void GetData<T>(T[] data) where T : struct
        {
            mData.Get(0, data, 0, data.Length, 0);
        }

        public void GetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            mData.Get(0, data, startIndex, elementCount, 0);
        }

        public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount) where T : struct
        {
            mData.Get(offsetInBytes, data, startIndex, elementCount, 0);
        }
    }

    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
            : this()
        {
            Stream = stream;
            Offset = offset;
            VertexElementFormat = elementFormat;
            VertexElementMethod = elementMethod;
            VertexElementUsage = elementUsage;
            UsageIndex = usageIndex;
        }

        public short Stream { get; set; }
        public short Offset { get; set; }
        public VertexElementFormat VertexElementFormat { get; set; }
        public VertexElementMethod VertexElementMethod { get; set; }
        public VertexElementUsage VertexElementUsage { get; set; }
        public byte UsageIndex { get; set; }

        internal static int FormatSize(VertexElementFormat format)
        {
            switch (format)
            {
                case VertexElementFormat.Single:
                case VertexElementFormat.Color:
                case VertexElementFormat.Byte4:
                case VertexElementFormat.Short2:
                case VertexElementFormat.Rgba32:
                case VertexElementFormat.NormalizedShort2:
                case VertexElementFormat.UInt101010:
                case VertexElementFormat.Normalized101010:
                case VertexElementFormat.HalfVector2:
                    return 4;
                case VertexElementFormat.Vector2:
                case VertexElementFormat.Short4:
                case VertexElementFormat.NormalizedShort4:
                case VertexElementFormat.Rgba64:
                case VertexElementFormat.HalfVector4:
                    return 8;
                case VertexElementFormat.Vector3:
                    return 12;
                case VertexElementFormat.Vector4:
                    return 16;
                default:
                    return 0;
            }
        }
    }

    public class VertexDeclaration : GraphicsResource
    {
        private readonly VertexElement[] mElements;

        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
            : base(graphicsDevice)
        {
            if (elements == null)
                throw new ArgumentNullException("elements");
            mElements = (VertexElement[])elements.Clone();
        }

        public VertexElement[] GetVertexElements()
        {
            return (VertexElement[])mElements.Clone();
        }

        public int GetVertexStrideSize(int stream)
        {
            return GetVertexStrideSize(mElements, stream);
        }

        public static int GetVertexStrideSize(VertexElement[] elements, int stream)
        {
            int stride = 0;
            foreach (VertexElement e in elements)
            {
                if (e.Stream == stream)
                    stride = Math.Max(stride, e.Offset + VertexElement.FormatSize(e.VertexElementFormat));
            }
            return stride;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
        };

        public VertexPositionColor(Vector3 position, Color color)
        {
            Position = position;
            Color = color;
        }

        public static int SizeInBytes { get { return 16; } }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;

        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };

        public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
        {
            Position = position;
            TextureCoordinate = textureCoordinate;
        }

        public static int SizeInBytes { get { return 20; } }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionNormalTexture
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;

        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };

        public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
        {
            Position = position;
            Normal = normal;
            TextureCoordinate = textureCoordinate;
        }

        public static int SizeInBytes { get { return 32; } }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionColorTexture
    {
        public Vector3 Position;
        public Color Color;
        public Vector2 TextureCoordinate;

        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 16, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };

        public VertexPositionColorTexture(Vector3 position, Color color, Vector2 textureCoordinate)
        {
            Position = position;
            Color = color;
            TextureCoordinate = textureCoordinate;
        }

        public static int SizeInBytes { get { return 24; } }
    }
}
