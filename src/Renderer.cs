using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Lacrosse
{
    /// <summary>
    /// The game's rendering hub: the shared effects, the camera matrices made from Game.GameCamera,
    /// the light and shadow projection, view-frustum tests, and the small drawing helpers (sprites,
    /// cubes, the pitch, user primitives, models with an override texture, batched sprites).
    /// The world is Z up and the pitch lies in the plane Z = 0.
    /// </summary>
    public class Renderer
    {
        // Effects, loaded from Gfx/Shaders in LoadGraphicsContent.
        public Effect Basic;
        public Effect BasicColSwap;
        public Effect BasicLit;
        public Effect BasicLitNmlMapSpec;
        public Effect BasicLitVFetch;
        public Effect BasicNoCol;
        public Effect BasicNoZ;
        public Effect BasicNoZVFetch;
        public Effect BasicNoZWrite;
        public Effect BasicPalletizer;
        public Effect BasicPalletizerLit;
        public Effect CrowdFromSeats;
        public Effect PitchEffect;
        public Effect SkinnedModelAllNml;
        public Effect SkinnedModelLit;
        Effect[] mAllEffects;

        public VertexDeclaration cubeVertexDeclaration;
        VertexDeclaration mUserPrimVertexDeclaration;

        // Camera and light.
        public Vector3 mCamPos;
        public Vector3 mLookAtPos;
        public Matrix view;
        public Matrix projection;
        public Matrix viewproj;
        public Vector3[] ViewFrustumCorners = new Vector3[8];

        /// <summary>
        /// Direction towards the light (it has a positive Z above the pitch); W is unused.
        /// </summary>
        public Vector4 LightDir;
        public float brightness;

        /// <summary>
        /// Draw calls issued this frame; SetPerFrameDefaults sets it back to 0.
        /// </summary>
        public int DIPCallCount;

        // The six clip planes of viewproj as (a, b, c, d), inside when a*x + b*y + c*z + d >= 0.
        Vector4[] mFrustumPlanes = new Vector4[6];

        const float FieldOfView = MathHelper.PiOver4;
        const float NearPlane = 0.5f;
        const float FarPlane = 500.0f;

        // Unit cube (-1..1 on each axis) and unit sprite quad (-1..1 in X and Y, facing +Z).
        VertexBuffer mCubeVertexBuffer;
        IndexBuffer mCubeIndexBuffer;
        VertexBuffer mSpriteVertexBuffer;
        IndexBuffer mSpriteIndexBuffer;
        const int CubeVertexCount = 24;
        const int CubeTriangleCount = 12;

        // Batched sprites: corners per sprite and the sprites' world transforms.
        int mFastSpriteCorners = 4;
        List<Matrix> mFastSprites = new List<Matrix>();
        List<Matrix> mFastInstances = new List<Matrix>();
        Matrix[] mBoneTransforms = new Matrix[0];

        public void Initialize()
        {
            brightness = 1.0f;
            LightDir = new Vector4(0.0f, 0.0f, 1.0f, 0.0f);
            view = Matrix.Identity;
            projection = Matrix.Identity;
            viewproj = Matrix.Identity;
            UpdateFrustum();
        }

        public void LoadGraphicsContent()
        {
            GraphicsDevice device = Game.graphics.GraphicsDevice;

            Basic = LoadEffect("Basic");
            BasicColSwap = LoadEffect("BasicColSwap");
            BasicLit = LoadEffect("BasicLit");
            BasicLitNmlMapSpec = LoadEffect("BasicLitNmlMapSpec");
            BasicLitVFetch = LoadEffect("BasicLitVFetch");
            BasicNoCol = LoadEffect("BasicNoCol");
            BasicNoZ = LoadEffect("BasicNoZ");
            BasicNoZVFetch = LoadEffect("BasicNoZVFetch");
            BasicNoZWrite = LoadEffect("BasicNoZWrite");
            BasicPalletizer = LoadEffect("BasicPalletizer");
            BasicPalletizerLit = LoadEffect("BasicPalletizerLit");
            CrowdFromSeats = LoadEffect("CrowdFromSeats");
            PitchEffect = LoadEffect("PitchEffect");
            SkinnedModelAllNml = LoadEffect("SkinnedModelAllNml");
            SkinnedModelLit = LoadEffect("SkinnedModelLit");
            mAllEffects = new Effect[] { Basic, BasicColSwap, BasicLit, BasicLitNmlMapSpec, BasicLitVFetch, BasicNoCol,
                                         BasicNoZ, BasicNoZVFetch, BasicNoZWrite, BasicPalletizer, BasicPalletizerLit,
                                         CrowdFromSeats, PitchEffect, SkinnedModelAllNml, SkinnedModelLit };

            cubeVertexDeclaration = new VertexDeclaration(device, VertexPositionNormalTexture.VertexElements);
            mUserPrimVertexDeclaration = new VertexDeclaration(device, VertexPositionTexture.VertexElements);

            CreateCube(device);
            CreateSpriteQuad(device);
        }

        static Effect LoadEffect(string name)
        {
            return Game.content.Load<Effect>("Gfx/Shaders/" + name);
        }

        void CreateCube(GraphicsDevice device)
        {
            Vector3[] normals = new Vector3[] { Vector3.UnitX, -Vector3.UnitX, Vector3.UnitY, -Vector3.UnitY, Vector3.UnitZ, -Vector3.UnitZ };
            VertexPositionNormalTexture[] verts = new VertexPositionNormalTexture[CubeVertexCount];
            short[] indices = new short[CubeTriangleCount * 3];

            for (int f = 0; f < 6; f++)
            {
                Vector3 n = normals[f];
                // Two axes in the face, chosen so that side1 x side2 = n.
                Vector3 side1 = new Vector3(n.Y, n.Z, n.X);
                Vector3 side2 = Vector3.Cross(n, side1);

                verts[f * 4 + 0] = new VertexPositionNormalTexture(n - side1 - side2, n, new Vector2(0, 1));
                verts[f * 4 + 1] = new VertexPositionNormalTexture(n - side1 + side2, n, new Vector2(0, 0));
                verts[f * 4 + 2] = new VertexPositionNormalTexture(n + side1 + side2, n, new Vector2(1, 0));
                verts[f * 4 + 3] = new VertexPositionNormalTexture(n + side1 - side2, n, new Vector2(1, 1));

                indices[f * 6 + 0] = (short)(f * 4 + 0);
                indices[f * 6 + 1] = (short)(f * 4 + 1);
                indices[f * 6 + 2] = (short)(f * 4 + 2);
                indices[f * 6 + 3] = (short)(f * 4 + 0);
                indices[f * 6 + 4] = (short)(f * 4 + 2);
                indices[f * 6 + 5] = (short)(f * 4 + 3);
            }

            mCubeVertexBuffer = new VertexBuffer(device, verts.Length * VertexPositionNormalTexture.SizeInBytes, BufferUsage.WriteOnly);
            mCubeVertexBuffer.SetData(verts);
            mCubeIndexBuffer = new IndexBuffer(device, indices.Length * sizeof(short), BufferUsage.WriteOnly, IndexElementSize.SixteenBits);
            mCubeIndexBuffer.SetData(indices);
        }

        void CreateSpriteQuad(GraphicsDevice device)
        {
            VertexPositionNormalTexture[] verts = new VertexPositionNormalTexture[4];
            for (int i = 0; i < 4; i++)
            {
                verts[i] = SpriteCorner(i, 4);
            }
            // Clockwise seen from +Z: the front face under the default counter-clockwise culling.
            short[] indices = new short[] { 0, 2, 1, 0, 3, 2 };

            mSpriteVertexBuffer = new VertexBuffer(device, verts.Length * VertexPositionNormalTexture.SizeInBytes, BufferUsage.WriteOnly);
            mSpriteVertexBuffer.SetData(verts);
            mSpriteIndexBuffer = new IndexBuffer(device, indices.Length * sizeof(short), BufferUsage.WriteOnly, IndexElementSize.SixteenBits);
            mSpriteIndexBuffer.SetData(indices);
        }

        /// <summary>
        /// Corner i of a sprite with the given number of corners, on the circle of radius sqrt(2)
        /// starting at 45 degrees; with 4 corners this is the square -1..1.
        /// </summary>
        static VertexPositionNormalTexture SpriteCorner(int i, int corners)
        {
            double angle = MathHelper.PiOver4 + i * 2.0 * Math.PI / corners;
            float x = (float)(Math.Sqrt(2.0) * Math.Cos(angle));
            float y = (float)(Math.Sqrt(2.0) * Math.Sin(angle));
            return new VertexPositionNormalTexture(new Vector3(x, y, 0), Vector3.UnitZ, new Vector2((x + 1) * 0.5f, (1 - y) * 0.5f));
        }

        /// <summary>
        /// Builds the camera matrices from Game.GameCamera; called once per frame while the
        /// update thread is paused.
        /// </summary>
        public void UpdateTransform()
        {
            Camera cam = Game.GameCamera;
            mCamPos = cam.mPos;
            mLookAtPos = cam.mTarget;

            Vector3 up = cam.mUp;
            if (up.LengthSquared() == 0)
            {
                up = Vector3.UnitZ;
            }
            if ((mLookAtPos - mCamPos).LengthSquared() > 0)
            {
                view = Matrix.CreateLookAt(mCamPos, mLookAtPos, up);
            }

            PresentationParameters pp = Game.graphics.GraphicsDevice.PresentationParameters;
            float aspect = (float)pp.BackBufferWidth / (float)pp.BackBufferHeight;
            projection = Matrix.CreatePerspectiveFieldOfView(FieldOfView, aspect, NearPlane, FarPlane);

            viewproj = view * projection;
            UpdateFrustum();
        }

        /// <summary>
        /// Clip planes and corners of the view frustum of viewproj.
        /// </summary>
        void UpdateFrustum()
        {
            Matrix m = viewproj;
            // Clip coordinates of a point p are p * m; each column gives one of x, y, z, w.
            Vector4 cx = new Vector4(m.M11, m.M21, m.M31, m.M41);
            Vector4 cy = new Vector4(m.M12, m.M22, m.M32, m.M42);
            Vector4 cz = new Vector4(m.M13, m.M23, m.M33, m.M43);
            Vector4 cw = new Vector4(m.M14, m.M24, m.M34, m.M44);

            mFrustumPlanes[0] = cw + cx;    // left
            mFrustumPlanes[1] = cw - cx;    // right
            mFrustumPlanes[2] = cw + cy;    // bottom
            mFrustumPlanes[3] = cw - cy;    // top
            mFrustumPlanes[4] = cz;         // near
            mFrustumPlanes[5] = cw - cz;    // far
            for (int i = 0; i < 6; i++)
            {
                Vector4 p = mFrustumPlanes[i];
                float len = (float)Math.Sqrt(p.X * p.X + p.Y * p.Y + p.Z * p.Z);
                if (len > 0)
                {
                    mFrustumPlanes[i] = p / len;
                }
            }

            // Corners 0-3 on the near plane, 4-7 the matching ones on the far plane.
            Matrix inv = Matrix.Invert(m);
            for (int i = 0; i < 8; i++)
            {
                Vector4 c = Vector4.Transform(new Vector4(CornerX[i % 4], CornerY[i % 4], i < 4 ? 0.0f : 1.0f, 1.0f), inv);
                ViewFrustumCorners[i] = new Vector3(c.X / c.W, c.Y / c.W, c.Z / c.W);
            }
        }

        // Screen corners in clip space: top left, top right, bottom right, bottom left.
        static readonly float[] CornerX = new float[] { -1, 1, 1, -1 };
        static readonly float[] CornerY = new float[] { 1, 1, -1, -1 };

        static float PlaneDistance(ref Vector4 plane, Vector3 p)
        {
            return plane.X * p.X + plane.Y * p.Y + plane.Z * p.Z + plane.W;
        }

        /// <summary>
        /// True when the box is inside or crosses the view frustum (false only when it lies
        /// wholly outside one of the frustum's planes).
        /// </summary>
        public bool BoxIntersects(ref BoundingBox box)
        {
            for (int i = 0; i < 6; i++)
            {
                Vector4 pl = mFrustumPlanes[i];
                // The box corner furthest along the plane normal.
                Vector3 p = new Vector3(pl.X >= 0 ? box.Max.X : box.Min.X,
                                        pl.Y >= 0 ? box.Max.Y : box.Min.Y,
                                        pl.Z >= 0 ? box.Max.Z : box.Min.Z);
                if (PlaneDistance(ref pl, p) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when the sphere is inside or crosses the view frustum.
        /// </summary>
        public bool SphereIntersects(ref BoundingSphere sphere)
        {
            for (int i = 0; i < 6; i++)
            {
                if (PlaneDistance(ref mFrustumPlanes[i], sphere.Center) < -sphere.Radius)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Distance along the ray to where it enters the view frustum: for an off-screen point
        /// looking towards the camera target, how far it is from the edge of the screen. 0 when the
        /// ray starts inside or never enters.
        /// </summary>
        public float EdgePosition(Ray ray)
        {
            float enter = 0.0f;
            float exit = float.MaxValue;
            for (int i = 0; i < 6; i++)
            {
                Vector4 pl = mFrustumPlanes[i];
                float start = PlaneDistance(ref pl, ray.Position);
                float rate = pl.X * ray.Direction.X + pl.Y * ray.Direction.Y + pl.Z * ray.Direction.Z;
                if (rate == 0)
                {
                    if (start < 0)
                    {
                        return 0.0f;
                    }
                    continue;
                }
                float t = -start / rate;
                if (rate > 0)
                {
                    enter = Math.Max(enter, t);
                }
                else
                {
                    exit = Math.Min(exit, t);
                }
            }
            return enter <= exit ? enter : 0.0f;
        }

        /// <summary>
        /// Projects onto the pitch plane Z = 0 along LightDir: p' = p - LightDir * (p.Z / LightDir.Z).
        /// </summary>
        public Matrix CurrentShadProjMat()
        {
            float z = LightDir.Z;
            if (Math.Abs(z) < 0.01f)
            {
                z = z < 0 ? -0.01f : 0.01f;
            }
            Matrix m = Matrix.Identity;
            m.M31 = -LightDir.X / z;
            m.M32 = -LightDir.Y / z;
            m.M33 = 0.0f;
            return m;
        }

        /// <summary>
        /// Shadows are black; the brighter the light, the darker they are.
        /// </summary>
        public Color CurrentShadowColour()
        {
            return new Color((byte)0, (byte)0, (byte)0, (byte)(MathHelper.Clamp(brightness, 0.0f, 1.0f) * 128.0f));
        }

        /// <summary>
        /// Render states and effect parameters every drawing starts from.
        /// </summary>
        public void SetPerFrameDefaults()
        {
            DIPCallCount = 0;

            GraphicsDevice device = Game.graphics.GraphicsDevice;
            device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            device.RenderState.StencilEnable = false;

            foreach (Effect e in mAllEffects)
            {
                e.Parameters["View"].SetValue(view);
                e.Parameters["Projection"].SetValue(projection);
                e.Parameters["LightDir"].SetValue(LightDir);
            }
            // Character shadows are drawn with SkinnedModelLit onto the shadow projection.
            SkinnedModelLit.Parameters["TintColor"].SetValue(CurrentShadowColour().ToVector4());
        }

        void DrawIndexed(Effect eff, VertexBuffer vb, IndexBuffer ib, int numVertices, int primitiveCount)
        {
            GraphicsDevice device = Game.graphics.GraphicsDevice;
            device.VertexDeclaration = cubeVertexDeclaration;
            device.Vertices[0].SetSource(vb, 0, VertexPositionNormalTexture.SizeInBytes);
            device.Indices = ib;
            eff.Begin();
            foreach (EffectPass pass in eff.CurrentTechnique.Passes)
            {
                pass.Begin();
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, numVertices, 0, primitiveCount);
                DIPCallCount++;
                pass.End();
            }
            eff.End();
        }

        /// <summary>
        /// Draws the unit quad (-1..1 in X and Y) with the given world transform and texture.
        /// </summary>
        public void RenderSprite(ref Matrix world, Texture2D tex, Effect eff)
        {
            eff.Parameters["World"].SetValue(world);
            eff.Parameters["UserTexture"].SetValue(tex);
            DrawIndexed(eff, mSpriteVertexBuffer, mSpriteIndexBuffer, 4, 2);
        }

        /// <summary>
        /// Draws the unit cube (-1..1 on each axis) with the given world transform and texture.
        /// </summary>
        public void RenderCube(ref Matrix world, Texture2D tex, Effect eff)
        {
            eff.Parameters["World"].SetValue(world);
            eff.Parameters["UserTexture"].SetValue(tex);
            DrawIndexed(eff, mCubeVertexBuffer, mCubeIndexBuffer, CubeVertexCount, CubeTriangleCount);
        }

        /// <summary>
        /// Draws the ground quad under the box's X/Y extent at Z = 0; the texture repeats every
        /// PitchRenderer.RenderWorldDims.
        /// </summary>
        public void RenderPitch(BoundingBox box, Texture2D tex, Effect eff)
        {
            Vector2 tile = Game.PitchRend.RenderWorldDims;
            VertexPositionNormalTexture[] verts = new VertexPositionNormalTexture[4];
            verts[0] = PitchVertex(box.Min.X, box.Min.Y, tile);
            verts[1] = PitchVertex(box.Min.X, box.Max.Y, tile);
            verts[2] = PitchVertex(box.Max.X, box.Min.Y, tile);
            verts[3] = PitchVertex(box.Max.X, box.Max.Y, tile);

            eff.Parameters["World"].SetValue(Matrix.Identity);
            eff.Parameters["UserTexture"].SetValue(tex);
            DrawUser(eff, cubeVertexDeclaration, PrimitiveType.TriangleStrip, verts, 2);
        }

        static VertexPositionNormalTexture PitchVertex(float x, float y, Vector2 tile)
        {
            return new VertexPositionNormalTexture(new Vector3(x, y, 0), Vector3.UnitZ, new Vector2(x / tile.X, y / tile.Y));
        }

        void DrawUser<T>(Effect eff, VertexDeclaration decl, PrimitiveType type, T[] verts, int primitiveCount) where T : struct
        {
            GraphicsDevice device = Game.graphics.GraphicsDevice;
            device.VertexDeclaration = decl;
            eff.Begin();
            foreach (EffectPass pass in eff.CurrentTechnique.Passes)
            {
                pass.Begin();
                device.DrawUserPrimitives(type, verts, 0, primitiveCount);
                DIPCallCount++;
                pass.End();
            }
            eff.End();
        }

        /// <summary>
        /// Draws caller-made vertices with the given world transform and texture.
        /// </summary>
        public void RenderUserPrims(Matrix world, Texture2D tex, PrimitiveType type, VertexPositionTexture[] verts, int primitiveCount, Effect eff)
        {
            eff.Parameters["World"].SetValue(world);
            eff.Parameters["UserTexture"].SetValue(tex);
            DrawUser(eff, mUserPrimVertexDeclaration, type, verts, primitiveCount);
        }

        /// <summary>
        /// Draws every mesh part of the model with its bone transform times world, using tex in
        /// place of the model's own textures.
        /// </summary>
        public void RenderModelOverrideTex(ref Matrix world, Model mod, Effect eff, Texture2D tex)
        {
            if (mBoneTransforms.Length < mod.Bones.Count)
            {
                mBoneTransforms = new Matrix[mod.Bones.Count];
            }
            mod.CopyAbsoluteBoneTransformsTo(mBoneTransforms);

            GraphicsDevice device = Game.graphics.GraphicsDevice;
            eff.Parameters["UserTexture"].SetValue(tex);
            eff.Begin();
            foreach (ModelMesh mesh in mod.Meshes)
            {
                eff.Parameters["World"].SetValue(mBoneTransforms[mesh.ParentBone.Index] * world);
                device.Indices = mesh.IndexBuffer;
                foreach (EffectPass pass in eff.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        device.VertexDeclaration = part.VertexDeclaration;
                        device.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0,
                                                     part.NumVertices, part.StartIndex, part.PrimitiveCount);
                        DIPCallCount++;
                    }
                    pass.End();
                }
            }
            eff.End();
        }

        /// <summary>
        /// Starts a batch of sprites sharing one texture and one base transform (applied after each
        /// sprite's own); corners is the number of corners of each sprite (4: the unit quad).
        /// KickFastSprites draws the batch and leaves the effect begun for the caller to End.
        /// </summary>
        public void SetForFastSprite(Texture2D tex, ref Matrix baseWorld, Effect eff, int corners)
        {
            mFastSpriteCorners = corners;
            mFastSprites.Clear();
            eff.Parameters["UserTexture"].SetValue(tex);
            eff.Parameters["World"].SetValue(baseWorld);
        }

        public void FastRenderSprite(ref Matrix spriteWorld, Effect eff)
        {
            mFastSprites.Add(spriteWorld);
        }

        public void KickFastSprites(Effect eff)
        {
            DrawBatch(mFastSprites, mFastSpriteCorners, eff);
            mFastSprites.Clear();
        }

        /// <summary>
        /// Instances are quads placed by their own world transforms, drawn together by
        /// KickFastInstances, which leaves the effect begun for the caller to End.
        /// </summary>
        public void FastRenderInstance(ref Matrix world, Effect eff)
        {
            mFastInstances.Add(world);
        }

        public void KickFastInstances(Effect eff)
        {
            eff.Parameters["World"].SetValue(Matrix.Identity);
            DrawBatch(mFastInstances, 4, eff);
            mFastInstances.Clear();
        }

        /// <summary>
        /// One triangle list holding every sprite's corners, each moved by its transform; drawn
        /// in a single call per pass. Begins the effect and leaves it begun.
        /// </summary>
        void DrawBatch(List<Matrix> sprites, int corners, Effect eff)
        {
            eff.Begin();
            if (sprites.Count == 0 || corners < 3)
            {
                return;
            }
            int trisPerSprite = corners - 2;
            VertexPositionNormalTexture[] verts = new VertexPositionNormalTexture[sprites.Count * trisPerSprite * 3];
            int n = 0;
            foreach (Matrix m in sprites)
            {
                for (int t = 0; t < trisPerSprite; t++)
                {
                    verts[n++] = TransformCorner(SpriteCorner(0, corners), m);
                    verts[n++] = TransformCorner(SpriteCorner(t + 2, corners), m);
                    verts[n++] = TransformCorner(SpriteCorner(t + 1, corners), m);
                }
            }

            GraphicsDevice device = Game.graphics.GraphicsDevice;
            device.VertexDeclaration = cubeVertexDeclaration;
            foreach (EffectPass pass in eff.CurrentTechnique.Passes)
            {
                pass.Begin();
                device.DrawUserPrimitives(PrimitiveType.TriangleList, verts, 0, sprites.Count * trisPerSprite);
                DIPCallCount++;
                pass.End();
            }
        }

        static VertexPositionNormalTexture TransformCorner(VertexPositionNormalTexture v, Matrix m)
        {
            v.Position = Vector3.Transform(v.Position, m);
            v.Normal = Vector3.TransformNormal(v.Normal, m);
            return v;
        }
    }
}
