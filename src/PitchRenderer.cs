/*
 * Builds and draws a lacrosse field and the arena around it: it loads textures and arena models,
 * sizes the field and places the goals for indoor or outdoor play, works out ad-panel matrices for
 * the four stands, and each frame draws grass, logos, markings, arena models and goals. WorldDims
 * and GoalOffset are shared by nearly every method, so InitializeStandDefinitions has to run for
 * the current mode before drawing. LoadGraphicsContent (which runs Init and builds the corner
 * mesh) and LoadExtraGraphicsContent fill the textures and models that Render, RenderGoals and
 * RenderTrans read. Render does nothing until mActive is set, and it also advances the ad and
 * crowd texture animations.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Lacrosse
{
    /// <summary>
    /// One instance serves both field sizes. InitializeStandDefinitions rewrites WorldDims and
    /// GoalOffset for the current mode, and every draw method reads them, so a mode change shows
    /// only after that call.
    /// </summary>
    public class PitchRenderer
    {
        /// <summary>
        /// Distance of each goal line from its end line. Outdoors it is 15 × YARDS;
        /// InitializeStandDefinitions sets 4.572 indoors, and UpdateHelperPositions places
        /// GoalPositions from it.
        /// </summary>
        public  float GoalOffset = 13.716f;
        /// <summary>
        /// Equals 9 × FEET.
        /// </summary>
        public  float CreaseRadius = 2.7431998f;
        /// <summary>
        /// StandValues.InitValues trims this from both ends of an indoor stand before splitting the
        /// rest into ad panels.
        /// </summary>
        public  float IndoorCornerRadius = 4.572f;

        /// <summary>
        /// Thickness scales for marking sprites, written on the sprite matrix diagonal beside the
        /// line's length scale.
        /// </summary>
        float linewidth = 0.21f;
        float thicklinewidth = 0.31f;
        /// <summary>
        /// Filled by LoadExtraGraphicsContent and read on the Render path, so that load must finish
        /// before Render runs with mActive set.
        /// </summary>
        Texture2D mGrassTex;
        Texture2D mLineTex;
        Texture2D mCreaseTex;
        Texture2D mIndoorGoalAreaTex;

        /// <summary>
        /// Metres per yard and per foot; field distances are written as multiples, e.g. YARDS * 35f
        /// = 32.004 m.
        /// </summary>
        public const float YARDS = 0.9144f;
        public const float FEET = 0.3048f;

        /// <summary>
        /// One definition per side, indexed the same as StandVals: 0 and 1 are the ends (width
        /// WorldDims.X), 2 and 3 the sides (width WorldDims.Y). Entries stay null until
        /// InitializeStandDefinitions creates them.
        /// </summary>
        public StandDefinition[] StandDef = new StandDefinition[4];

        /// <summary>
        /// Ad-board layout settings for one stand. InitValues reads pitch and offset through the
        /// accessor methods, which substitute fixed values in indoor games.
        /// </summary>
        public class StandDefinition
        {
            /// <summary>
            /// Clamp ranges for SanityCheck. They are static, so changing them affects every stand.
            /// </summary>
            public static float MinAdSize = 0.8f;
            public static float MaxAdSize = 3.0f;

            public static float MinAdOffset = 4.0f;
            public static float MaxAdOffset = 14.0f;

            /// <summary>
            /// adpitch is 0.8 of a right angle, 0.4π ≈ 1.257 rad (72°); _adpitch() replaces it with
            /// a right angle indoors.
            /// </summary>
            public float adheight = 1.35f;
            public float adpitch = MathHelper.PiOver2 * 0.8f;
            /// <summary>
            /// The default of 2.0 is below MinAdOffset, so SanityCheck raises it to 4.0, and
            /// adoffset() then returns 6.0 outdoors.
            /// </summary>
            public float _adoffset = 2.0f;
            /// <summary>
            /// The default of 9 is used by side stands 2 and 3; InitializeStandDefinitions sets 6
            /// for end stands 0 and 1. InitializeStandDefinitions sets LowSide on stand 3, and only
            /// the indoor layout reads it.
            /// </summary>
            public int NumAdSections = 9;
            public int NumStandSection = 5;
            public bool LowSide = false;

            /// <summary>
            /// Tilt angle for rotating ad panels about X. Indoors the boards stand upright at π/2,
            /// whatever adpitch holds.
            /// </summary>
            public float _adpitch()
            {
                if (Game.GameMan.IndoorGame)
                    return MathHelper.PiOver2;
                return adpitch;
            }

            /// <summary>
            /// Indoors this is 0, so boards sit on the stand line. Outdoors it is 1.5 × _adoffset,
            /// e.g. 4.0 gives 6.0, which InitValues subtracts from the panel's local Y.
            /// </summary>
            public float adoffset()
            {
                if (Game.GameMan.IndoorGame)
                    return 0.0f;
                return _adoffset * 1.5f;
            }

            /// <summary>
            /// Copies the layout fields into s without clamping; NumStandSection is not among them.
            /// Run SanityCheck on s if the source may hold out-of-range values.
            /// </summary>
            public void CopyTo(StandDefinition s)
            {
                s.adheight = adheight;
                s.adpitch = adpitch;
                s._adoffset = _adoffset;
                s.NumAdSections = NumAdSections;
                s.LowSide = LowSide;
            }

            /// <summary>
            /// Clamps adheight to [0.8, 3.0] and _adoffset to [4.0, 14.0] and leaves adpitch and
            /// the section counts alone. InitializeStandDefinitions runs it before InitValues, so
            /// the layouts use clamped values.
            /// </summary>
            public void SanityCheck()
            {
                if (adheight < MinAdSize)
                    adheight = MinAdSize;
                if (adheight > MaxAdSize)
                    adheight = MaxAdSize;

                if (_adoffset < MinAdOffset)
                    _adoffset = MinAdOffset;
                if (_adoffset > MaxAdOffset)
                    _adoffset = MaxAdOffset;
            }

        };

        /// <summary>
        /// Arena pieces, each model paired with the texture forced onto it. The five flags after
        /// the names are, in order, IsCrowd, IsUpper, IsPalettised, IsTransparent and IsUnlit.
        /// Entry order matters: RenderCornerFlags numbers the opaque entries to pick crowd texture
        /// columns, and Render treats the last entry as the ad board whose texture it swaps each
        /// frame.
        /// </summary>
        StadiumModelInfo[] StadModels = new StadiumModelInfo[] {
            new StadiumModelInfo("Gfx/Arena/ArenaBoard", "Gfx/Arena/Gray" , false, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/ArenaRails", "Gfx/Arena/LightGray" , false, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/Arena_Rails_black", "Gfx/Arena/Black" , false, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/Arena_Rails_concrete", "Gfx/Arena/Gray" , false, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/Arena_concrete_upper", "Gfx/Arena/Gray" , false, true, false, false, false),
            new StadiumModelInfo("Gfx/Arena/Arena_Rails_grey", "Gfx/Arena/LightGray" , false, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/Arena_Rails_redpanels", "Gfx/Arena/Red" , false, true, false, false, false),
            new StadiumModelInfo("Gfx/Arena/Arena_Rails_rails", "Gfx/Arena/Gray" , false, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/Arena_Railingsupper", "Gfx/Arena/Gray" , false, true, false, false, false),
            new StadiumModelInfo("Gfx/Arena/Arena_Roof", "Gfx/Arena/Gray" , false, true, false, false, false),
            new StadiumModelInfo("Gfx/Arena/Arena_Roof_flags", "Gfx/Pitch/BELDENIALogo" , false, true, false, false, false),
            new StadiumModelInfo("Gfx/Arena/Arena_Roof_spots", "Gfx/FE/White" , false, true, false, false, false),
            new StadiumModelInfo("Gfx/Arena/Arena_roof_struts", "Gfx/Arena/LightGray" , false, true, false, false, false),
            new StadiumModelInfo("Gfx/Arena/Arena_rinkfloorsurround", "Gfx/Arena/Rocky" , false, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/Arena_Chairs", "Gfx/Arena/chair" , false, false, true, false, false),
            new StadiumModelInfo("Gfx/Arena/Arena_upperChairs", "Gfx/Arena/chair" , false, false, true, false, false),
            new StadiumModelInfo("Gfx/Arena/Arena_upperChairs2", "Gfx/Arena/chair" , false, true, true, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd1.1", "Gfx/Arena/chair" , true, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd1.2", "Gfx/Arena/chair" , true, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd1.3", "Gfx/Arena/chair" , true, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd1.4", "Gfx/Arena/chair" , true, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd1.5", "Gfx/Arena/chair" , true, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd1.6", "Gfx/Arena/chair" , true, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd1.7", "Gfx/Arena/chair" , true, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd1.8", "Gfx/Arena/chair" , true, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd2.1", "Gfx/Arena/chair" , true, false, false, false, false), 
            new StadiumModelInfo("Gfx/Arena/arena_crowd2.2", "Gfx/Arena/chair" , true, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd2.3", "Gfx/Arena/chair" , true, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd2.4", "Gfx/Arena/chair" , true, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd2.5", "Gfx/Arena/chair" , true, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd2.6", "Gfx/Arena/chair" , true, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd2.7", "Gfx/Arena/chair" , true, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd2.8", "Gfx/Arena/chair" , true, false, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd4.1", "Gfx/Arena/chair" , true, true, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd4.2", "Gfx/Arena/chair" , true, true, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd4.3", "Gfx/Arena/chair" , true, true, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd4.4", "Gfx/Arena/chair" , true, true, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd4.5", "Gfx/Arena/chair" , true, true, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd4.6", "Gfx/Arena/chair" , true, true, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd4.7", "Gfx/Arena/chair" , true, true, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_crowd4.8", "Gfx/Arena/chair" , true, true, false, false, false),
            new StadiumModelInfo("Gfx/Arena/arena_rails_glass", "Gfx/Arena/Glass" , false, false, false, true, false),
            new StadiumModelInfo("Gfx/Arena/ArenaGlass", "Gfx/Arena/Glass" , false, false, false, true, false),
            new StadiumModelInfo("Gfx/Arena/Arena_ad_boards", "Gfx/Ads/AdLogo4" , false, false, false, false, true)
        };


        /// <summary>
        /// Centre-field logo textures drawn by RenderLogos. SmlPitchLogo is loaded in
        /// LoadGraphicsContent and the other two in LoadExtraGraphicsContent.
        /// </summary>
        public  Texture2D PitchLogo;
        public  Texture2D SmlPitchLogo;
        Texture2D BBBPitchLogo;

        /// <summary>
        /// Field size in metres, X across and Y along, with the origin at one corner. The outdoor
        /// default equals 60 × YARDS by 110 × YARDS. Goals, centre spot, stands and markings are
        /// all laid out from it.
        /// </summary>
        public Vector2 WorldDims = new Vector2(54.864f, 100.584f);

        Texture2D mWoodwork;

        /// <summary>
        /// Crowd sheets that RenderCornerFlags samples in rows 0.2 high, one row per value of
        /// (int)mCrowdTexIndex. The celebrate sheet replaces the idle one while the crowd is
        /// celebrating.
        /// </summary>
        Texture2D mCrowdCelebAsOneTex;
        Texture2D mCrowdIdleAsOneTex;
        /// <summary>
        /// Quarter-circle wall mesh built by InitializeCornerSection and drawn by
        /// RenderCornerSection. The two counts are the vertex and triangle totals passed to
        /// DrawIndexedPrimitives.
        /// </summary>
        VertexBuffer CornerVertexBuffer;
        IndexBuffer CornerIndexBuffer;
        int NumCornerVerts, NumCornerTris;
        public Model mCornerFlag;
        /// <summary>
        /// Derived from WorldDims and GoalOffset by UpdateHelperPositions; rerun it after changing
        /// either.
        /// </summary>
        public  Vector3[] GoalPositions = new Vector3[2];
        public Vector3 CentreSpot = new Vector3();
        public Vector2 RenderWorldDims = new Vector2(6.0f, 8.0f);
        /// <summary>
        /// Ad textures that Render cycles onto the last StadModels entry. The list must hold at
        /// least one texture before Render runs, because index 0 is read even after the index
        /// wraps.
        /// </summary>
        public List<Texture2D> mAdFrames = new List<Texture2D>();
        public Texture2D mNetTex;

        /// <summary>
        /// Per-stand placement and computed ad matrices. Unlike StandDef, these exist from
        /// construction; InitializeStandDefinitions sets their LocMat and Width before calling
        /// InitValues.
        /// </summary>
        public StandValues[] StandVals = new StandValues[] { new StandValues(), new StandValues(), new StandValues(), new StandValues() };

        public enum AdFrames
        {
            eBBBLogo4,
            eGalvoLix,
            eBELDENIA
        };

        /// <summary>
        /// Texture matrix whose translation ReInitSkyTex randomises.
        /// </summary>
        Matrix SkyTexmat = Matrix.Identity;
        /// <summary>
        /// Fractional counters that Render advances by elapsed seconds; the integer part picks the
        /// ad frame and the crowd row.
        /// </summary>
        float mFrameIndex = 0.0f;
        float mCrowdTexIndex = 0.0f;

        /// <summary>
        /// Shared arena transform values. Models are scaled uniformly by ArenaScale and lifted to
        /// ArenaZ × ArenaScale ≈ 21.91 for lower entries or UpperArenaZ × ArenaScale ≈ 12.82 for
        /// IsUpper entries. g_VecFactor goes to the crowd effect's Factor parameter.
        /// </summary>
        float ArenaScale = 0.0267f;
        float ArenaZ = 820.5f;
        float UpperArenaZ = 480.0f;
        float g_VecFactor = 0.003091325f;
        Matrix TexRotMat2 = Matrix.CreateRotationZ(MathHelper.Pi);

        /// <summary>
        /// A value type, so loaders must write through the array index, as LoadExtraGraphicsContent
        /// does; changes made to a foreach copy would be lost. Mod and Tex stay null until loaded.
        /// </summary>
        public struct StadiumModelInfo
        {
            public string ModelName;
            public string TextureName;
            public bool IsCrowd, IsUpper, IsPalettised, IsTransparent, IsUnlit;
            public Model Mod;
            public Texture2D Tex;

            public StadiumModelInfo(string MName, string TName, bool _iscrowd, bool _isupper, bool _ispalettised, bool _istrans, bool _IsUnlit)
            {
                ModelName = MName;
                TextureName = TName;
                IsCrowd = _iscrowd;
                IsUpper = _isupper;
                IsPalettised = _ispalettised;
                IsTransparent = _istrans;
                IsUnlit = _IsUnlit;
                Mod = null;
                Tex = null;
            }

        }

        /// <summary>
        /// Holds a stand's placement (LocMat, Width) and the ad-panel matrices InitValues derives
        /// from a StandDefinition. adh and ado are the panel height and depth offsets set by the
        /// outdoor branch.
        /// </summary>
        public class StandValues
        {
            public Matrix[] AdMats;
            public Matrix LocMat = Matrix.Identity;
            public float Width = 1.0f;
            public float adh, ado;
            /// <summary>
            /// Rebuilds AdMats from scratch. In XNA row-vector order each panel matrix applies
            /// scale, then the tilt about X, then the section's translation, then LocMat, so panels
            /// are laid out in stand-local space and then moved to their side of the field.
            /// </summary>
            public  void InitValues(StandDefinition StandDef)
            {
                if (Game.GameMan.IndoorGame)
                {
                    // Indoors, each end of the stand loses IndoorCornerRadius and the rest splits
                    // into NumAdSections - 3 panels; NumAdSections must exceed 3. E.g. stand 0
                    // with WorldDims.X 25.87752 gets (25.87752 - 9.144) / 3 = 5.57784 per panel,
                    // and stands 2 and 3 get 6 panels of 8.62584. adh and ado are not touched
                    // here.
                    Matrix Scale = Matrix.Identity;
                    Matrix AdRot = Matrix.CreateRotationX(-StandDef._adpitch());
                    Matrix ScaleBase = Matrix.Identity, ScaleDisplay = Matrix.Identity;
                    int NumDisplaySections = StandDef.NumAdSections - 3;
                    float SectionWidth = (Width - 2 * Game.PitchRend.IndoorCornerRadius) / NumDisplaySections;
                    Matrix[] SectionStartMats = new Matrix[NumDisplaySections];
                    Matrix[] SectionMats = new Matrix[NumDisplaySections];
                    float CornerInset = Game.PitchRend.IndoorCornerRadius;
                    float CornerRadius = SectionWidth / 2.0f;
                    for (int i = 0; i < NumDisplaySections; i++)
                    {
                        // Centres the panels on the stand origin at X = SectionWidth × (i + 0.5 -
                        // N/2), so with N = 3 the centres fall at -1, 0 and +1 section widths.
                        // Start matrices sit at Z 1.0 and SectionMats at Z 0.5.
                        SectionStartMats[i] = Matrix.CreateTranslation(SectionWidth * (i + 0.5f - NumDisplaySections * 0.5f), 0.0f, 1.0f);
                        SectionMats[i] = Matrix.CreateTranslation(SectionWidth * (i + 0.5f - NumDisplaySections * 0.5f), 0.0f, 0.5f);
                    }

                    // Both panel kinds are half a section wide by 0.75 high.
                    ScaleDisplay.M11 = SectionWidth / 2.0f;
                    ScaleDisplay.M22 = 0.75f;

                    ScaleBase.M11 = SectionWidth / 2.0f;
                    ScaleBase.M22 = 0.75f;

                    AdMats = new Matrix[NumDisplaySections];
                    for (int i = 0; i < NumDisplaySections; i++)
                    {
                        // On a LowSide stand the two middle panels, indices N/2 - 1 and N/2 (2 and
                        // 3 when N = 6), use SectionMats and so sit at Z 0.5 instead of 1.0. Every
                        // other panel uses SectionStartMats.
                        if (StandDef.LowSide)
                        {
                            if (i == NumDisplaySections / 2 || i == NumDisplaySections / 2 - 1)
                            {
                                Matrix temp, temp2;
                                Matrix.Multiply(ref SectionMats[i], ref LocMat, out temp);
                                Matrix.Multiply(ref ScaleDisplay, ref AdRot, out temp2);
                                Matrix.Multiply(ref temp2, ref temp, out AdMats[i]);
                            }
                            else
                            {
                                Matrix temp, temp2;
                                Matrix.Multiply(ref SectionStartMats[i], ref LocMat, out temp);
                                Matrix.Multiply(ref ScaleBase, ref AdRot, out temp2);
                                Matrix.Multiply(ref temp2, ref temp, out AdMats[i]);
                            }
                        }
                        else
                        {
                            Matrix temp, temp2;
                            Matrix.Multiply(ref SectionStartMats[i], ref LocMat, out temp);
                            Matrix.Multiply(ref ScaleBase, ref AdRot, out temp2);
                            Matrix.Multiply(ref temp2, ref temp, out AdMats[i]);
                        }
                    }
                }
                else
                {
                    // Outdoors, the tilted panel sets the offsets: adh = sin(pitch) × adheight ×
                    // 0.625 and ado = -cos(pitch) × adheight × 0.625 - adoffset(). With the
                    // clamped defaults (adheight 1.35, pitch 72°, adoffset 6.0) this gives adh ≈
                    // 0.802 and ado ≈ -6.261.
                    adh = (float)((Math.Sin(StandDef._adpitch()) * StandDef.adheight) * 0.625);
                    ado = -(float)((Math.Cos(StandDef._adpitch()) * StandDef.adheight) * 0.625) - (StandDef.adoffset());

                    Matrix Scale = Matrix.Identity;
                    Matrix AdRot = Matrix.CreateRotationX(-StandDef._adpitch());
                    Matrix ScaleMat = Matrix.Identity;
                    int NumSections = StandDef.NumAdSections;
                    Matrix[] TransMats = new Matrix[NumSections];
                    // SectionWidth is half of one of NumSections equal slices of Width, so each
                    // translation lands on a slice centre. For Width 54.864 and 6 sections it is
                    // 4.572, and slice 1 centres at 4.572 + 9.144 × (1 - 3) = -13.716.
                    float SectionWidth = (Width * 0.5f) / NumSections;

                    for (int i = NumSections - 1; i >= 0; i--)
                    {
                        TransMats[i] = Matrix.CreateTranslation(SectionWidth + Width * (i - NumSections * 0.5f) / NumSections, ado, adh);
                    }
                    // A panel is scaled to half a slice wide (Width / 2N) and adheight × 0.625
                    // high, the same factor used for adh and ado.
                    ScaleMat.M11 = (Width / (NumSections * 2.0f));
                    ScaleMat.M22 = (StandDef.adheight * 0.625f);
                    // Only the inner NumSections - 2 slices get panels: AdMats[i] uses TransMats[i
                    // + 1], so the first and last slices stay empty. NumAdSections must be at
                    // least 2.
                    AdMats = new Matrix[NumSections - 2];
                    for (int i = NumSections - 3; i >= 0; i--)
                    {
                        Matrix mat1, mat2;
                        Matrix.Multiply(ref TransMats[i + 1], ref LocMat, out mat2);
                        Matrix.Multiply(ref ScaleMat, ref AdRot, out mat1);
                        Matrix.Multiply(ref mat1, ref mat2, out AdMats[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Render and RenderTrans draw nothing while this is false. Init clears it, and nothing in
        /// this class sets it true. Initialized makes Init run once.
        /// </summary>
        public bool mActive = false;
        bool Initialized = false;

        /// <summary>
        /// On first use this runs Init, which needs the graphics device for the corner buffers. It
        /// then appends the three ad frames and loads the small logo. Each call with loadAllContent
        /// true appends the frames again, which lengthens the ad cycle in Render.
        /// </summary>
        public void LoadGraphicsContent(bool loadAllContent, ContentManager ContentMan)
        {

            if (loadAllContent)
            {
                // Load graphics content for the game
                if (!Initialized)
                    Init();

                mAdFrames.Add(ContentMan.Load<Texture2D>("Gfx/Ads/AdLogo4"));
                mAdFrames.Add(ContentMan.Load<Texture2D>("Gfx/Ads/GalvoLix"));
                mAdFrames.Add(ContentMan.Load<Texture2D>("Gfx/Ads/Beldenia.com"));

                SmlPitchLogo = ContentMan.Load<Texture2D>("Gfx/Pitch/Logo");
            }
        }

        /// <summary>
        /// Loads field, goal, crowd and net textures plus every arena model and texture. Between
        /// loads it updates the audio engine and, in network games, the network session, so both
        /// keep being serviced while loading holds the caller.
        /// </summary>
        public void LoadExtraGraphicsContent(bool loadAllContent, ContentManager ContentMan)
        {
            if (loadAllContent)
            {
                mGrassTex = ContentMan.Load<Texture2D>("Gfx/Pitch/GrassIndoor");
                Game.audioEngine.Update();
                if (Game.GameMan.NetworkGame)
                    Game.GameMan.GameNet.UpdateNetworkGame();
                mLineTex = ContentMan.Load<Texture2D>("Gfx/Pitch/line");
                Game.audioEngine.Update();
                if (Game.GameMan.NetworkGame)
                    Game.GameMan.GameNet.UpdateNetworkGame();
                mCreaseTex = ContentMan.Load<Texture2D>("Gfx/Pitch/Crease");
                mIndoorGoalAreaTex = ContentMan.Load<Texture2D>("Gfx/Pitch/IndoorGoalArea");
                Game.audioEngine.Update();
                if (Game.GameMan.NetworkGame)
                    Game.GameMan.GameNet.UpdateNetworkGame();
                PitchLogo = ContentMan.Load<Texture2D>("Gfx/Pitch/BELDENIALogo");
                BBBPitchLogo = ContentMan.Load<Texture2D>("Gfx/Pitch/BBB");
                Game.audioEngine.Update();
                if (Game.GameMan.NetworkGame)
                    Game.GameMan.GameNet.UpdateNetworkGame();
                mWoodwork = ContentMan.Load<Texture2D>("Gfx/Pitch/Woodwork");

                mCrowdCelebAsOneTex = ContentMan.Load<Texture2D>("Gfx/Pitch/AllCeleb");
                mCrowdIdleAsOneTex = ContentMan.Load<Texture2D>("Gfx/Pitch/AllIdle");
                Game.audioEngine.Update();
                if (Game.GameMan.NetworkGame)
                    Game.GameMan.GameNet.UpdateNetworkGame();

                // Writes through StadModels[i] because the entries are structs; the same audio and
                // network update runs after each model and texture pair.
                for (int i = 0; i < StadModels.Length; i++)
                {
                    StadModels[i].Mod = ContentMan.Load<Model>(StadModels[i].ModelName);
                    StadModels[i].Tex = ContentMan.Load<Texture2D>(StadModels[i].TextureName);
                    Game.audioEngine.Update();
                    if (Game.GameMan.NetworkGame)
                        Game.GameMan.GameNet.UpdateNetworkGame();
                }

                mNetTex = ContentMan.Load<Texture2D>("Gfx/Pitch/Nettex");
                Game.audioEngine.Update();
                if (Game.GameMan.NetworkGame)
                    Game.GameMan.GameNet.UpdateNetworkGame();
            }
        }

        /// <summary>
        /// 10 m beyond both the far side and the far end, e.g. (64.864, 110.584, 0) on the outdoor
        /// field.
        /// </summary>
        public Vector3 GetTunnelPos()
        {
            Vector3 Pos = new Vector3(WorldDims.X + 10.0f, WorldDims.Y + 10.0f, 0.0f);
            return Pos;
        }

        /// <summary>
        /// 5 m outside the X = 0 sideline, level with the centre line.
        /// </summary>
        public Vector3 GetBenchPos()
        {
            Vector3 Pos = new Vector3(-5.0f, WorldDims.Y * 0.5f, 0.0f);
            return Pos;
        }

        /// <summary>
        /// Picks a random horizontal direction from SetPieceRand and normalises it, then adds a Z
        /// of 20.5 + 2 × brightness and normalises again, so the light stays near vertical. With
        /// brightness 1, Z is 22.5 against a unit horizontal part, about 87.5° of elevation.
        /// </summary>
        private void RandomizeLightDir()
        {
            Vector2 LightDirXY = new Vector2();
            LightDirXY.X = (float)(Game.GameMan.SetPieceRand.NextDouble() - 0.5f);
            LightDirXY.Y = (float)(Game.GameMan.SetPieceRand.NextDouble() - 0.5f);
            GameManager.SafeNormalize(ref LightDirXY);
            Game.GameRenderer.LightDir.X = LightDirXY.X;
            Game.GameRenderer.LightDir.Y = LightDirXY.Y;
            Game.GameRenderer.LightDir.Z = 20.5f + Game.GameRenderer.brightness * 2.0f;
            GameManager.SafeNormalize(ref Game.GameRenderer.LightDir);
        }

        /// <summary>
        /// Order matters. WorldDims and GoalOffset are set for the mode first, because helper
        /// positions, stand widths and placement all read them; InitValues runs last, on clamped
        /// definitions. Brightness is reset to 1 before RandomizeLightDir because the light's Z
        /// depends on it.
        /// </summary>
        public void InitializeStandDefinitions()
        {
            // Fresh definitions on every call, so earlier changes to StandDef entries are
            // discarded.
            StandDef[0] = new StandDefinition();
            StandDef[1] = new StandDefinition();
            StandDef[2] = new StandDefinition();
            StandDef[3] = new StandDefinition();

            StandDef[0].NumAdSections = 6;
            StandDef[1].NumAdSections = 6;
            StandDef[3].LowSide = true;
            if (Game.GameMan.IndoorGame)
            {
                WorldDims.X = 25.87752f;
                WorldDims.Y = 60.899036f;
                GoalOffset = 4.572f;
            }
            else
            {
                WorldDims.X = 54.864f;
                WorldDims.Y = 100.584f;
                GoalOffset = 13.716f;
            }
            UpdateHelperPositions();

            foreach (StandDefinition Def in StandDef)
            {
                Def.SanityCheck();
            }

            // Stand 0 runs along the Y = 0 end, centred at X = WorldDims.X / 2 with no rotation.
            Matrix Mat = Matrix.CreateScale(1.0f);
            Mat.M41 = WorldDims.X * 0.5f;
            StandVals[0].LocMat = Mat;
            StandVals[0].Width = WorldDims.X;

            // Stand 1 is given a half-turn and moved to the far end at Y = WorldDims.Y. The
            // translation is written after the multiply so the rotation does not alter it.
            Matrix Rot = Matrix.CreateRotationZ(MathHelper.Pi);
            Matrix.Multiply(ref Rot, ref Mat, out Mat);
            Mat.M41 = WorldDims.X * 0.5f;
            Mat.M42 = WorldDims.Y;

            StandVals[1].LocMat = Mat;
            StandVals[1].Width = WorldDims.X;

            // Stands 2 and 3 are quarter-turned onto the X = WorldDims.X and X = 0 sides at
            // mid-length, and span WorldDims.Y.
            Rot = Matrix.CreateRotationZ(MathHelper.PiOver2);
            Mat = Matrix.CreateScale(1.0f);
            Matrix.Multiply(ref Rot, ref Mat, out Mat);
            Mat.M41 = WorldDims.X;
            Mat.M42 = WorldDims.Y * 0.5f;

            StandVals[2].LocMat = Mat;
            StandVals[2].Width = WorldDims.Y;

            Rot = Matrix.CreateRotationZ(3.0f * MathHelper.PiOver2);
            Mat = Matrix.CreateScale(1.0f);
            Matrix.Multiply(ref Rot, ref Mat, out Mat);
            Mat.M41 = 0.0f;
            Mat.M42 = WorldDims.Y * 0.5f;

            StandVals[3].LocMat = Mat;
            StandVals[3].Width = WorldDims.Y;

            for (int i = 0; i < 4; i++)
            {
                StandVals[i].InitValues(StandDef[i]);
            }

            // The crowd is reset and brightness returned to full whenever the stands are rebuilt.
            Game.GameMan.mCrowd.ReSet();
            Game.GameRenderer.brightness = 1.0f;

            RandomizeLightDir();
        }

        /// <summary>
        /// Puts the centre spot at the field centre, goal 0 at GoalOffset from the Y = 0 end and
        /// goal 1 the same distance from the far end. Outdoors that gives Y = 13.716 and 86.868.
        /// </summary>
        public void UpdateHelperPositions()
        {
            CentreSpot.X = WorldDims.X * 0.5f;
            CentreSpot.Y = WorldDims.Y * 0.5f;
            CentreSpot.Z = 0.0f;

            GoalPositions[0].X = WorldDims.X * 0.5f;
            GoalPositions[0].Y = GoalOffset;
            GoalPositions[0].Z = 0.0f;

            GoalPositions[1].X = WorldDims.X * 0.5f;
            GoalPositions[1].Y = WorldDims.Y - GoalOffset;
            GoalPositions[1].Z = 0.0f;
        }

        /// <summary>
        /// Runs once; later calls return at once even if WorldDims has changed, so later mode
        /// changes rely on InitializeStandDefinitions to move the goals.
        /// </summary>
        public void Init()
        {
            if (Initialized)
                return;
            Initialized = true;
            mActive = false;

            RandomizeLightDir();

            UpdateHelperPositions();

            InitializeCornerSection();
        }

        /// <summary>
        /// Shifts the sky texture by random offsets in [0, 1) on X and Y through the matrix
        /// translation.
        /// </summary>
        public void ReInitSkyTex()
        {
            SkyTexmat.M41 = (float)(Game.GameMan.SetPieceRand.NextDouble());
            SkyTexmat.M42 = (float)(Game.GameMan.SetPieceRand.NextDouble());
        }

        public void RenderSkyDome()
        {
        }


        /// <summary>
        /// Draws every opaque StadModels entry with one arena transform: lower entries at ArenaZ
        /// and IsUpper entries at UpperArenaZ. Transparent entries are left to RenderTrans. Each
        /// entry picks its effect by flag, checking crowd, then palettised, then unlit, then lit.
        /// </summary>
        public void RenderCornerFlags()
        {
            Matrix mat = Matrix.CreateRotationX(-MathHelper.PiOver2);
            Matrix rmat = Matrix.CreateRotationZ(MathHelper.PiOver2);
            Matrix.Multiply(ref mat, ref rmat, out mat);

            Matrix Scale = Matrix.CreateScale(ArenaScale);
            Matrix.Multiply(ref mat, ref Scale, out mat);

            // The translation goes in after the scale multiply, so ArenaScale shrinks the model
            // but not its placement at the field centre, offset 0.2 in X.
            mat.M41 = WorldDims.X * 0.5f + 0.2f;
            mat.M42 = WorldDims.Y * 0.5f;
            mat.M43 = ArenaZ * ArenaScale;

            Matrix UpperMat = mat;
            UpperMat.M43 = UpperArenaZ * ArenaScale;

            // Resets shared effect parameters that other draws change; e.g. RenderTrans leaves
            // BasicLit tinted at alpha 0.4.
            Game.GameRenderer.Basic.Parameters["TexMat"].SetValue(Matrix.Identity);

            Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(Color.White.ToVector4());
            Game.GameRenderer.BasicLit.Parameters["TintColor"].SetValue(Color.White.ToVector4());
            Game.GameRenderer.BasicLit.Parameters["TexMat"].SetValue(Matrix.Identity);

            // Counts every opaque entry, crowd or not, and picks the crowd texture column.
            // crowd1.1 is the 18th opaque entry, so n = 17 and its column offset is (17 % 8) ×
            // 0.125 = 0.125.
            int n = 0;
            foreach (StadiumModelInfo smod in StadModels)
            {
                Matrix m = mat;
                if (smod.IsUpper)
                    m = UpperMat;
                if (!smod.IsTransparent)
                {
                    if (smod.IsCrowd)
                    {
                        // Crowds are skipped in training matches, but n still advances, so the
                        // columns stay the same.
                        if (!Game.GameMan.IsTrainingMatch())
                        {
                            Texture2D Tex = mCrowdIdleAsOneTex;
                            if (Game.GameMan.mCrowd.IsCelebrating())
                                Tex = mCrowdCelebAsOneTex;
                            // Crowd UVs use a 0.25 × 0.2 window. The row offset is
                            // (int)mCrowdTexIndex × 0.2, so rows 0 to 4 give offsets 0 to 0.8.
                            Matrix CrowdTexMat = Matrix.CreateScale(0.25f, 0.2f, 1.0f);
                            CrowdTexMat.M42 = (float)((int)mCrowdTexIndex) * 0.2f;
                            CrowdTexMat.M41 = 0.0f + ((n % 8) * 0.125f);
                            Game.GameRenderer.CrowdFromSeats.Parameters["TexMat"].SetValue(CrowdTexMat);
                            Game.GameRenderer.CrowdFromSeats.Parameters["ZOffset"].SetValue(0.01f);
                            Game.GameRenderer.CrowdFromSeats.Parameters["Factor"].SetValue(g_VecFactor);
                            Game.GameRenderer.RenderModelOverrideTex(ref m, smod.Mod, Game.GameRenderer.CrowdFromSeats, Tex);
                        }
                    }
                    else if (smod.IsPalettised)
                    {
                        Vector4[] values;
                        // Palettised seats are recoloured with the away team's Kits[1] shirt
                        // colour as the first palette entry and black as the second.
                        values = new Vector4[] { Game.GameMan.AwayTeam.TeamDefinition.Kits[1].ShirtColor.ToVector4(), Color.Black.ToVector4() };

                        Game.GameRenderer.BasicPalletizerLit.Parameters["Color"].SetValue(values);
                        Game.GameRenderer.RenderModelOverrideTex(ref m, smod.Mod, Game.GameRenderer.BasicPalletizerLit, smod.Tex);
                    }
                    else if (smod.IsUnlit)
                    {
                        Game.GameRenderer.RenderModelOverrideTex(ref m, smod.Mod, Game.GameRenderer.Basic, smod.Tex);
                    }
                    else
                    {
                        Game.GameRenderer.RenderModelOverrideTex(ref m, smod.Mod, Game.GameRenderer.BasicLit, smod.Tex);
                    }
                    n++;
                }
            }
        }

        /// <summary>
        /// Binds the corner mesh and draws it once per pass of the effect's current technique, with
        /// Tex and Transform set as UserTexture and World. Init must have run first, or the buffers
        /// are null.
        /// </summary>
        public  void RenderCornerSection(ref Matrix Transform, Texture2D Tex, Effect effect)
        {
            effect.Parameters["UserTexture"].SetValue(Tex);
            effect.Parameters["World"].SetValue(Transform);
            Game.graphics.GraphicsDevice.VertexDeclaration = Game.GameRenderer.cubeVertexDeclaration;
            Game.graphics.GraphicsDevice.Indices = CornerIndexBuffer;
            Game.graphics.GraphicsDevice.Vertices[0].SetSource(CornerVertexBuffer, 0, VertexPositionNormalTexture.SizeInBytes);
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                    0, 0, NumCornerVerts, 0, NumCornerTris);
                Game.GameRenderer.DIPCallCount++;
                pass.End();
            }
            effect.End();
        }

        void RenderCornerAds()
        {
        }

        public void RenderAds(StandValues StandVal)
        {
        }

        /// <summary>
        /// Builds a quarter-circle wall of 7 columns at 15° steps, each with a vertex at Z 0 and Z
        /// 1. Positions follow (1 - cos a, 1 - sin a), an arc of the unit circle centred at (1, 1)
        /// running from (0, 1) to (1, 0); e.g. a = 30° gives (0.134, 0.5). U runs from 1 to 0 along
        /// the arc, and V is 1 at the base and 0 at the top.
        /// </summary>
        private void InitializeCornerSection()
        {
            new VertexDeclaration(Game.graphics.GraphicsDevice, VertexPositionNormalTexture.VertexElements);

            int Sections = 6;

            VertexPositionNormalTexture[] verts = new VertexPositionNormalTexture[(Sections + 1) * 2];

            float Angle = 0.0f;
            for (int i = 0; i < Sections + 1; i++)
            {
                verts[i * 2] = new VertexPositionNormalTexture(new Vector3(1.0f + -(float)Math.Cos(Angle), 1.0f - (float)Math.Sin(Angle), 0.0f), Vector3.Backward, new Vector2(1.0f - (float)i / (float)Sections, 1.0f));
                verts[i * 2 + 1] = new VertexPositionNormalTexture(new Vector3(1.0f + -(float)Math.Cos(Angle), 1.0f - (float)Math.Sin(Angle), 1.0f), Vector3.Backward, new Vector2(1.0f - (float)i / (float)Sections, 0.0f));
                Angle += MathHelper.PiOver2 / (float)Sections;
            }

            // (Sections + 1) × 2 = 14 vertices.
            NumCornerVerts = verts.Length;

            // Each step i adds two triangles, (2i, 2i+2, 2i+1) and (2i+1, 2i+2, 2i+3). The draw
            // uses only the first Sections × 2 = 12 triangles, which cover the 6 gaps between
            // columns.
            ushort[] Indices = new ushort[(Sections + 1) * 2 * 3];
            for (int i = 0; i < (Sections + 1); i++)
            {
                Indices[i * 3 * 2] = (ushort)(i * 2);
                Indices[i * 3 * 2 + 2] = (ushort)(i * 2 + 1);
                Indices[i * 3 * 2 + 1] = (ushort)(i * 2 + 2);
                Indices[i * 3 * 2 + 3] = (ushort)(i * 2 + 1);
                Indices[i * 3 * 2 + 4] = (ushort)(i * 2 + 2);
                Indices[i * 3 * 2 + 5] = (ushort)(i * 2 + 3);
            }
            NumCornerTris = Sections * 2;
            CornerVertexBuffer = new VertexBuffer(Game.graphics.GraphicsDevice, verts.Length * VertexPositionNormalTexture.SizeInBytes, BufferUsage.WriteOnly);
            CornerVertexBuffer.SetData(verts);

            // 16-bit indices, so the vertex count must stay below 65536; the byte size is
            // Indices.Length × 2.
            CornerIndexBuffer = new IndexBuffer(Game.graphics.GraphicsDevice, Indices.Length * sizeof(short), BufferUsage.None, IndexElementSize.SixteenBits);
            CornerIndexBuffer.SetData(Indices);
        }

        /// <summary>
        /// Draws the away team logo at the field centre and three pairs of logo sprites around it,
        /// all with a quarter turn at Z 0.005 just above the grass. They use the no-Z-write effect,
        /// so they don't hide what is drawn after them.
        /// </summary>
        void RenderLogos(BoundingBox BBox)
        {
            Matrix Orientation = Matrix.Identity;
            Matrix Scale = Matrix.Identity;
            Matrix FlipMat = Matrix.CreateRotationZ(MathHelper.PiOver2);
            Matrix TransMat = Matrix.Identity;

            Texture2D Tex = Game.GameMan.AwayTeam.TeamDefinition.LogoTex;

            // Scales the longest side to 6 and keeps the aspect ratio: a 256 × 128 logo becomes 6
            // × 3.
            float Size = (float)Math.Max(Tex.Width, Tex.Height);
            Scale.M11 = 6.0f * Tex.Width / Size;
            Scale.M22 = 6.0f * Tex.Height / Size;
            Scale.M33 = 1.0f;

            FlipMat.M41 = WorldDims.X * 0.5f;
            FlipMat.M42 = WorldDims.Y * 0.5f;
            FlipMat.M43 = 0.005f;

            Matrix.Multiply(ref Scale, ref FlipMat, out TransMat);
            // The 0.75 alpha tint is set once here and stays on BasicNoZWrite for every sprite
            // below.
            Game.GameRenderer.BasicNoZWrite.Parameters["TintColor"].SetValue(new Color(1.0f, 1.0f, 1.0f, 0.75f).ToVector4());
            Game.GameRenderer.RenderSprite(ref TransMat, Tex, Game.GameRenderer.BasicNoZWrite);


            // Center Pitch Logo
            Scale.M11 = 0.01f * PitchLogo.Width;
            Scale.M22 = 0.01f * PitchLogo.Height;

            // PitchLogo goes at diagonally opposite points 6 across and 15 along from the centre,
            // and the small logos take the other diagonal. Sizes are 0.01 or 0.008 units per
            // texel, so a 512-texel side becomes 5.12 or 4.096.
            FlipMat.M41 = WorldDims.X * 0.5f - 6.0f;
            FlipMat.M42 = WorldDims.Y * 0.5f - 15.0f;
            FlipMat.M43 = 0.005f;

            Matrix.Multiply(ref Scale, ref FlipMat, out TransMat);
            Game.GameRenderer.RenderSprite(ref TransMat, PitchLogo, Game.GameRenderer.BasicNoZWrite);

            FlipMat.M41 = WorldDims.X * 0.5f + 6.0f;
            FlipMat.M42 = WorldDims.Y * 0.5f + 15.0f;

            Matrix.Multiply(ref Scale, ref FlipMat, out TransMat);
            Game.GameRenderer.RenderSprite(ref TransMat, PitchLogo, Game.GameRenderer.BasicNoZWrite);

            // Small Center Pitch Logos
            Scale.M11 = 0.008f * SmlPitchLogo.Width;
            Scale.M22 = 0.008f * SmlPitchLogo.Height;

            FlipMat.M41 = WorldDims.X * 0.5f - 6.0f;
            FlipMat.M42 = WorldDims.Y * 0.5f + 15.0f;

            Matrix.Multiply(ref Scale, ref FlipMat, out TransMat);
            Game.GameRenderer.RenderSprite(ref TransMat, SmlPitchLogo, Game.GameRenderer.BasicNoZWrite);

            FlipMat.M41 = WorldDims.X * 0.5f + 6.0f;
            FlipMat.M42 = WorldDims.Y * 0.5f - 15.0f;

            Matrix.Multiply(ref Scale, ref FlipMat, out TransMat);
            Game.GameRenderer.RenderSprite(ref TransMat, SmlPitchLogo, Game.GameRenderer.BasicNoZWrite);

            // The last pair sits on the centre line, 12 either side of mid-field.
            Scale.M11 = 0.008f * BBBPitchLogo.Width;
            Scale.M22 = 0.008f * BBBPitchLogo.Height;

            FlipMat.M41 = WorldDims.X * 0.5f;
            FlipMat.M42 = WorldDims.Y * 0.5f - 12.0f;

            Matrix.Multiply(ref Scale, ref FlipMat, out TransMat);
            Game.GameRenderer.RenderSprite(ref TransMat, BBBPitchLogo, Game.GameRenderer.BasicNoZWrite);

            FlipMat.M41 = WorldDims.X * 0.5f;
            FlipMat.M42 = WorldDims.Y * 0.5f + 12.0f;

            Matrix.Multiply(ref Scale, ref FlipMat, out TransMat);
            Game.GameRenderer.RenderSprite(ref TransMat, BBBPitchLogo, Game.GameRenderer.BasicNoZWrite);
        }

        /// <summary>
        /// Draws indoor markings in four fast-sprite batches. Each batch is set up with
        /// SetForFastSprite, filled, flushed with KickFastSprites and closed with End before the
        /// next texture is bound.
        /// </summary>
        void RenderIndoorLines(BoundingBox BBox)
        {
            Texture2D Tex = mLineTex;
            Color White = new Color(255, 255, 255, 160);

            Matrix QuarterTurn = new Matrix();
            Matrix LocMatrix = Matrix.Identity;
            Matrix ScaleMatrix = Matrix.Identity;
            QuarterTurn = Matrix.CreateRotationZ(MathHelper.PiOver2);

            // Starts from a half-turn, then overwrites the diagonal with negative scales,
            // linewidth by 8 YARDS (≈ 7.32), for a line at X = YARDS through mid-field drawn under
            // the QuarterTurn batch matrix.
            Matrix Rot = Matrix.CreateRotationZ(MathHelper.Pi);

            Rot.M11 = -linewidth;
            Rot.M22 = -YARDS * 8.0f;
            Rot.M41 = YARDS;
            Rot.M42 = WorldDims.Y * 0.5f;


            Game.GameRenderer.SetForFastSprite(Tex, ref QuarterTurn, Game.GameRenderer.BasicNoZVFetch, 4);
            Game.GameRenderer.FastRenderSprite(ref Rot, Game.GameRenderer.BasicNoZVFetch);
            Game.GameRenderer.KickFastSprites(Game.GameRenderer.BasicNoZVFetch);
            Game.GameRenderer.BasicNoZVFetch.End();

            Game.GameRenderer.SetForFastSprite(Tex, ref LocMatrix, Game.GameRenderer.BasicNoZVFetch, 4);
            // Full-width lines: the centre line plus two more 9 YARDS (≈ 8.23) either side of it.
            ScaleMatrix.M41 = WorldDims.X * 0.5f;
            ScaleMatrix.M11 = WorldDims.X * 0.5f;
            ScaleMatrix.M22 = linewidth;
            ScaleMatrix.M42 = WorldDims.Y * 0.5f;
            Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);

            ScaleMatrix.M42 = WorldDims.Y * 0.5f - YARDS * 9.0f;
            Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);

            ScaleMatrix.M42 = WorldDims.Y * 0.5f + YARDS * 9.0f;
            Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);


            ScaleMatrix.M22 = thicklinewidth;
            // Short lines half a yard either side of X = YARDS × 0.5, placed 8 YARDS either side
            // of mid-field.
            ScaleMatrix.M41 = YARDS * 0.5f;
            ScaleMatrix.M11 = YARDS * 0.5f;
            ScaleMatrix.M22 = linewidth;

            ScaleMatrix.M42 = WorldDims.Y * 0.5f - YARDS * 8f;
            Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);

            ScaleMatrix.M42 = WorldDims.Y * 0.5f + YARDS * 8f;
            Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);

            Game.GameRenderer.KickFastSprites(Game.GameRenderer.BasicNoZVFetch);
            Game.GameRenderer.BasicNoZVFetch.End();

            Tex = mIndoorGoalAreaTex;
            Game.GameRenderer.SetForFastSprite(Tex, ref LocMatrix, Game.GameRenderer.BasicNoZVFetch, 4);

            // Goal-area sprites, 2.74 on each axis, at both goals; the far one is mirrored in both
            // axes.
            Rot = Matrix.CreateRotationZ(MathHelper.Pi);

            Rot.M11 = -2.74f;
            Rot.M22 = -2.74f;
            Rot.M41 = WorldDims.X * 0.5f;
            Rot.M42 = WorldDims.Y - GoalOffset;

            Game.GameRenderer.FastRenderSprite(ref Rot, Game.GameRenderer.BasicNoZVFetch);

            ScaleMatrix.M41 = WorldDims.X * 0.5f;
            ScaleMatrix.M42 = GoalOffset;
            ScaleMatrix.M11 = 2.74f;
            ScaleMatrix.M22 = 2.74f;

            Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);

            ScaleMatrix.M41 = WorldDims.X * 0.5f;
            ScaleMatrix.M42 = WorldDims.Y * 0.5f;

            Game.GameRenderer.KickFastSprites(Game.GameRenderer.BasicNoZVFetch);
            Game.GameRenderer.BasicNoZVFetch.End();

            // Draws the crease texture first at the centre spot, using the goal-area scale still
            // in ScaleMatrix, then at X = WorldDims.X with scale 3.048 (10 × FEET).
            Game.GameRenderer.SetForFastSprite(mCreaseTex, ref LocMatrix, Game.GameRenderer.BasicNoZVFetch, 4);
            Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);

            ScaleMatrix.M41 = WorldDims.X;
            ScaleMatrix.M11 = 3.048f;
            ScaleMatrix.M22 = 3.048f;
            Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);



            Game.GameRenderer.KickFastSprites(Game.GameRenderer.BasicNoZVFetch);
            Game.GameRenderer.BasicNoZVFetch.End();
        }

        /// <summary>
        /// Draws the outdoor markings. Each line is drawn only if the visible ground box BBox
        /// straddles that line's coordinate. E.g. with BBox.Y from 40 to 70 on the 100.584 field,
        /// the centre line at 50.292 is the only cross-field line drawn.
        /// </summary>
        void RenderLines(BoundingBox BBox)
        {

            Texture2D Tex = mLineTex;
            Color White = new Color(255, 255, 255, 160);

            Matrix QuarterTurn = new Matrix();
            Matrix LocMatrix = Matrix.Identity;
            Matrix ScaleMatrix = Matrix.Identity;
            QuarterTurn = Matrix.CreateRotationZ(MathHelper.PiOver2);

            // End Boundary Lines
            Game.GameRenderer.SetForFastSprite(Tex, ref LocMatrix, Game.GameRenderer.BasicNoZVFetch, 4);

            ScaleMatrix.M41 = WorldDims.X * 0.5f;
            ScaleMatrix.M11 = WorldDims.X * 0.5f;
            ScaleMatrix.M22 = linewidth;

            if (BBox.Min.Y < WorldDims.Y * 0.5f && BBox.Max.Y > WorldDims.Y * 0.5f)
            {
                ScaleMatrix.M42 = WorldDims.Y * 0.5f;
                Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);
            }
            if (BBox.Min.Y < 0 && BBox.Max.Y > 0)
            {
                ScaleMatrix.M42 = 0.0f;
                Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);
            }
            if (BBox.Min.Y < WorldDims.Y && BBox.Max.Y > WorldDims.Y)
            {
                ScaleMatrix.M42 = WorldDims.Y;
                Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);
            }
            if (BBox.Min.Y < WorldDims.Y - (YARDS * 35f) && BBox.Max.Y > WorldDims.Y - (YARDS * 35f))
            {
                ScaleMatrix.M42 = WorldDims.Y - (YARDS * 35f);
                Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);
            }
            if (BBox.Min.Y < YARDS * 35f && BBox.Max.Y > -(YARDS * 35f))
            {
                ScaleMatrix.M42 = YARDS * 35f;
                Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);
            }
            Game.GameRenderer.KickFastSprites(Game.GameRenderer.BasicNoZVFetch);
            Game.GameRenderer.BasicNoZVFetch.End();

            // Mid Way Line
            Game.GameRenderer.SetForFastSprite(Tex, ref QuarterTurn, Game.GameRenderer.BasicNoZVFetch, 4);

            // Lengthwise lines under the QuarterTurn batch matrix. The sidelines at X = 0 and X =
            // WorldDims.X run the full length.
            ScaleMatrix = Matrix.Identity;
            ScaleMatrix.M22 = WorldDims.Y * 0.5f;
            ScaleMatrix.M42 = WorldDims.Y * 0.5f;
            ScaleMatrix.M11 = linewidth;
            if (BBox.Min.X < 0 && BBox.Max.X > 0)
            {
                ScaleMatrix.M41 = 0f;
                Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);
            }
            if (BBox.Min.X < WorldDims.X && BBox.Max.X > WorldDims.X)
            {
                ScaleMatrix.M41 = WorldDims.X;
                Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);
            }


            ScaleMatrix = Matrix.Identity;
            ScaleMatrix.M22 = YARDS * 17.5f;
            ScaleMatrix.M42 = YARDS * 17.5f;
            ScaleMatrix.M11 = linewidth;
            if (BBox.Min.X < WorldDims.X - (YARDS * 10f) && BBox.Max.X > WorldDims.X - (YARDS * 10f))
            {
                ScaleMatrix.M41 = WorldDims.X - (YARDS * 10f);
                ScaleMatrix.M42 = YARDS * 17.5f;
                Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);
            }
            if (BBox.Min.X < YARDS * 10f && BBox.Max.X > YARDS * 10f)
            {
                ScaleMatrix.M41 = YARDS * 10f;
                ScaleMatrix.M42 = YARDS * 17.5f;
                Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);
            }

            if (BBox.Min.X < WorldDims.X - (YARDS * 10f) && BBox.Max.X > WorldDims.X - (YARDS * 10f))
            {
                ScaleMatrix.M41 = WorldDims.X - (YARDS * 10f);
                ScaleMatrix.M42 = WorldDims.Y - (YARDS * 17.5f);
                Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);
            }
            if (BBox.Min.X < YARDS * 10f && BBox.Max.X > YARDS * 10f)
            {
                ScaleMatrix.M41 = YARDS * 10f;
                ScaleMatrix.M42 = WorldDims.Y - (YARDS * 17.5f);
                Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);
            }

            // The same two sideline offsets get 20 YARDS lines centred on the centre line.
            ScaleMatrix.M22 = YARDS * 10;
            ScaleMatrix.M42 = YARDS * 10;
            if (BBox.Min.X < WorldDims.X - (YARDS * 10f) && BBox.Max.X > WorldDims.X - (YARDS * 10f))
            {
                ScaleMatrix.M41 = WorldDims.X - (YARDS * 10f);
                ScaleMatrix.M42 = WorldDims.Y * 0.5f;
                Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);
            }
            if (BBox.Min.X < YARDS * 10f && BBox.Max.X > YARDS * 10f)
            {
                ScaleMatrix.M41 = YARDS * 10f;
                ScaleMatrix.M42 = WorldDims.Y * 0.5f;
                Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);
            }

            Game.GameRenderer.KickFastSprites(Game.GameRenderer.BasicNoZVFetch);
            Game.GameRenderer.BasicNoZVFetch.End();

            // Crease sprites, 2.74 on each axis, at both goal positions.
            Game.GameRenderer.SetForFastSprite(mCreaseTex, ref LocMatrix, Game.GameRenderer.BasicNoZVFetch, 4);

            ScaleMatrix.M11 = 2.74f;
            ScaleMatrix.M22 = 2.74f;
            ScaleMatrix.M41 = WorldDims.X * 0.5f;
            ScaleMatrix.M42 = WorldDims.Y - GoalOffset;
            Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);

            ScaleMatrix.M41 = WorldDims.X * 0.5f;
            ScaleMatrix.M42 = GoalOffset;
            Game.GameRenderer.FastRenderSprite(ref ScaleMatrix, Game.GameRenderer.BasicNoZVFetch);

            Game.GameRenderer.KickFastSprites(Game.GameRenderer.BasicNoZVFetch);
            Game.GameRenderer.BasicNoZVFetch.End();
        }

        void RenderProLines(BoundingBox BBox)
        {
        }

        /// <summary>
        /// Builds the net as a five-vertex strip drawn as three triangles: the bottom and top of
        /// each post's line, plus one apex on the ground at -2 × netstep in local Y. netstep is
        /// half the mouth width, 0.915 outdoors (1.83 wide) or 0.61 indoors (1.22), matching
        /// MaxWidth in RenderGoalPosts.
        /// </summary>
        void RenderNet(ref Matrix Mat, Effect eff)
        {
            VertexPositionTexture[] netVerts = new VertexPositionTexture[5];
            float netstep = 0.915f;
            if (Game.GameMan.IndoorGame)
                netstep = 0.61f;

            netVerts[0] = new VertexPositionTexture(new Vector3(-netstep, 0, 0.0f), new Vector2(0.0f, 1.0f));
            netVerts[1] = new VertexPositionTexture(new Vector3(-netstep, 0, netstep * 2.0f), new Vector2(1.0f, 1.0f));
            netVerts[2] = new VertexPositionTexture(new Vector3(0.0f, -netstep * 2, 0.0f), new Vector2(0.0f, 0.0f));
            netVerts[3] = new VertexPositionTexture(new Vector3(netstep, 0, netstep * 2.0f), new Vector2(1.0f, 0.0f));
            netVerts[4] = new VertexPositionTexture(new Vector3(netstep, 0.0f, 0.0f), new Vector2(0.0f, 1.0f));

            Game.GameRenderer.RenderUserPrims(Mat, mNetTex, PrimitiveType.TriangleStrip, netVerts, 3, eff);
        }

        /// <summary>
        /// For each goal whose box passes BoxIntersects, draws projected shadows of the crossbar,
        /// net and posts, then the lit woodwork, back struts and net. Both goals use 1.83 outdoors
        /// or 1.22 indoors for height and width, with b = 0.0175 as the bar thickness scale.
        /// </summary>
        void RenderGoalPosts()
        {
            float b, maxht, netstep;

            b = 0.0175f;
            maxht = 1.83f;
            netstep = 0.035f;
            float MaxWidth = 1.83f;
            float ht = 1.83f;
            if (Game.GameMan.IndoorGame)
            {
                maxht = 1.22f;
                MaxWidth = 1.22f;
                ht = 1.22f;
            }

            Vector3 v1, v2;

            v1 = new Vector3();
            v2 = new Vector3();

            v1.X = -MaxWidth * 0.5f + WorldDims.X * 0.5f;
            v1.Y = -b + GoalOffset;
            v1.Z = 0;

            v2.X = MaxWidth * 0.5f + WorldDims.X * 0.5f;
            v2.Y = b + GoalOffset;
            v2.Z = maxht + netstep;

            Matrix Orientation = Matrix.Identity;
            Matrix Scale = Matrix.Identity;
            // The cull box spans the mouth in X, b either side of the goal line in Y, and from the
            // ground to maxht + netstep in Z.
            BoundingBox GoalBox = new BoundingBox(v1, v2);

            if (Game.GameRenderer.BoxIntersects(ref GoalBox))
            {
                Matrix shadMat = Matrix.Identity;
                Matrix shadworldMat = Matrix.Identity;
                Matrix projMat = Game.GameRenderer.CurrentShadProjMat();

                // Shadow pass: the stencil test passes only where the stencil equals 0 and
                // increments it, so the first shadow piece to cover a pixel darkens it and
                // overlapping pieces don't stack.
                Game.graphics.GraphicsDevice.RenderState.StencilEnable = true;
                Game.graphics.GraphicsDevice.RenderState.ReferenceStencil = 0;
                Game.graphics.GraphicsDevice.RenderState.StencilFunction = CompareFunction.Equal;
                Game.graphics.GraphicsDevice.RenderState.StencilPass = StencilOperation.Increment;

                shadMat.M41 = 0.5f * WorldDims.X;
                shadMat.M42 = GoalOffset;
                shadMat.M43 = ht;
                shadMat.M11 = MaxWidth * 0.5f;
                shadMat.M22 = b;
                shadMat.M33 = b;
                // Shadow geometry is the same local transform multiplied by CurrentShadProjMat.
                Matrix.Multiply(ref shadMat, ref projMat, out shadworldMat);

                Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(Game.GameRenderer.CurrentShadowColour().ToVector4());
                Game.GameRenderer.RenderCube(ref shadworldMat, Game.PlayerRend.Shadowtex, Game.GameRenderer.Basic);
                Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(Color.Orange.ToVector4());

                shadMat.M43 = 0.0f;
                shadMat.M11 = 1.0f;
                shadMat.M22 = 1.0f;
                shadMat.M33 = 1.0f;

                Matrix temp = shadMat;

                // Culling is off for the two-sided net and is restored to counter-clockwise
                // culling afterwards.
                Game.graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;
                Matrix.Multiply(ref shadMat, ref projMat, out shadworldMat);
                RenderNet(ref shadworldMat, Game.GameRenderer.BasicColSwap);
                Game.graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

                shadMat.M41 = WorldDims.X * 0.5f - MaxWidth * 0.5f;
                shadMat.M43 = maxht * 0.5f;
                shadMat.M11 = b;
                shadMat.M22 = b;
                shadMat.M33 = maxht / 2.0f;
                Matrix.Multiply(ref shadMat, ref projMat, out shadworldMat);
                Game.GameRenderer.RenderCube(ref shadworldMat, Game.PlayerRend.Shadowtex, Game.GameRenderer.Basic);

                shadMat.M41 = WorldDims.X * 0.5f + MaxWidth * 0.5f;
                Matrix.Multiply(ref shadMat, ref projMat, out shadworldMat);
                Game.GameRenderer.RenderCube(ref shadworldMat, Game.PlayerRend.Shadowtex, Game.GameRenderer.Basic);

                // Stencil is off for the visible woodwork, which reuses the same local matrices
                // without the shadow projection.
                Game.graphics.GraphicsDevice.RenderState.StencilEnable = false;

                shadMat.M41 = 0.5f * WorldDims.X;
                shadMat.M42 = GoalOffset;
                shadMat.M43 = ht;
                shadMat.M11 = MaxWidth * 0.5f;
                shadMat.M22 = b;
                shadMat.M33 = b;
                Game.GameRenderer.RenderCube(ref shadMat, mWoodwork, Game.GameRenderer.BasicLit);

                shadMat.M43 = 0.0f;
                shadMat.M11 = 1.0f;
                shadMat.M22 = 1.0f;
                shadMat.M33 = 1.0f;
                temp = shadMat;


                shadMat.M41 = WorldDims.X * 0.5f - MaxWidth * 0.5f;
                shadMat.M43 = maxht * 0.5f;
                shadMat.M11 = b;
                shadMat.M22 = b;
                shadMat.M33 = maxht / 2.0f;
                Game.GameRenderer.RenderCube(ref shadMat, mWoodwork, Game.GameRenderer.BasicLit);

                shadMat.M41 = WorldDims.X * 0.5f + MaxWidth * 0.5f;
                Game.GameRenderer.RenderCube(ref shadMat, mWoodwork, Game.GameRenderer.BasicLit);

                // Back struts are boxes 0.25 × maxht × 2.236 long (≈ 1.023 outdoors), turned
                // atan2(2, 1) ≈ 63.4° either way and set g/2 either side of centre and g behind
                // the goal line.
                Matrix FlipMatA = Matrix.CreateScale((maxht * 0.25f) * 2.236f, b, b);

                float g = 0.915f;
                if (Game.GameMan.IndoorGame)
                    g = 0.61f;
                float angle = -(float)Math.Atan2(2.0f, 1.0f);
                Matrix RotMat1 = Matrix.CreateRotationZ(angle);
                RotMat1.M41 = 0.5f * WorldDims.X - g * 0.5f;
                RotMat1.M42 = GoalOffset - g;
                Matrix.Multiply(ref FlipMatA, ref RotMat1, out shadMat);
                Game.GameRenderer.RenderCube(ref shadMat, mWoodwork, Game.GameRenderer.BasicLit);
                RotMat1 = Matrix.CreateRotationZ(-angle);
                RotMat1.M41 = 0.5f * WorldDims.X + g * 0.5f;
                RotMat1.M42 = GoalOffset - g;
                Matrix.Multiply(ref FlipMatA, ref RotMat1, out shadMat);
                Game.GameRenderer.RenderCube(ref shadMat, mWoodwork, Game.GameRenderer.BasicLit);

                Game.graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;
                // The net uses temp, the goal position at unit scale, saved before the post
                // matrices overwrote shadMat.
                RenderNet(ref temp, Game.GameRenderer.BasicNoCol);
                Game.graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

            }
            // Second goal: the same box moved to WorldDims.Y - GoalOffset.
            v1.Y = WorldDims.Y - GoalOffset - b;
            v2.Y = WorldDims.Y - GoalOffset + b;

            BoundingBox Goal2Box = new BoundingBox(v1, v2);

            if (Game.GameRenderer.BoxIntersects(ref Goal2Box))
            {
                Matrix shadMat = Matrix.Identity;
                Matrix shadworldMat = Matrix.Identity;
                Matrix projMat = Game.GameRenderer.CurrentShadProjMat();

                Game.graphics.GraphicsDevice.RenderState.StencilEnable = true;
                Game.graphics.GraphicsDevice.RenderState.ReferenceStencil = 0;
                Game.graphics.GraphicsDevice.RenderState.StencilFunction = CompareFunction.Equal;
                Game.graphics.GraphicsDevice.RenderState.StencilPass = StencilOperation.Increment;

                shadMat.M41 = 0.5f * WorldDims.X;
                shadMat.M43 = ht;
                shadMat.M11 = MaxWidth * 0.5f;
                shadMat.M22 = b;
                shadMat.M33 = b;
                shadMat.M42 = WorldDims.Y - GoalOffset;
                Matrix.Multiply(ref shadMat, ref projMat, out shadworldMat);

                Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(Game.GameRenderer.CurrentShadowColour().ToVector4());
                Game.GameRenderer.RenderCube(ref shadworldMat, Game.PlayerRend.Shadowtex, Game.GameRenderer.Basic);
                Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(Color.Orange.ToVector4());

                shadMat.M43 = 0.0f;
                shadMat.M11 = 1.0f;
                shadMat.M22 = 1.0f;
                shadMat.M33 = 1.0f;

                // The far net is given a half-turn about Z, so its apex points towards the far
                // end.
                Matrix RotMat = Matrix.CreateRotationZ(MathHelper.Pi);
                Matrix.Multiply(ref RotMat, ref shadMat, out RotMat);
                Game.graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;
                Matrix.Multiply(ref RotMat, ref projMat, out shadworldMat);
                RenderNet(ref shadworldMat, Game.GameRenderer.BasicColSwap);
                Game.graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

                shadMat.M41 = WorldDims.X * 0.5f - MaxWidth * 0.5f;
                shadMat.M43 = maxht * 0.5f;
                shadMat.M11 = b;
                shadMat.M22 = b;
                shadMat.M33 = maxht / 2.0f;
                shadMat.M42 = WorldDims.Y - GoalOffset;
                shadworldMat = shadMat * projMat;
                Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(Game.GameRenderer.CurrentShadowColour().ToVector4());
                Game.GameRenderer.RenderCube(ref shadworldMat, Game.PlayerRend.Shadowtex, Game.GameRenderer.Basic);

                shadMat.M41 = WorldDims.X * 0.5f + MaxWidth * 0.5f;
                Matrix.Multiply(ref shadMat, ref projMat, out shadworldMat);
                Game.GameRenderer.RenderCube(ref shadworldMat, Game.PlayerRend.Shadowtex, Game.GameRenderer.Basic);

                Game.graphics.GraphicsDevice.RenderState.StencilEnable = false;

                shadMat.M41 = 0.5f * WorldDims.X;
                shadMat.M43 = ht;
                shadMat.M11 = MaxWidth * 0.5f;
                shadMat.M22 = b;
                shadMat.M33 = b;
                shadMat.M42 = WorldDims.Y - GoalOffset;
                Game.GameRenderer.RenderCube(ref shadMat, mWoodwork, Game.GameRenderer.BasicLit);

                shadMat.M43 = 0.0f;
                shadMat.M11 = 1.0f;
                shadMat.M22 = 1.0f;
                shadMat.M33 = 1.0f;
                RotMat = Matrix.CreateRotationZ(MathHelper.Pi);
                Matrix.Multiply(ref RotMat, ref shadMat, out shadworldMat);
                Matrix temp = shadworldMat;

                shadMat.M41 = WorldDims.X * 0.5f - MaxWidth * 0.5f;
                shadMat.M43 = maxht * 0.5f;
                shadMat.M11 = b;
                shadMat.M22 = b;
                shadMat.M33 = maxht / 2.0f;
                shadMat.M42 = WorldDims.Y - GoalOffset;
                Game.GameRenderer.RenderCube(ref shadMat, mWoodwork, Game.GameRenderer.BasicLit);

                shadMat.M41 = WorldDims.X * 0.5f + MaxWidth * 0.5f;
                Game.GameRenderer.RenderCube(ref shadMat, mWoodwork, Game.GameRenderer.BasicLit);

                Matrix FlipMatA = Matrix.CreateScale((maxht * 0.25f) * 2.236f, b, b);
                float g = 0.915f;
                if (Game.GameMan.IndoorGame)
                    g = 0.61f;
                // Far struts use the near angle plus π and sit g beyond the far goal line, at
                // WorldDims.Y - GoalOffset + g.
                float angle = -(float)Math.Atan2(2.0f, 1.0f) + MathHelper.Pi;
                Matrix RotMat1 = Matrix.CreateRotationZ(angle);
                RotMat1.M41 = 0.5f * WorldDims.X + g * 0.5f;
                RotMat1.M42 = WorldDims.Y - (GoalOffset - g);
                Matrix.Multiply(ref FlipMatA, ref RotMat1, out shadMat);
                Game.GameRenderer.RenderCube(ref shadMat, mWoodwork, Game.GameRenderer.BasicLit);
                RotMat1 = Matrix.CreateRotationZ(-angle);
                RotMat1.M41 = 0.5f * WorldDims.X - g * 0.5f;
                RotMat1.M42 = WorldDims.Y - (GoalOffset - g);
                Matrix.Multiply(ref FlipMatA, ref RotMat1, out shadMat);
                Game.GameRenderer.RenderCube(ref shadMat, mWoodwork, Game.GameRenderer.BasicLit);

                Game.graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;
                RenderNet(ref temp, Game.GameRenderer.BasicNoCol);
                Game.graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

            }

            // Leaves Basic's tint white for later draws.
            Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(Color.White.ToVector4());
        }

        /// <summary>
        /// Draws the goals first, then the transparent arena pieces, so the glass is drawn over the
        /// opaque goals.
        /// </summary>
        public void RenderGoals()
        {
            RenderGoalPosts();
            RenderTrans();
        }

        /// <summary>
        /// Draws the IsTransparent StadModels entries with the lower arena transform and BasicLit
        /// at alpha 0.4. It leaves that tint set; RenderCornerFlags resets it to white when it
        /// starts.
        /// </summary>
        public void RenderTrans()
        {
            if (mActive)
            {
                Matrix mat = Matrix.CreateRotationX(-MathHelper.PiOver2);
                Matrix rmat = Matrix.CreateRotationZ(MathHelper.PiOver2);
                Matrix.Multiply(ref mat, ref rmat, out mat);

                Matrix Scale = Matrix.CreateScale(ArenaScale);
                Matrix.Multiply(ref mat, ref Scale, out mat);

                mat.M41 = WorldDims.X * 0.5f + 0.2f;
                mat.M42 = WorldDims.Y * 0.5f;
                mat.M43 = ArenaZ * ArenaScale;

                Game.GameRenderer.BasicLit.Parameters["TintColor"].SetValue(new Color(1.0f, 1.0f, 1.0f, 0.4f).ToVector4());
                Game.GameRenderer.BasicLit.Parameters["TexMat"].SetValue(Matrix.Identity);
                foreach (StadiumModelInfo smod in StadModels)
                {
                    if (smod.IsTransparent)
                    {
                        Game.GameRenderer.RenderModelOverrideTex(ref mat, smod.Mod, Game.GameRenderer.BasicLit, smod.Tex);
                    }
                }
            }
        }

        /// <summary>
        /// Each frame: finds the ground area in view, then draws grass, logos, markings and arena
        /// models for the current mode, and advances the ad and crowd animations. Goals are drawn
        /// by RenderGoals, not here.
        /// </summary>
        public void Render(GameTime gameTime)
        {
            if (mActive)
            {
                byte Val = (byte)(150.0f + Game.GameRenderer.brightness * 105.0f);
                Color pitchColor = new Color(Val, Val, Val, 40);
                Vector3[] ips = new Vector3[4];
                Plane ZPlane = new Plane(0.0f, 0.0f, 1.0f, 0.0f);
                float? ZIntersect = -1.0f;
                for (int i = 0; i < 4; i++)
                {
                    // Casts each near frustum corner towards its far corner and finds where it
                    // meets Z = 0. The hit value scales the unnormalised direction, e.g. near (10,
                    // 0, 20) and far (10, 100, -80) give t = 0.2 and the point (10, 20, 0).
                    Ray rZ = new Ray(Game.GameRenderer.ViewFrustumCorners[i], Game.GameRenderer.ViewFrustumCorners[i + 4] - Game.GameRenderer.ViewFrustumCorners[i]);
                    ZIntersect = rZ.Intersects(ZPlane);
                    // With no hit, the far corner flattened onto the ground stands in for the
                    // intersection.
                    if (!ZIntersect.HasValue)
                    {
                        ips[i] = Game.GameRenderer.ViewFrustumCorners[i + 4];
                        ips[i].Z = 0;
                    }
                    else
                    {
                        Vector3 temp = Game.GameRenderer.ViewFrustumCorners[i + 4] - Game.GameRenderer.ViewFrustumCorners[i];
                        temp *= ZIntersect.Value;
                        ips[i] = Game.GameRenderer.ViewFrustumCorners[i] + temp;
                    }
                }
                bool NeedSkyDome = false;
                // Box around the four ground points, with Z fixed at -1 to 1 so ground-level tests
                // pass.
                BoundingBox BBox = new BoundingBox();
                BBox.Min = ips[0];
                BBox.Min.Z = -1.0f;
                BBox.Max = ips[0];
                BBox.Max.Z = 1.0f;
                for (int i = 1; i < 4; i++)
                {
                    if (ips[i].X < BBox.Min.X)
                        BBox.Min.X = ips[i].X;
                    if (ips[i].X > BBox.Max.X)
                        BBox.Max.X = ips[i].X;
                    if (ips[i].Y < BBox.Min.Y)
                        BBox.Min.Y = ips[i].Y;
                    if (ips[i].Y > BBox.Max.Y)
                        BBox.Max.Y = ips[i].Y;
                }

                // Clamps the box to 15 m beyond the field on each side. NeedSkyDome records
                // whether the view reached past that limit.
                float maxthresh = 15.0f;
                if (BBox.Max.Y > WorldDims.Y + maxthresh)
                {
                    BBox.Max.Y = WorldDims.Y + maxthresh;
                    NeedSkyDome = true;
                }
                if (BBox.Min.Y < -maxthresh)
                {
                    BBox.Min.Y = -maxthresh;
                    NeedSkyDome = true;
                }
                if (BBox.Max.X > WorldDims.X + maxthresh)
                {
                    BBox.Max.X = WorldDims.X + maxthresh;
                    NeedSkyDome = true;
                }
                if (BBox.Min.X < -maxthresh)
                {
                    BBox.Min.X = -maxthresh;
                    NeedSkyDome = true;
                }

                  // Grass is drawn first, so logos and markings can go on top.
                  Game.GameRenderer.RenderPitch(BBox, mGrassTex, Game.GameRenderer.PitchEffect);

                RenderLogos(BBox);

                // Render Pitch Lines
                if (Game.GameMan.IndoorGame)
                {
                    RenderIndoorLines(BBox);
                    RenderCornerFlags();
                }
                else if (Game.GameMan.ProGame)
                {
                    RenderCornerFlags();
                    RenderProLines(BBox);
                }
                else
                {
                    RenderCornerFlags();
                    RenderLines(BBox);
                }

                // Ads change every 20 s (0.05 per second) and crowd rows every 1/3 s (3 per
                // second). With three ad frames the ad cycle repeats every 60 s, and the five
                // crowd rows repeat every 5/3 s.
                mFrameIndex += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 0.05f;
                mCrowdTexIndex += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 3.0f;
                if ((int)mFrameIndex >= (mAdFrames.Count))
                    mFrameIndex = 0.0f;
                // The last StadModels entry is the ad board, so mAdFrames must not be empty here.
                StadModels[StadModels.Length - 1].Tex = mAdFrames[(int)mFrameIndex];
                if ((int)mCrowdTexIndex >= (5))
                    mCrowdTexIndex = 0.0f;

                // Each stand's StandValues goes to RenderAds, then the corner ads are drawn.
                for (int i = 0; i < 4; i++)
                {
                    RenderAds(StandVals[i]);
                }
                RenderCornerAds();

                if (NeedSkyDome)
                    RenderSkyDome();
            }
        }
    }
}
