/*
 * Loads the player meshes, textures, stick models and animation clips for a lacrosse match with
 * XNA, then draws every visible player each frame along with their gear, highlight rings, name
 * tags, sprint bars, pass aids, stencil shadows and off-screen markers. Loading happens in three
 * calls: LoadAnimContent loads meshes, textures, the per-part lookup tables and the idle clip;
 * LoadAnims loads the remaining clips and their timings; LoadGraphicsContent loads fonts and
 * helmet textures and creates the render targets. Each frame, Render(Player) culls a player and
 * queues it in mPlayersToRender, and RenderPlayerLists draws the queue and then empties it.
 * Drawing goes through shared effects on Game.GameRenderer, whose parameters are set just before
 * each draw and stay set afterwards, and through global match state in Game.GameMan.
 */
using System;
using System.Collections.Generic;
using JelloPhysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;
using System.Diagnostics;

namespace Lacrosse
{
    public class PlayerRenderer
    {

        /// <summary>
        /// Off-screen targets sized from Team constants; LoadGraphicsContent recreates them on
        /// every call with PreserveContents.
        /// </summary>
        public RenderTarget2D mShirtRend, mNameRend;

        /// <summary>
        /// Indexed by the PlayerTextures enum and filled in LoadAnimContent; the per-part tables
        /// below point into these entries.
        /// </summary>
        public Texture2D[] mPlayerTextures = new Texture2D[(int)PlayerTextures.eNumPlayerTextures];
        public Texture2D[] HairTex = new Texture2D[2];
        /// <summary>
        /// Static, so every instance shares it; entries are set by TeamDef.eHelmets values and read
        /// in RenderHelmet through Strip.ShirtStyle.
        /// </summary>
        static public Texture2D[] mHelmetTex = new Texture2D[(int)TeamDef.eHelmetStyle.eNumShirtStyles];

        
        public Texture2D HighTex, PassTargetTex, BallHighTex;
        public Texture2D Shadowtex;

        public SpriteFont StreetCred, StreetCredSml;

        /// <summary>
        /// One model per PlayerMeshes slot; the long-stick and goalie-stick models below are kept
        /// separately and replace the eStick slot by stick index.
        /// </summary>
        public Model[] mTestManMeshes = new Model[(int)PlayerMeshes.eNumMeshes];
        public Model mLongStick, mGoalieStick, mShadowMesh;

        /// <summary>
        /// Gate for Render and RenderHighlight, which both return at once while this is false; Init
        /// clears it, and LoadGraphicsContent reads it to decide whether the teams' shirts must be
        /// redrawn.
        /// </summary>
        public bool mActive;

        /// <summary>
        /// Skin colours indexed by PlayerRenderInfo.SkinToneIndex in RenderNewChar, where the
        /// chosen entry replaces slot 0 of the body colour palette; an index outside this array
        /// throws.
        /// </summary>
        public Color[] SkinTones = new Color[] { new Color(254, 202, 178),
			new Color(new Vector4(218/255.0f, 160/255.0f, 122/255.0f, 1)),
			new Color(new Vector4(119/255.0f, 70/255.0f, 53/255.0f, 1)),
			new Color(new Vector4(127/255.0f, 98/255.0f, 83/255.0f, 1)),
			new Color(new Vector4(220/255.0f, 183/255.0f, 157/255.0f, 1)),
			new Color(new Vector4(62/255.0f, 46/255.0f, 31/255.0f, 1)),
			new Color(new Vector4(247/255.0f, 207/255.0f, 183/255.0f, 1)),
			new Color(new Vector4(131/255.0f, 106/255.0f, 86/255.0f, 1)),
			new Color(new Vector4(126/255.0f, 46/255.0f, 13/255.0f, 1)),
			new Color(new Vector4(150/255.0f, 91/255.0f, 57/255.0f, 1)),
			new Color(new Vector4(211/255.0f, 150/255.0f, 90/255.0f, 1))};
        /// <summary>
        /// Default ball-ring tint, used when no controller or set-piece colour applies.
        /// </summary>
        Color BallHighLightColour = new Color(240, 240, 240);

        /// <summary>
        /// Palette indexed by ControllerIndex + 1, so controller -1 reads entry 0; the ten entries
        /// cover controller indices -1 through 8.
        /// </summary>
        Color[] HighlightColours = new Color[] { new Color(new Vector4((float)230 / 255, (float)36 / 255, (float)19 / 255, 1f)), 
            new Color(new Vector4((float)44 / 255, (float)230 / 255, (float)19 / 255, 1f)), 
            new Color(new Vector4((float)27 / 255, (float)61 / 255, (float)234 / 255, 1f)),
			new Color(new Vector4((float)227 / 255, (float)234 / 255, (float)27 / 255, 1f)), 
            new Color(new Vector4((float)27 / 255, (float)235 / 255, (float)235 / 255, 1f)), 
            new Color(new Vector4((float)230 / 255, (float)36 / 255, (float)19 / 255, 1f)),
            new Color(new Vector4((float)27 / 255, (float)61 / 255, (float)234 / 255, 1f)),
            new Color(new Vector4((float)227 / 255, (float)234 / 255, (float)27 / 255, 1f)),
            new Color(new Vector4((float)27 / 255, (float)235 / 255, (float)235 / 255, 1f)),
            new Color(new Vector4((float)230 / 255, (float)36 / 255, (float)19 / 255, 1f))};

        /// <summary>
        /// Per-frame queue, filled by Render after culling and cleared near the end of
        /// RenderPlayerLists once characters, highlights and shadows are drawn.
        /// </summary>
        public List<Player> mPlayersToRender = new List<Player>(25);

        /// <summary>
        /// Anims, AnimModels and AnimSD are parallel arrays indexed by PlayerAnimations: the loaded
        /// model, the SkinningData in its Tag, and that data's "Default Take" clip.
        /// </summary>
        public AnimationClip[] Anims = new AnimationClip[(int)PlayerAnimations.eNumAnims];
        Model[] AnimModels = new Model[(int)PlayerAnimations.eNumAnims];
        public SkinningData[] AnimSD = new SkinningData[(int)PlayerAnimations.eNumAnims];
        /// <summary>
        /// One flag set per PlayerAnimations entry, in enum order, copied onto each clip as it
        /// loads. For example, eShoot (index 2) gets Shot, HoldAtTime and Event, and LoadAnims then
        /// gives it its hold and event times.
        /// </summary>
        AnimationClip.AnimClipFlags[] AnimFlags = new AnimationClip.AnimClipFlags[] {  AnimationClip.AnimClipFlags.RandomiseStart | AnimationClip.AnimClipFlags.Loops, 
            AnimationClip.AnimClipFlags.RandomiseStart | AnimationClip.AnimClipFlags.Loops, 
            AnimationClip.AnimClipFlags.Shot | AnimationClip.AnimClipFlags.HoldAtTime | AnimationClip.AnimClipFlags.Event, 
            AnimationClip.AnimClipFlags.RandomiseStart | AnimationClip.AnimClipFlags.Loops, 
            AnimationClip.AnimClipFlags.None, 
            AnimationClip.AnimClipFlags.RandomiseStart | AnimationClip.AnimClipFlags.Loops, 
            AnimationClip.AnimClipFlags.HoldAtTime | AnimationClip.AnimClipFlags.Event, 
            AnimationClip.AnimClipFlags.RandomiseStart | AnimationClip.AnimClipFlags.Loops,
            AnimationClip.AnimClipFlags.RandomiseStart | AnimationClip.AnimClipFlags.Loops,
            AnimationClip.AnimClipFlags.RandomiseStart | AnimationClip.AnimClipFlags.Loops,
            AnimationClip.AnimClipFlags.RandomiseStart | AnimationClip.AnimClipFlags.Loops,
			AnimationClip.AnimClipFlags.RandomiseStart | AnimationClip.AnimClipFlags.Loops,
			AnimationClip.AnimClipFlags.Loops,
            AnimationClip.AnimClipFlags.None,
			AnimationClip.AnimClipFlags.None,
            AnimationClip.AnimClipFlags.None,
            AnimationClip.AnimClipFlags.Lunge,
			AnimationClip.AnimClipFlags.Catch,
            AnimationClip.AnimClipFlags.Catch,
            AnimationClip.AnimClipFlags.Catch,
			AnimationClip.AnimClipFlags.Catch,
			AnimationClip.AnimClipFlags.RandomiseStart | AnimationClip.AnimClipFlags.Loops,
            AnimationClip.AnimClipFlags.Shot | AnimationClip.AnimClipFlags.HoldAtTime | AnimationClip.AnimClipFlags.Event,
            AnimationClip.AnimClipFlags.Shot | AnimationClip.AnimClipFlags.HoldAtTime | AnimationClip.AnimClipFlags.Event,
            AnimationClip.AnimClipFlags.None,
			AnimationClip.AnimClipFlags.None,
			AnimationClip.AnimClipFlags.None,
            AnimationClip.AnimClipFlags.None,
            AnimationClip.AnimClipFlags.None,
            AnimationClip.AnimClipFlags.Catch,
			AnimationClip.AnimClipFlags.Catch,
			AnimationClip.AnimClipFlags.Catch,
			AnimationClip.AnimClipFlags.None,
			AnimationClip.AnimClipFlags.Loops,
			AnimationClip.AnimClipFlags.None,
			AnimationClip.AnimClipFlags.Lunge | AnimationClip.AnimClipFlags.Shot | AnimationClip.AnimClipFlags.Event,
			AnimationClip.AnimClipFlags.Lunge | AnimationClip.AnimClipFlags.Shot | AnimationClip.AnimClipFlags.Event,
			AnimationClip.AnimClipFlags.None,
			AnimationClip.AnimClipFlags.Lunge | AnimationClip.AnimClipFlags.Catch,
			AnimationClip.AnimClipFlags.None,
			AnimationClip.AnimClipFlags.Shot | AnimationClip.AnimClipFlags.Event,
			AnimationClip.AnimClipFlags.None,
			AnimationClip.AnimClipFlags.None };

        /// <summary>
        /// The order here must match AnimNames and AnimFlags, because all three are read at the
        /// same index; a new clip needs an entry in each, placed before eNumAnims.
        /// </summary>
        public enum PlayerAnimations
        {
            eIdle = 0,
            eRun,
            eShoot,
            eSpeedBurst,
            eDecked,
            eWalk,
            ePass,
            eGoalieIdle,
            eStutterStep,
            eSpeedBurst_Cradle,
            eCradle1,
            eCradle2,
            eStickSwitch,
            eStickCheckUnder,
            eStickCheckSide,
            eStickCheckOver,
            ePush,
            eCatchLow,
            eGroundBall,
            eCatch,
            eCatchHi,
            eSwimDodge,
            eShoot_UnderArm,
            eShoot_SideArm,
            eGroundBallOneHanded,
            eFallFront,
            eFallLeft,
            eFallRight,
            eFallBack,
            eGoalieBlockLo,
            eGoalieBlockHi,
            eGoalieBlockElbow,
            eSitToStand,
            eSitIdle,
            eCeleb,
            eDiveShot,
            eDiveShotL,
            eFaceOffClamp,
            eKneedrop,
            eOneHandedStickCheck,
            eRoundTheBackShot,
            eStickFake,
            eClimbWall,
            eNumAnims
        };    

        /// <summary>
        /// Content paths for the animation models, one per PlayerAnimations entry in the same
        /// order.
        /// </summary>
        String[] AnimNames = new String[] { "Gfx/Players/Anims/Anim_idle", "Gfx/Players/Anims/Animrun", "Gfx/Players/Anims/Anim_shoot", "Gfx/Players/Anims/Anim_speedburst", 
            "Gfx/Players/Anims/Anim_decked", "Gfx/Players/Anims/Anim_walk", "Gfx/Players/Anims/Anim_pass", "Gfx/Players/Anims/Anim_gidle",
            "Gfx/Players/Anims/Anim_stutterstep", "Gfx/Players/Anims/Anim_speedburst_cradle", "Gfx/Players/Anims/Anim_cradle1", "Gfx/Players/Anims/Anim_cradle2",
			"Gfx/Players/Anims/Anim_stickswitch", "Gfx/Players/Anims/Anim_stickchecks_under", "Gfx/Players/Anims/Anim_stickchecks_side", 
			"Gfx/Players/Anims/Anim_stickchecks_over", "Gfx/Players/Anims/Anim_Push", "Gfx/Players/Anims/Anim_CatchLow", "Gfx/Players/Anims/Anim_GroundBallPickup",
			"Gfx/Players/Anims/Anim_Catch", "Gfx/Players/Anims/Anim_CatchHigh", "Gfx/Players/Anims/Anim_SwimDodge", "Gfx/Players/Anims/Anims_ShootUnderArm", 
			"Gfx/Players/Anims/Anim_ShootSideArm", "Gfx/Players/Anims/Anim_GroundBallOneHanded", "Gfx/Players/Anims/Anim_FallFront", "Gfx/Players/Anims/Anim_FallLeft", 
			"Gfx/Players/Anims/Anim_FallRight", "Gfx/Players/Anims/Anim_FallBack", "Gfx/Players/Anims/Anim_GoalieBlock_Low", "Gfx/Players/Anims/Anim_GoalieBlock_High",
			"Gfx/Players/Anims/Anim_GelbowSave", "Gfx/Players/Anims/Anim_Sit_To_Stand", "Gfx/Players/Anims/Anim_Sit_Idle", "Gfx/Players/Anims/Anim_celeb",
		    "Gfx/Players/Anims/Anim_diveshot", "Gfx/Players/Anims/Anim_diveshotL", "Gfx/Players/Anims/Anim_faceoffclamp", "Gfx/Players/Anims/Anim_kneedrop",
            "Gfx/Players/Anims/Anim_onehandedstickcheck", "Gfx/Players/Anims/Anim_roundthebackshot", 
			"Gfx/Players/Anims/anim_stickfake", "Gfx/Players/Anims/anim_climboverboard" };

        /// <summary>
        /// Colour texture for each mesh and each of up to 10 parts, in the order RenderNewChar
        /// walks the parts; slots that are never set stay null.
        /// </summary>
        Texture2D[,] PlayerMeshPartTex = new Texture2D[(int)PlayerMeshes.eNumMeshes, 10];
        /// <summary>
        /// Normal map per mesh part; a null slot means RenderNewChar leaves whatever normal map the
        /// effect already holds.
        /// </summary>
        Texture2D[,] PlayerMeshPartNmlTex = new Texture2D[(int)PlayerMeshes.eNumMeshes, 10];
        /// <summary>
        /// Technique for each mesh part; RenderNewChar compares the effect's current technique with
        /// this entry to decide whether it must end and restart the effect.
        /// </summary>
        EffectTechnique[,] PlayerMeshPartTech = new EffectTechnique[(int)PlayerMeshes.eNumMeshes, 10];

        /// <summary>
        /// RenderNewChar loops over these values in order, so eHelmet (3) is reached before the kit
        /// meshes 5 to 8; its iteration swaps the colour palette they are drawn with.
        /// </summary>
        enum PlayerMeshes
        {
            eBody = 0,
            eChin,
            eGloves,
            eHelmet,
            ePads,
            eGoalieShirt,
            eShirt,
            eShorts,
            eGoalieShorts,
            eStick,
            eNumMeshes
        };

        /// <summary>
        /// Index into mPlayerTextures; the names pair colour (_Clr) and normal (_Nml) maps for each
        /// piece of kit.
        /// </summary>
        enum PlayerTextures
        {
            eCage_Clr = 0,
            eChinStrap_Clr,
            eElbowPads_Clr,
            eElbowPads_Nml,
            eGloves_Clr,
            eGloves_Nml,
            eHelmet_Clr,
            eHelmet_Nml,
            eShirt_Clr,
            eShirt_Nml,
            eShoes_Clr,
            eShoes_Nml,
            eShorts_Clr,
            eShorts_Nml,
            eSkin_Clr,
            eSkin_Nml,
            eSocks_Clr,
            eStickNet_Clr,
            eStick_Clr,
			eGKShorts_Nml,
            eNumPlayerTextures
        };

        public int boneindex = 2;

        /// <summary>
        /// Started in RenderPlayerLists and reset between stages while spewoutput is true; it is
        /// stopped and reset at the end of every RenderPlayerLists call.
        /// </summary>
        Stopwatch AnimRenderTimer = new Stopwatch();

        /// <summary>
        /// Must run after Game.GameRenderer.SkinnedModelAllNml exists, because the technique table
        /// reads it, and before LoadAnims, which loads every clip except index 0.
        /// </summary>
        public void LoadAnimContent(bool loadAllContent, ContentManager ContentMan)
        {
            // Loaded into the slots of the PlayerMeshes enum; the goalie shirt and shorts have
            // their own models and are chosen by StickIndex at draw time.
            mTestManMeshes[(int)PlayerMeshes.eBody] = ContentMan.Load<Model>("Gfx/TestPlayer/Body");
            mTestManMeshes[(int)PlayerMeshes.eChin] = ContentMan.Load<Model>("Gfx/TestPlayer/ChinStrap");
            mTestManMeshes[(int)PlayerMeshes.eGloves] = ContentMan.Load<Model>("Gfx/TestPlayer/Gloves");
            mTestManMeshes[(int)PlayerMeshes.eHelmet] = ContentMan.Load<Model>("Gfx/TestPlayer/Helmet");
            mTestManMeshes[(int)PlayerMeshes.ePads] = ContentMan.Load<Model>("Gfx/TestPlayer/Pads");
            mTestManMeshes[(int)PlayerMeshes.eShirt] = ContentMan.Load<Model>("Gfx/TestPlayer/Shirt");
            mTestManMeshes[(int)PlayerMeshes.eShorts] = ContentMan.Load<Model>("Gfx/TestPlayer/Shorts");
            mTestManMeshes[(int)PlayerMeshes.eStick] = ContentMan.Load<Model>("Gfx/TestPlayer/Stick");
            mTestManMeshes[(int)PlayerMeshes.eGoalieShirt] = ContentMan.Load<Model>("Gfx/TestPlayer/GShirt");
            mTestManMeshes[(int)PlayerMeshes.eGoalieShorts] = ContentMan.Load<Model>("Gfx/TestPlayer/GShorts");
            mLongStick = ContentMan.Load<Model>("Gfx/TestPlayer/LongStick");
            mGoalieStick = ContentMan.Load<Model>("Gfx/TestPlayer/GoalieStick");

            mShadowMesh = ContentMan.Load<Model>("Gfx/TestPlayer/ShadowMesh");

            // Textures are loaded first because the per-part tables below copy references out of
            // mPlayerTextures.
            mPlayerTextures[(int)PlayerTextures.eCage_Clr] = ContentMan.Load<Texture2D>("Gfx/TestPlayer/Cage_Clr");
            mPlayerTextures[(int)PlayerTextures.eChinStrap_Clr] = ContentMan.Load<Texture2D>("Gfx/TestPlayer/chinstrap_clr");
            mPlayerTextures[(int)PlayerTextures.eElbowPads_Clr] = ContentMan.Load<Texture2D>("Gfx/TestPlayer/elbowpads_clr");
            mPlayerTextures[(int)PlayerTextures.eElbowPads_Nml] = ContentMan.Load<Texture2D>("Gfx/TestPlayer/elbowpads_nrm");
            mPlayerTextures[(int)PlayerTextures.eGloves_Clr] = ContentMan.Load<Texture2D>("Gfx/TestPlayer/gloves_clr");
            mPlayerTextures[(int)PlayerTextures.eGloves_Nml] = ContentMan.Load<Texture2D>("Gfx/TestPlayer/gloves_nrm");
            mPlayerTextures[(int)PlayerTextures.eHelmet_Clr] = ContentMan.Load<Texture2D>("Gfx/TestPlayer/helmet_clr");
            mPlayerTextures[(int)PlayerTextures.eHelmet_Nml] = ContentMan.Load<Texture2D>("Gfx/TestPlayer/helmet_nrm");
            mPlayerTextures[(int)PlayerTextures.eShirt_Clr] = ContentMan.Load<Texture2D>("Gfx/TestPlayer/shirt_clr");
            mPlayerTextures[(int)PlayerTextures.eShirt_Nml] = ContentMan.Load<Texture2D>("Gfx/TestPlayer/shirt_nrm");
            mPlayerTextures[(int)PlayerTextures.eShoes_Clr] = ContentMan.Load<Texture2D>("Gfx/TestPlayer/shoes_clr");
            mPlayerTextures[(int)PlayerTextures.eShoes_Nml] = ContentMan.Load<Texture2D>("Gfx/TestPlayer/shoe_nrm");
            mPlayerTextures[(int)PlayerTextures.eShorts_Clr] = ContentMan.Load<Texture2D>("Gfx/TestPlayer/shorts_clr");
            mPlayerTextures[(int)PlayerTextures.eShorts_Nml] = ContentMan.Load<Texture2D>("Gfx/TestPlayer/shorts_nrm");
            mPlayerTextures[(int)PlayerTextures.eSkin_Clr] = ContentMan.Load<Texture2D>("Gfx/TestPlayer/skin_clr");
            mPlayerTextures[(int)PlayerTextures.eSkin_Nml] = ContentMan.Load<Texture2D>("Gfx/TestPlayer/skin_nrm");
            mPlayerTextures[(int)PlayerTextures.eSocks_Clr] = ContentMan.Load<Texture2D>("Gfx/TestPlayer/socks_Clr");
            mPlayerTextures[(int)PlayerTextures.eStickNet_Clr] = ContentMan.Load<Texture2D>("Gfx/TestPlayer/sticknet_clr");
            mPlayerTextures[(int)PlayerTextures.eStick_Clr] = ContentMan.Load<Texture2D>("Gfx/TestPlayer/stick_clr");
            // The goalie shorts normal map comes from the strips folder rather than the
            // test-player set.
            mPlayerTextures[(int)PlayerTextures.eGKShorts_Nml] = ContentMan.Load<Texture2D>("Gfx/Strips/goalie_shorts_normal");

            // The body mesh uses the shoe texture on parts 0 and 2 and the skin texture on part 1;
            // the column number is the part's position in the mesh's part list.
            PlayerMeshPartTex[(int)PlayerMeshes.eBody, 0] = mPlayerTextures[(int)PlayerTextures.eShoes_Clr];
            PlayerMeshPartTex[(int)PlayerMeshes.eBody, 1] = mPlayerTextures[(int)PlayerTextures.eSkin_Clr];
            PlayerMeshPartTex[(int)PlayerMeshes.eBody, 2] = mPlayerTextures[(int)PlayerTextures.eShoes_Clr];

            PlayerMeshPartTex[(int)PlayerMeshes.eChin, 0] = mPlayerTextures[(int)PlayerTextures.eChinStrap_Clr];

            PlayerMeshPartTex[(int)PlayerMeshes.eGloves, 0] = mPlayerTextures[(int)PlayerTextures.eGloves_Clr];

            PlayerMeshPartTex[(int)PlayerMeshes.eHelmet, 0] = mPlayerTextures[(int)PlayerTextures.eHelmet_Clr];
            PlayerMeshPartTex[(int)PlayerMeshes.eHelmet, 1] = mPlayerTextures[(int)PlayerTextures.eCage_Clr];

            PlayerMeshPartTex[(int)PlayerMeshes.ePads, 0] = mPlayerTextures[(int)PlayerTextures.eElbowPads_Clr];

            PlayerMeshPartTex[(int)PlayerMeshes.eShirt, 0] = mPlayerTextures[(int)PlayerTextures.eShirt_Clr];

            PlayerMeshPartTex[(int)PlayerMeshes.eShorts, 0] = mPlayerTextures[(int)PlayerTextures.eShorts_Clr];

            PlayerMeshPartTex[(int)PlayerMeshes.eStick, 0] = mPlayerTextures[(int)PlayerTextures.eStick_Clr];
            PlayerMeshPartTex[(int)PlayerMeshes.eStick, 1] = mPlayerTextures[(int)PlayerTextures.eStickNet_Clr];

            PlayerMeshPartTex[(int)PlayerMeshes.eGoalieShirt, 0] = mPlayerTextures[(int)PlayerTextures.eShirt_Clr];
            PlayerMeshPartTex[(int)PlayerMeshes.eGoalieShorts, 0] = mPlayerTextures[(int)PlayerTextures.eShorts_Clr];

            // Meshes with no entry here (chin strap, stick) keep a null normal map slot.
            PlayerMeshPartNmlTex[(int)PlayerMeshes.eBody, 0] = mPlayerTextures[(int)PlayerTextures.eShoes_Nml];
            PlayerMeshPartNmlTex[(int)PlayerMeshes.eBody, 1] = mPlayerTextures[(int)PlayerTextures.eSkin_Nml];
            PlayerMeshPartNmlTex[(int)PlayerMeshes.eBody, 2] = mPlayerTextures[(int)PlayerTextures.eShoes_Nml];

            PlayerMeshPartNmlTex[(int)PlayerMeshes.eShirt, 0] = mPlayerTextures[(int)PlayerTextures.eShirt_Nml];

            PlayerMeshPartNmlTex[(int)PlayerMeshes.eGoalieShorts, 0] = mPlayerTextures[(int)PlayerTextures.eGKShorts_Nml];
            PlayerMeshPartNmlTex[(int)PlayerMeshes.ePads, 0] = mPlayerTextures[(int)PlayerTextures.eElbowPads_Nml];
            PlayerMeshPartNmlTex[(int)PlayerMeshes.eGloves, 0] = mPlayerTextures[(int)PlayerTextures.eGloves_Nml];
            PlayerMeshPartNmlTex[(int)PlayerMeshes.eHelmet, 0] = mPlayerTextures[(int)PlayerTextures.eHelmet_Nml];
            PlayerMeshPartNmlTex[(int)PlayerMeshes.eGoalieShirt, 0] = mPlayerTextures[(int)PlayerTextures.eShirt_Nml];
            PlayerMeshPartNmlTex[(int)PlayerMeshes.eShorts, 0] = mPlayerTextures[(int)PlayerTextures.eShorts_Nml];

            // The technique chosen per part also controls how often RenderNewChar has to restart
            // the effect, since a restart happens only when consecutive parts use different
            // techniques.
            PlayerMeshPartTech[(int)PlayerMeshes.eBody, 0] = Game.GameRenderer.SkinnedModelAllNml.Techniques["SkinnedModelPalTechnique3"];
            PlayerMeshPartTech[(int)PlayerMeshes.eBody, 1] = Game.GameRenderer.SkinnedModelAllNml.Techniques["SkinnedModelPalTechnique1"];
            PlayerMeshPartTech[(int)PlayerMeshes.eBody, 2] = Game.GameRenderer.SkinnedModelAllNml.Techniques["SkinnedModelPalTechnique3"];

            PlayerMeshPartTech[(int)PlayerMeshes.eChin, 0] = Game.GameRenderer.SkinnedModelAllNml.Techniques["SkinnedModelLitTechnique"];

            PlayerMeshPartTech[(int)PlayerMeshes.eGloves, 0] = Game.GameRenderer.SkinnedModelAllNml.Techniques["SkinnedModelPalTechnique2"];
            PlayerMeshPartTech[(int)PlayerMeshes.eHelmet, 0] = Game.GameRenderer.SkinnedModelAllNml.Techniques["SkinnedModelPalTechniqueSpecular"];

            PlayerMeshPartTech[(int)PlayerMeshes.ePads, 0] = Game.GameRenderer.SkinnedModelAllNml.Techniques["SkinnedModelPalTechnique2"];

            PlayerMeshPartTech[(int)PlayerMeshes.eShirt, 0] = Game.GameRenderer.SkinnedModelAllNml.Techniques["SkinnedModelLitTechniqueOverlay"];

            PlayerMeshPartTech[(int)PlayerMeshes.eShorts, 0] = Game.GameRenderer.SkinnedModelAllNml.Techniques["SkinnedModelPalTechnique2"];

            PlayerMeshPartTech[(int)PlayerMeshes.eGoalieShirt, 0] = Game.GameRenderer.SkinnedModelAllNml.Techniques["SkinnedModelLitTechniqueOverlay"];

            PlayerMeshPartTech[(int)PlayerMeshes.eGoalieShorts, 0] = Game.GameRenderer.SkinnedModelAllNml.Techniques["SkinnedModelLitTechnique"];

            PlayerMeshPartTech[(int)PlayerMeshes.eStick, 0] = Game.GameRenderer.SkinnedModelAllNml.Techniques["SkinnedModelNoNormal"];

            // Loads only index 0 (eIdle) so a character can be posed before the rest of the clips
            // arrive; LoadAnims starts its loop at 1.
            for (int i = 0; i < 1; i++)
            {
                AnimModels[i] = ContentMan.Load<Model>(AnimNames[i]);

                // Look up our custom skinning information.
                AnimSD[i] = AnimModels[i].Tag as SkinningData;

                // Throws InvalidOperationException when the model was built without SkinningData,
                // so a wrongly processed asset stops the load at this point.
                if (AnimSD[i] == null)
                    throw new InvalidOperationException("This model does not contain a SkinningData tag.");

                // Look up the bind pose and bone hierarchy data.
                Anims[i] = AnimSD[i].AnimationClips["Default Take"];

                // Each clip takes its behaviour flags from AnimFlags at the same index.
                Anims[i].Flags = AnimFlags[i];
            }
        }

        /// <summary>
        /// Loads every clip from index 1 upward that is not loaded yet, then sets the hold and
        /// event times for the shot and pass clips. Calling it again reloads nothing but reapplies
        /// the timings.
        /// </summary>
        public void LoadAnims(ContentManager ContentMan)
        {
            for (int i = 1; i < (int)PlayerAnimations.eNumAnims; i++)
            {
                // The null check skips clips already present, so a repeated call does no extra
                // loading.
                if (AnimModels[i] == null)
                {
                    AnimModels[i] = ContentMan.Load<Model>(AnimNames[i]);

                    // Look up our custom skinning information.
                    AnimSD[i] = AnimModels[i].Tag as SkinningData;

                    if (AnimSD[i] == null)
                        throw new InvalidOperationException("This model does not contain a SkinningData tag.");

                    // Look up the bind pose and bone hierarchy data.
                    Anims[i] = AnimSD[i].AnimationClips["Default Take"];

                    Anims[i].Flags = AnimFlags[i];
                }

                // The audio engine and, in a network game, the network session are pumped after
                // each clip, so both keep being serviced during this long loop.
                Game.audioEngine.Update();
                if (Game.GameMan.NetworkGame)
                    Game.GameMan.GameNet.UpdateNetworkGame();
            }

            // Must follow the loop, since the clips only exist after loading. eShoot holds its
            // pose at 0.15 s and raises its event at 0.27 s, matching the HoldAtTime and Event
            // flags it got from AnimFlags.
            Anims[(int)PlayerAnimations.eShoot].HoldAtTime = TimeSpan.FromSeconds(0.15f);
            Anims[(int)PlayerAnimations.eShoot].EventTime = TimeSpan.FromSeconds(0.27f);

            // The side-arm and under-arm shots share the same timing: hold at 0.133 s, event at
            // 0.25 s.
            Anims[(int)PlayerAnimations.eShoot_SideArm].HoldAtTime = TimeSpan.FromSeconds(0.133f);
            Anims[(int)PlayerAnimations.eShoot_SideArm].EventTime = TimeSpan.FromSeconds(0.25f);
            Anims[(int)PlayerAnimations.eShoot_UnderArm].HoldAtTime = TimeSpan.FromSeconds(0.133f);
            Anims[(int)PlayerAnimations.eShoot_UnderArm].EventTime = TimeSpan.FromSeconds(0.25f);

            Anims[(int)PlayerAnimations.ePass].HoldAtTime = TimeSpan.FromSeconds(0.15f);
            Anims[(int)PlayerAnimations.ePass].EventTime = TimeSpan.FromSeconds(0.3f);

			// These three shots carry the Event flag but not HoldAtTime, so only an event time is
			// set.
			Anims[(int)PlayerAnimations.eRoundTheBackShot].EventTime = TimeSpan.FromSeconds(0.55f);
			Anims[(int)PlayerAnimations.eDiveShot].EventTime = TimeSpan.FromSeconds(0.8f);
			Anims[(int)PlayerAnimations.eDiveShotL].EventTime = TimeSpan.FromSeconds(0.8f);

            // Textures for the control ring, the pass-target ring and the spinning ball ring used
            // by the highlight methods.
            HighTex = ContentMan.Load<Texture2D>("Gfx/OSD/RedTriHigh");
            PassTargetTex = ContentMan.Load<Texture2D>("Gfx/OSD/PassTarget");
            BallHighTex = ContentMan.Load<Texture2D>("Gfx/OSD/BallHighlight");
        }

        /// <summary>
        /// Fonts and helmet textures load only when loadAllContent is true, but the two render
        /// targets are rebuilt on every call.
        /// </summary>
        public void LoadGraphicsContent(bool loadAllContent, ContentManager ContentMan)
        {
            if (loadAllContent)
            {
                Shadowtex = ContentMan.Load<Texture2D>("Gfx/Players/Shadow");
                StreetCred = ContentMan.Load<SpriteFont>("Gfx/Fonts/StreetCred");
                StreetCredSml = ContentMan.Load<SpriteFont>("Gfx/Fonts/StreetCredSmall");
                mHelmetTex[(int)TeamDef.eHelmets.TEAM_BLAZERS] = ContentMan.Load<Texture2D>("Gfx/Strips/B_Blazers_helmet");
                mHelmetTex[(int)TeamDef.eHelmets.TEAM_BANDITS] = ContentMan.Load<Texture2D>("Gfx/Strips/B_Bandits_helmet");
                mHelmetTex[(int)TeamDef.eHelmets.TEAM_ROUGHNECKS] = ContentMan.Load<Texture2D>("Gfx/Strips/C_Roughnecks_helmet");
                mHelmetTex[(int)TeamDef.eHelmets.TEAM_CUTTHROATS] = ContentMan.Load<Texture2D>("Gfx/Strips/C_M_helmet");
                mHelmetTex[(int)TeamDef.eHelmets.TEAM_RATTLERS] = ContentMan.Load<Texture2D>("Gfx/Strips/E_R_helmet");
                mHelmetTex[(int)TeamDef.eHelmets.TEAM_ORIOLES] = ContentMan.Load<Texture2D>("Gfx/Strips/M_S_helmet");
                mHelmetTex[(int)TeamDef.eHelmets.TEAM_OSPREYS] = ContentMan.Load<Texture2D>("Gfx/Strips/O_T_helmet");
                mHelmetTex[(int)TeamDef.eHelmets.TEAM_PATRIOTS] = ContentMan.Load<Texture2D>("Gfx/Strips/P_W_helmet");
                mHelmetTex[(int)TeamDef.eHelmets.TEAM_ROVERS] = ContentMan.Load<Texture2D>("Gfx/Strips/R_K_helmet");
                mHelmetTex[(int)TeamDef.eHelmets.TEAM_TITANS] = ContentMan.Load<Texture2D>("Gfx/Strips/T_R_helmet");
                mHelmetTex[(int)TeamDef.eHelmets.TEAM_WARRIORS] = ContentMan.Load<Texture2D>("Gfx/Strips/W_S_helmet");
            }

            // A new shirt-sized target is created on every call, with the back buffer's format and
            // multisampling, whether or not loadAllContent is set.
            mShirtRend = new RenderTarget2D(Game.graphics.GraphicsDevice, Team.ShirtTexDim, Team.ShirtTexDim, 1, Game.graphics.GraphicsDevice.PresentationParameters.BackBufferFormat,
                Game.graphics.GraphicsDevice.PresentationParameters.MultiSampleType,
                Game.graphics.GraphicsDevice.PresentationParameters.MultiSampleQuality,
                RenderTargetUsage.PreserveContents);
            mNameRend = new RenderTarget2D(Game.graphics.GraphicsDevice, Team.NameTexWidth, Team.NameTexHeight, 1, Game.graphics.GraphicsDevice.PresentationParameters.BackBufferFormat,
                Game.graphics.GraphicsDevice.PresentationParameters.MultiSampleType,
                Game.graphics.GraphicsDevice.PresentationParameters.MultiSampleQuality,
                RenderTargetUsage.PreserveContents);

            // A freshly created target holds no shirt or name images, so when a match is active
            // both teams are flagged to redraw them in full.
            if (mActive)
            {
                Game.GameMan.HomeTeam.NeedsFullShirtRenderUpdate = true;
                Game.GameMan.AwayTeam.NeedsFullShirtRenderUpdate = true;
            }
        }

        /// <summary>
        /// Clears the active flag, which stops Render and RenderHighlight from doing anything until
        /// something sets it again.
        /// </summary>
        public void Init()
        {
            mActive = false;
        }

        // text in world space
        public void RenderTextInWorldSpace(Vector3 Loc, string Text, Color Col, float scale, ref Vector2 Offset)
        {
            Vector3 tempvec = Vector3.Transform(Loc, Game.GameRenderer.viewproj);

            Vector2 SpriteLocation = new Vector2();

            Viewport viewport = Game.graphics.GraphicsDevice.Viewport;

            // Projects the world point to screen pixels with the renderer's view and projection
            // and an identity world matrix.
            Vector3 ProjLoc = viewport.Project(Loc, Game.GameRenderer.projection, Game.GameRenderer.view, Matrix.Identity);

            // The caller's Offset is subtracted, so passing half the text size centres the string
            // on the projected point.
            SpriteLocation.X = ProjLoc.X - Offset.X;
            SpriteLocation.Y = ProjLoc.Y - Offset.Y;

            // Uses its own Begin/End pair on the menu font batch, so each call is a separate batch
            // draw.
            Game.MenuMan.FontSpriteBatch.Begin();
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Text), SpriteLocation, Col, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            Game.MenuMan.FontSpriteBatch.End();
        }

        public void RenderNearestTime(Player P)
        {
       }

        /// <summary>
        /// Draws a flat strip on the ground from FromVec to ToVec. For From (0,0,0) and To (6,8,3):
        /// the flattened difference is (6,8,0), Dist is 10, the centre is (3,4,0.01), the angle is
        /// atan2(8,6) ≈ 0.93 rad and the X scale is 5.
        /// </summary>
        public void RenderShotHighlight(ref Vector3 FromVec, ref Vector3 ToVec, bool IsAShot)
        {
            Vector3 VecBetween = ToVec - FromVec;

            // Zeroing Z makes the length and angle purely horizontal, so a target above the ground
            // does not tilt or stretch the line.
            VecBetween.Z = 0;
            float Dist = VecBetween.Length();
            Vector3 Pos = FromVec + 0.5f * VecBetween;
            // Puts the strip 0.01 above Z = 0 instead of at the ground height of the endpoints.
            Pos.Z = 0.01f;

            float angle = (float)Math.Atan2(VecBetween.Y, VecBetween.X);

            Matrix AngleMat = Matrix.CreateRotationZ(angle);
            AngleMat.Translation = Pos;
            // The X scale is half the distance and Y gives a thin line; scale is applied before
            // the rotation and translation in the multiply below.
            Matrix ScaleMat = Matrix.CreateScale(Dist / 2, 0.1f, 1);

            Matrix Loc = Matrix.Multiply(ScaleMat, AngleMat);

            Color col1;

            // kicking the ball makes a red line
            if (IsAShot)
            {
                // Both colours have alpha 255 - 186 = 69; only the RGB differs between shots and
                // passes.
                col1 = new Color(255, 55, 55, 255 - 186);
                Game.GameRenderer.BasicNoZWrite.Parameters["TintColor"].SetValue(col1.ToVector4());
            }
            else//passing makes a white line towards your pass reticle
            {
                col1 = new Color(255, 255, 255, 255 - 186);
                Game.GameRenderer.BasicNoZWrite.Parameters["TintColor"].SetValue(col1.ToVector4());
            }
            Game.GameRenderer.RenderSprite(ref Loc, Game.MenuMan.mWhite, Game.GameRenderer.BasicNoZWrite);
        }

        // PassTarget will be true when highlighting passing targets
        public void RenderBallHighlight(ref Matrix Loc, bool PassTarget)
        {
            // Draws a ring at Loc's position: either the static pass-target ring or the spinning
            // ball ring, with the tint chosen from game state.
            Matrix ScaleMat = Matrix.Identity;

            ScaleMat.M11 = 0.624f;
            ScaleMat.M22 = 0.624f;

            Matrix World = Matrix.Identity;
            // Only the translation of Loc is copied, so any rotation the caller passes has no
            // effect on the ring.
            World.M41 = Loc.M41;
            World.M42 = Loc.M42;
            World.M43 = Loc.M43;

            Matrix RotMat;
            // Pass-target rings do not spin; the ball ring turns by 0.01 rad per unit of the
            // ball's HighlightAngle.
            if (PassTarget)
                RotMat = Matrix.Identity;
            else
                RotMat = Matrix.CreateRotationZ(0.01f * Game.GameMan.MatchBall.HighlightAngle);

            // Outside a set piece the ball ring uses a set-piece controller's colour or the
            // default. The else-if below is reached for a non-pass-target only during a set piece,
            // and there it takes the holder's controller colour when someone holds the ball.
            if (!PassTarget && Game.GameMan.GameState != GameManager.eGameState.SetPiece)
            {
                // Both teams must have at least one player, because only player 0 of each team is
                // asked whether the set piece is theirs; the home team is checked first.
                if (Game.GameMan.HomeTeam.mPlayers.Count > 0 && Game.GameMan.AwayTeam.mPlayers.Count > 0)
                {
                    if (Game.GameMan.HomeTeam.mPlayers[0].IsOurSetPiece())
                        Game.GameRenderer.BasicNoZWrite.Parameters["TintColor"].SetValue(GetHighLightColour(Game.GameMan.HomeTeam.SetPieceController, true).ToVector4());
                    else if (Game.GameMan.AwayTeam.mPlayers[0].IsOurSetPiece())
                        Game.GameRenderer.BasicNoZWrite.Parameters["TintColor"].SetValue(GetHighLightColour(Game.GameMan.AwayTeam.SetPieceController, false).ToVector4());
                    else
                        Game.GameRenderer.BasicNoZWrite.Parameters["TintColor"].SetValue(BallHighLightColour.ToVector4());
                }
                else
                    Game.GameRenderer.BasicNoZWrite.Parameters["TintColor"].SetValue(BallHighLightColour.ToVector4());
            }
            else if (Game.GameMan.MatchBall.mRenderHeldBy != null && !PassTarget)
                Game.GameRenderer.BasicNoZWrite.Parameters["TintColor"].SetValue(GetHighLightColour(Game.GameMan.MatchBall.mRenderHeldByContIndex, Game.GameMan.MatchBall.mRenderHeldBy.mHome).ToVector4());
            else
                Game.GameRenderer.BasicNoZWrite.Parameters["TintColor"].SetValue(BallHighLightColour.ToVector4());


            Matrix RotLoc;
            // Combines rotation, then translation, and the next line puts the scale in front,
            // giving scale, spin, then placement for XNA's row-vector matrices.
            Matrix.Multiply(ref RotMat, ref World, out RotLoc);

            Matrix.Multiply(ref ScaleMat, ref RotLoc, out RotLoc);

            // Pass targets use the pass texture and stop here; every other call draws the ball
            // ring texture.
            if (PassTarget)
            {
                Game.GameRenderer.RenderSprite(ref RotLoc, PassTargetTex, Game.GameRenderer.BasicNoZWrite);
                return;
            }
            Game.GameRenderer.RenderSprite(ref RotLoc, BallHighTex, Game.GameRenderer.BasicNoZWrite);
        }

        // renders the highlighter, the name, and the sprint meter
        public void RenderHighlight(ref Matrix Loc, Player P)
        {
            // Draws nothing unless a match is running and the renderer is active.
            if (!Game.GameMan.GameActive)
                return;
            if (!mActive)
                return;

            Matrix ScaleMat = Matrix.Identity;

            Matrix tempLoc;
            // The control ring is scaled to 1.04 × 1.2 = 1.248 in X and Y and left unscaled in Z,
            // then combined with the player's matrix.
            ScaleMat.M11 = 1.04f * 1.2f;
            ScaleMat.M22 = 1.04f * 1.2f;

            ScaleMat.M33 = 1;

            Matrix.Multiply(ref ScaleMat, ref Loc, out tempLoc);

            // The tint is set even for uncontrolled players, because the name tag drawn later uses
            // the same effect and picks up this colour.
            Color temp = GetHighLightColour(P.mPlayerControlled, P.mHome);

            Game.GameRenderer.BasicNoZWrite.Parameters["TintColor"].SetValue(temp.ToVector4());

            // The ring is drawn only for human-controlled players; an AI ball carrier passed in
            // from RenderPlayerLists gets the name tag and ball ring but no control ring.
            if (P.mPlayerControlled >= 0)
                Game.GameRenderer.RenderSprite(ref tempLoc, HighTex, Game.GameRenderer.BasicNoZWrite);

            // highlight ball if player holds it
            if (Game.GameMan.MatchBall.mRenderHeldBy == P && Game.GameMan.MatchBall.mRenderState == Ball.BallStates.BallStateHeld)
                RenderBallHighlight(ref Loc, false);


            // The sprint bar's length is the player's SprintTimer along X with a fixed height of
            // 0.05; the name tag is a fixed 3 × 0.8 quad.
            Matrix SprintScaleMat = Matrix.CreateScale(1f * P.SprintTimer, 0.05f, 1);

            Matrix NameScaleMat = Matrix.CreateScale(3, 0.8f, 1);

            NameScaleMat.Translation = Loc.Translation;
            SprintScaleMat.Translation = Loc.Translation;            

            // With a side-on camera the bar and tag are rotated ±90° and pushed 1.2 and 1.7 along
            // X; with the normal camera they are pushed along Y and turned 180° when the camera is
            // flipped, so they stay readable from the camera.
            if (Game.GameCamera.SideOnCamera[Game.GameSettings.CameraMode])
            {
                Matrix Rotation;
                if (Game.GameMan.CameraFlipped())
                {
                    Rotation = Matrix.CreateRotationZ(-MathHelper.PiOver2);
                    SprintScaleMat.M41 -= 1.2f;
                    NameScaleMat.M41 -= 1.7f;
                }
                else
                {
                    Rotation = Matrix.CreateRotationZ(MathHelper.PiOver2);
                    SprintScaleMat.M41 += 1.2f;
                    NameScaleMat.M41 += 1.7f;
                }

                // The translation is moved into the rotation matrix and cleared from the scale
                // matrix. The multiply then scales, rotates about the quad's own centre, and
                // places it at the offset point; leaving the translation in would rotate the
                // offset about the world origin.
                Rotation.Translation = SprintScaleMat.Translation;
                SprintScaleMat.M41 = 0;
                SprintScaleMat.M42 = 0;
                SprintScaleMat.M43 = 0;

                Matrix.Multiply(ref SprintScaleMat, ref Rotation, out SprintScaleMat);

                Rotation.Translation = NameScaleMat.Translation;
                NameScaleMat.M41 = 0;
                NameScaleMat.M42 = 0;
                NameScaleMat.M43 = 0;

                Matrix.Multiply(ref NameScaleMat, ref Rotation, out NameScaleMat);
            }
            else 
            {
                // When the camera is flipped the Y offset is positive and the quads turn by π;
                // otherwise the negative Y offset alone is enough and no rotation is applied.
                if (Game.GameMan.CameraFlipped())
                {
                    SprintScaleMat.M42 += 1.2f;
                    NameScaleMat.M42 += 1.7f;

                    Matrix Rotation = Matrix.CreateRotationZ(MathHelper.Pi);

                    Rotation.Translation = SprintScaleMat.Translation;
                    SprintScaleMat.M41 = 0;
                    SprintScaleMat.M42 = 0;
                    SprintScaleMat.M43 = 0;

                    Matrix.Multiply(ref SprintScaleMat, ref Rotation, out SprintScaleMat);

                    Rotation.Translation = NameScaleMat.Translation;
                    NameScaleMat.M41 = 0;
                    NameScaleMat.M42 = 0;
                    NameScaleMat.M43 = 0;

                    Matrix.Multiply(ref NameScaleMat, ref Rotation, out NameScaleMat);
                }
                else
                {
                    SprintScaleMat.M42 -= 1.2f;
                    NameScaleMat.M42 -= 1.7f;
                }
            }

            Matrix.CreateRotationZ(-MathHelper.PiOver2);

            // The name texture is drawn for every player that reaches this point, including AI
            // ball carriers.
            Game.GameRenderer.RenderSprite(ref NameScaleMat, P.mNameTex, Game.GameRenderer.BasicNoZWrite);

            // The sprint bar needs both time left on the sprint timer and a human controller.
            if (P.SprintTimer > 0 && P.mPlayerControlled != -1)
                Game.GameRenderer.RenderSprite(ref SprintScaleMat, Game.MenuMan.mWhite, Game.GameRenderer.BasicNoZWrite);
        }

        /// <summary>
        /// Draws the control ring at the screen-edge point for a player who is out of view, fading
        /// it with distance.
        /// </summary>
        void RenderOffScreenMarker(float dist, ref Matrix Loc, Player P)
        {
            Matrix ScaleMat = Matrix.Identity;
            ScaleMat.M11 = 0.624f;
            ScaleMat.M22 = 0.624f;
            ScaleMat.M33 = 1;

            Matrix.Multiply(ref ScaleMat, ref Loc, out ScaleMat);
            
            Color temp = GetHighLightColour(P.mPlayerControlled, P.mHome);

            // Alpha = ((30 - dist) / 30) × 180 + 70, so dist 0 gives 250, dist 15 gives 160 and
            // dist 30 gives 70.
            Game.GameRenderer.BasicNoZ.Parameters["TintColor"].SetValue(new Color(temp.R, temp.G, temp.B, (byte)(((30.0f - dist) / 30.0f) * 180 + 70)).ToVector4());

            Game.GameRenderer.RenderSprite(ref ScaleMat, HighTex, Game.GameRenderer.BasicNoZ);

            // The tint goes back to white because BasicNoZ is shared and later draws expect no
            // tint.
            Game.GameRenderer.BasicNoZ.Parameters["TintColor"].SetValue(Color.White.ToVector4());
        }

        /// <summary>
        /// Highlight colour for front-end screens, based on the controllers' team assignments
        /// rather than the teams' human-player counts.
        /// </summary>
        public Color GetHighLightColourFE(int ControllerIndex)
        {
            // counter how many players we have
            int NumHomePlayers = 0;
            int NumAwayPlayers = 0;

            // Counts controllers assigned to each side; a controller with any other team value
            // counts for neither side.
            foreach (GameManager.ControllerInfo C in Game.GameMan.Controllers)
            {
                if (C.Team == (int)GameManager.eTeam.TEAM_HOME)
                    NumHomePlayers++;
                else if (C.Team == (int)GameManager.eTeam.TEAM_AWAY)
                    NumAwayPlayers++;
            }

            // When a side has more than one controller, team shirt colours cannot tell them apart,
            // so the per-controller palette is used; index -1 returns palette entry 0 before any
            // Controllers lookup.
            if (NumHomePlayers > 1 || NumAwayPlayers > 1 || ControllerIndex == -1)
                return HighlightColours[ControllerIndex + 1];

            bool isHomePlayer = true;

            // A controller with no team (-1) falls through to the palette colour at the end.
            if(Game.GameMan.Controllers[ControllerIndex].Team != -1)
            {
                if (Game.GameMan.Controllers[ControllerIndex].Team == (int)GameManager.eTeam.TEAM_AWAY)
                    isHomePlayer = false;

                // In a network game the kit colour comes from the network team definitions instead
                // of the local team objects.
                if (Game.GameMan.NetworkGame)
                {
                    if (isHomePlayer)
                        return Game.GameMan.GameNet.NetHomeTeamDef.Kits[Game.GameMan.HomeTeamKit].ShirtColor;
                    else
                        return Game.GameMan.GameNet.NetAwayTeamDef.Kits[Game.GameMan.AwayTeamKit].ShirtColor;
                }

                if (isHomePlayer)
                    return Game.GameMan.HomeTeam.TeamDefinition.Kits[Game.GameMan.HomeTeamKit].ShirtColor;
                else
                    return Game.GameMan.AwayTeam.TeamDefinition.Kits[Game.GameMan.AwayTeamKit].ShirtColor;
            }

            return HighlightColours[ControllerIndex + 1];
        }

        /// <summary>
        /// In-match highlight colour: the palette when a side has more than one human player,
        /// otherwise the kit shirt colour of the controller's team, or of argHome's side when
        /// ControllerIndex is -1.
        /// </summary>
        public Color GetHighLightColour(int ControllerIndex, bool argHome)
        {
            // Checked first, so with several humans on one side even controller -1 gets palette
            // entry 0 instead of a kit colour.
            if (Game.GameMan.HomeTeam.NumHumanPlayers > 1 || Game.GameMan.AwayTeam.NumHumanPlayers > 1)
                return HighlightColours[ControllerIndex + 1];

            bool isHomePlayer = true;

            // Must come before the Controllers lookup below, which would fail on index -1.
            if (ControllerIndex == -1)
            {
                if(argHome)
                    return Game.GameMan.HomeTeam.TeamDefinition.Kits[Game.GameMan.HomeTeamKit].ShirtColor;
                else
                    return Game.GameMan.AwayTeam.TeamDefinition.Kits[Game.GameMan.AwayTeamKit].ShirtColor;
            }

            if (Game.GameMan.Controllers[ControllerIndex].Team != -1)
            {
                if (Game.GameMan.Controllers[ControllerIndex].Team == (int)GameManager.eTeam.TEAM_AWAY)
                    isHomePlayer = false;
                if (isHomePlayer)
                    return Game.GameMan.HomeTeam.TeamDefinition.Kits[Game.GameMan.HomeTeamKit].ShirtColor;
                else
                    return Game.GameMan.AwayTeam.TeamDefinition.Kits[Game.GameMan.AwayTeamKit].ShirtColor;
            }

            // Reached only by a controller with no team assigned.
            return HighlightColours[ControllerIndex + 1];
        }

        /// <summary>
        /// True while the shirt editor or the player editor is the current menu screen.
        /// </summary>
        public static bool IsInEditing()
        {
            if (Game.MenuMan.CurrentScreen == Game.MenuMan.ShirtEditMenu || Game.MenuMan.CurrentScreen == Game.MenuMan.PlayerEditScreen)
                return true;
            return false;
        }

        /// <summary>
        /// Draws part 0 (the shaft) of the player's stick at the right-hand bone with the palette
        /// effect and a fixed pair of grey colours.
        /// </summary>
        void RenderShaft(PlayerRenderInfo P)
        {
            Effect R = Game.GameRenderer.BasicPalletizer;

            Vector4[] StickColor1 = new Vector4[] { new Color(145, 145, 145).ToVector4(),
                                                    new Color(245, 245, 245).ToVector4()
                                                    };
            R.Parameters["Color"].SetValue(StickColor1);

            // The stick is placed by the right-hand bone transform alone; no separate world matrix
            // for the player is applied here.
            Matrix StickTrans = P.SkinTransforms[(int)Player.PlayerBones.ebnHand_R];

            ModelMeshCollection CurrentStick = mTestManMeshes[(int)PlayerMeshes.eStick].Meshes;

            // StickIndex 1 selects the long stick and 2 the goalie stick; any other value keeps
            // the default stick.
            if (P.StickIndex == 1)
                CurrentStick = mLongStick.Meshes;
            else if (P.StickIndex == 2)
                CurrentStick = mGoalieStick.Meshes;

            // The default stick's part-0 texture is used whichever of the three stick models is
            // drawn.
            R.Parameters["UserTexture"].SetValue(PlayerMeshPartTex[(int)PlayerMeshes.eStick, 0]);

            R.Parameters["World"].SetValue(StickTrans);
            R.Begin();

            // Only mesh 0, part 0 is drawn; RenderNet draws part 1 of the same mesh.
            ModelMesh tempMod = CurrentStick[0];
            ModelMeshPart tempPart = tempMod.MeshParts[0];

            // Index buffer, vertex declaration and vertex source must all be set before the
            // indexed draw, and the pass must be open around it.
            Game.graphics.GraphicsDevice.Indices = tempMod.IndexBuffer;

            var pass = R.CurrentTechnique.Passes[0];

            pass.Begin();
            Game.graphics.GraphicsDevice.VertexDeclaration = tempPart.VertexDeclaration;
            Game.graphics.GraphicsDevice.Vertices[0].SetSource(tempMod.VertexBuffer, tempPart.StreamOffset, tempPart.VertexStride);

            Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                tempPart.BaseVertex, 0, tempPart.NumVertices,
                                                tempPart.StartIndex, tempPart.PrimitiveCount);
            // DIPCallCount is increased by one per indexed draw so the renderer can count draws.
            Game.GameRenderer.DIPCallCount++;
            pass.End();

            R.End();
        }

        /// <summary>
        /// Draws part 1 of the helmet mesh (the cage texture slot) at the head bone with the lit
        /// effect.
        /// </summary>
        void RenderGrill(PlayerRenderInfo P)
        {
            Effect R = Game.GameRenderer.BasicLit;

            Matrix HelmetTrans = P.SkinTransforms[(int)Player.PlayerBones.ebnHead];

            ModelMeshCollection HelmetMesh = mTestManMeshes[(int)PlayerMeshes.eHelmet].Meshes;

            R.Parameters["UserTexture"].SetValue(PlayerMeshPartTex[(int)PlayerMeshes.eHelmet, 1]);

            R.Parameters["World"].SetValue(HelmetTrans);
            R.Begin();

            ModelMesh tempMod = mTestManMeshes[(int)PlayerMeshes.eHelmet].Meshes[0];
            ModelMeshPart tempPart = tempMod.MeshParts[1];

            Game.graphics.GraphicsDevice.Indices = tempMod.IndexBuffer;

            var pass = R.CurrentTechnique.Passes[0];

            pass.Begin();
            Game.graphics.GraphicsDevice.VertexDeclaration = tempPart.VertexDeclaration;
            Game.graphics.GraphicsDevice.Vertices[0].SetSource(tempMod.VertexBuffer, tempPart.StreamOffset, tempPart.VertexStride);

            Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                tempPart.BaseVertex, 0, tempPart.NumVertices,
                                                tempPart.StartIndex, tempPart.PrimitiveCount);
            Game.GameRenderer.DIPCallCount++;
            pass.End();

            R.End();
        }

        /// <summary>
        /// Same steps as RenderShaft but draws part 1 of the stick with the net texture and a
        /// lighter colour pair.
        /// </summary>
        void RenderNet(PlayerRenderInfo P)
        {
            Effect R = Game.GameRenderer.BasicPalletizer;

            Vector4[] StickColor1 = new Vector4[] { new Color(225, 225, 225).ToVector4(),
                                                    new Color(245, 245, 245).ToVector4()
                                                    };
            R.Parameters["Color"].SetValue(StickColor1);

            Matrix StickTrans = P.SkinTransforms[(int)Player.PlayerBones.ebnHand_R];

            ModelMeshCollection CurrentStick = mTestManMeshes[(int)PlayerMeshes.eStick].Meshes;

            if (P.StickIndex == 1)                
                CurrentStick = mLongStick.Meshes;
            else if(P.StickIndex == 2)
                CurrentStick = mGoalieStick.Meshes;

            R.Parameters["UserTexture"].SetValue(PlayerMeshPartTex[(int)PlayerMeshes.eStick, 1]);

            R.Parameters["World"].SetValue(StickTrans);
            R.Begin();

            ModelMesh tempMod = CurrentStick[0];
            // Part 1 must exist in each of the three stick models, or this index throws.
            ModelMeshPart tempPart = tempMod.MeshParts[1];

            Game.graphics.GraphicsDevice.Indices = tempMod.IndexBuffer;

            var pass = R.CurrentTechnique.Passes[0];

            pass.Begin();
            Game.graphics.GraphicsDevice.VertexDeclaration = tempPart.VertexDeclaration;
            Game.graphics.GraphicsDevice.Vertices[0].SetSource(tempMod.VertexBuffer, tempPart.StreamOffset, tempPart.VertexStride);

            Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                tempPart.BaseVertex, 0, tempPart.NumVertices,
                                                tempPart.StartIndex, tempPart.PrimitiveCount);
            Game.GameRenderer.DIPCallCount++;
            pass.End();

            R.End();
        }

        /// <summary>
        /// Draws all helmet parts at the head bone with the normal-mapped specular effect and the
        /// helmet texture chosen by the strip's style.
        /// </summary>
        void RenderHelmet(PlayerRenderInfo P)
        {
            // Culling is turned off while the helmet draws, so faces seen from behind are drawn
            // too; afterwards it is set to counter-clockwise culling.
            Game.graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;

            Effect R = Game.GameRenderer.BasicLitNmlMapSpec;
            R.CurrentTechnique = Game.GameRenderer.BasicLitNmlMapSpec.Techniques["ModelTechniqueSpecular"];

            // The eye vector is the camera position minus the player's location, the same
            // player-relative offset RenderNewChar uses.
            Vector3 lookDir = Game.GameRenderer.mCamPos - P.PRILocation.Translation;
            R.Parameters["vecEye"].SetValue( new Vector4(lookDir, 1));

            Matrix HelmetTrans = P.SkinTransforms[(int)Player.PlayerBones.ebnHead];

            ModelMeshCollection HelmetMesh = mTestManMeshes[(int)PlayerMeshes.eHelmet].Meshes;

            // mHelmetTex is filled only by LoadGraphicsContent with loadAllContent true, so a
            // style without a loaded texture gives a null texture here.
            R.Parameters["Texture"].SetValue(mHelmetTex[(int)P.Strip.ShirtStyle]);

            R.Parameters["World"].SetValue(HelmetTrans);

            R.Parameters["NormalMap"].SetValue(PlayerMeshPartNmlTex[(int)PlayerMeshes.eHelmet, 0]);
            R.Begin();


            // Unlike RenderGrill, this loop draws every part of every helmet mesh.
            foreach (ModelMesh tempMod in mTestManMeshes[(int)PlayerMeshes.eHelmet].Meshes)
            {
                foreach (ModelMeshPart tempPart in tempMod.MeshParts)
                {
                    Game.graphics.GraphicsDevice.Indices = tempMod.IndexBuffer;

                    var pass = R.CurrentTechnique.Passes[0];

                    pass.Begin();
                    Game.graphics.GraphicsDevice.VertexDeclaration = tempPart.VertexDeclaration;
                    Game.graphics.GraphicsDevice.Vertices[0].SetSource(tempMod.VertexBuffer, tempPart.StreamOffset, tempPart.VertexStride);

                    Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                        tempPart.BaseVertex, 0, tempPart.NumVertices,
                                                        tempPart.StartIndex, tempPart.PrimitiveCount);
                    Game.GameRenderer.DIPCallCount++;
                    pass.End();
                }
            }


            R.End();

            // Every later draw runs with this cull mode, whatever mode was set before
            // RenderHelmet.
            Game.graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

        }

        /// <summary>
        /// Draws the skinned body and kit meshes, switching technique, texture and normal map per
        /// part from the lookup tables. The stick, pads and helmet are skipped here; the stick and
        /// helmet are drawn by their own methods.
        /// </summary>
        public void RenderNewChar(PlayerRenderInfo P)
        {
            Effect R = Game.GameRenderer.SkinnedModelAllNml;

            Matrix[] bindings = P.SkinTransforms;

            Strip CurrentStrip = P.Strip;

            // The per-player shirt overlay texture; it is set once for all parts and used by the
            // overlay techniques.
            R.Parameters["OverlayTexture"].SetValue(P.ShirtTex); 
 
            // Body palette: slot 0 is replaced just below by the skin tone and slot 3 is the
            // strip's shirt colour; the other slots are fixed values.
            Vector4[] PlayerColor1 = new Vector4[]  { new Vector4(0.6f, 0.45f, 0.34f, 1), 
                                                          new Vector4(0.1f, 0.1f, 0.1f, 1), 
                                                          new Vector4(0.2f, 0.2f, 0.1f, 1),
                                                          CurrentStrip.ShirtColor.ToVector4(),
                                                          new Vector4(0.9f, 0.8f, 0.9f, 1),
                                                          new Vector4(0.1f, 0.1f, 0.1f, 1)                                                          
                                                        }; 
            PlayerColor1[0] = SkinTones[P.SkinToneIndex].ToVector4();

            // Kit palette for the meshes drawn after the helmet slot: shirt, base shirt, second
            // short, base short, helmet second and helmet colours.
            Vector4[] StripColor1 = new Vector4[] { CurrentStrip.ShirtColor.ToVector4(),                                                    
                                                    CurrentStrip.BaseShirtColor.ToVector4(),
                                                    CurrentStrip.SecondShortColor.ToVector4(),
                                                    CurrentStrip.BaseShortColor.ToVector4(),
                                                    CurrentStrip.HelmetSecondColor.ToVector4(),
                                                    CurrentStrip.HelmetColor.ToVector4()
                                                    };

            R.Parameters["Color"].SetValue(PlayerColor1);

            // Bone matrices for the skinned shader come from the player's current animation pose.
            R.Parameters["Bones"].SetValue(bindings);

            // Compute camera matrices.
            Vector3 cameraPosition = Game.GameRenderer.mCamPos - P.PRILocation.Translation;

            R.Parameters["vecEye"].SetValue(new Vector4(cameraPosition, 1));

            R.Begin();
            // Walks the PlayerMeshes values in order, so body, chin and gloves use the body
            // palette and everything after eHelmet uses the kit palette.
            for (int i = 0; i < (int)PlayerMeshes.eNumMeshes; i++)
            {
                // The stick is drawn by RenderShaft and RenderNet; pads are never drawn by this
                // method.
                if (i == (int)PlayerMeshes.eStick || i == (int)PlayerMeshes.ePads)
                    continue;

                /////////////////////////////////////       HELMET
                if (i == (int)PlayerMeshes.eHelmet)
                {                    
                    // The helmet iteration draws nothing and only switches the palette. The change
                    // reaches the shader at the next R.Begin or CommitChanges, both of which
                    // happen before the next draw.
                    R.Parameters["Color"].SetValue(StripColor1);
                    continue;
                }
                else if(i == (int)PlayerMeshes.eChin && cameraPosition.LengthSquared() > 10*10)
                {
                    // The chin strap is skipped when the camera is more than 10 units away
                    // (squared length over 100).
                    continue;
                }

                ModelMeshCollection Mesh = mTestManMeshes[i].Meshes;

                // StickIndex 2 marks a goalie, who gets the goalie shirt and shorts; every other
                // player gets the normal shirt and shorts.
                if (P.StickIndex == 2)
                {
                    if (i == (int)PlayerMeshes.eShirt ||
                        i == (int)PlayerMeshes.eShorts)
                        continue;
                }
                else
                {
                    if (i == (int)PlayerMeshes.eGoalieShirt ||
                        i == (int)PlayerMeshes.eGoalieShorts)
                        continue;
                }

                // All parts of one model share its index buffer, so it is set once per mesh.
                foreach (ModelMesh tempMod in Mesh)
                {
                    Game.graphics.GraphicsDevice.Indices = tempMod.IndexBuffer;

                    var pass = R.CurrentTechnique.Passes[0];

                    // num is the part's position in the mesh and indexes the per-part tables, so a
                    // mesh with more than 10 parts would overrun them.
                    int num = 0;

                    foreach (ModelMeshPart tempPart in tempMod.MeshParts)
                    {
                        // When the table's technique differs from the current one, the effect is
                        // ended and restarted under the new technique, because the technique
                        // cannot change while the effect is begun.
                        if (R.CurrentTechnique != PlayerMeshPartTech[i, num])
                        {
                            R.End();
                            R.CurrentTechnique = PlayerMeshPartTech[i, num];

                            // The goalie shorts take the strip's texture when it has one, and
                            // either shirt mesh takes the strip's shirt texture; other parts use
                            // the table texture.
                            if (i == (int)PlayerMeshes.eGoalieShorts && P.Strip.GoalieShortsTex != null)
                                R.Parameters["Texture"].SetValue(P.Strip.GoalieShortsTex);
                            else if ((i == (int)PlayerMeshes.eGoalieShirt ||
                                i == (int)PlayerMeshes.eShirt) && P.Strip.ShirtTex != null)
                                R.Parameters["Texture"].SetValue(P.Strip.ShirtTex);
                            else
                                R.Parameters["Texture"].SetValue(PlayerMeshPartTex[i, num]);

                            // A null normal map slot leaves the previous part's normal map bound.
                            if (PlayerMeshPartNmlTex[i, num] != null)
                                R.Parameters["NormalMap"].SetValue(PlayerMeshPartNmlTex[i, num]);

                            R.Begin();

                            pass = R.CurrentTechnique.Passes[0];
                            
                            pass.Begin();
                        }
                        else
                        {
                            // On this path only the normal shirt mesh takes the strip texture;
                            // every other part uses the table texture.
                            if (i == (int)PlayerMeshes.eShirt &&
                                P.Strip.ShirtTex != null)
                                R.Parameters["Texture"].SetValue(P.Strip.ShirtTex);
                            else
                                R.Parameters["Texture"].SetValue(PlayerMeshPartTex[i,num]);

                            if(PlayerMeshPartNmlTex[i,num] != null)
                                R.Parameters["NormalMap"].SetValue(PlayerMeshPartNmlTex[i,num]);

                            // CommitChanges pushes the texture changes to the device while the
                            // effect stays begun, which avoids a full restart between parts with
                            // the same technique.
                            R.CommitChanges();

                            pass.Begin();
                        }

                        // Incremented before the draw, so the tables have already been read for
                        // this part.
                        num++;

                        Game.graphics.GraphicsDevice.VertexDeclaration = tempPart.VertexDeclaration;
                        Game.graphics.GraphicsDevice.Vertices[0].SetSource(tempMod.VertexBuffer, tempPart.StreamOffset, tempPart.VertexStride);

                        // Every mesh part is drawn as an indexed triangle list from its own base
                        // vertex and start index.
                        Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                            tempPart.BaseVertex, 0, tempPart.NumVertices,
                                                            tempPart.StartIndex, tempPart.PrimitiveCount);
                        Game.GameRenderer.DIPCallCount++;
                        pass.End();
                    }
                }
            }

            R.End();
        }

        /// <summary>
        /// False for the chin strap and gloves and true for every other mesh index.
        /// </summary>
        bool CastsAShadow(int i)
        {
            switch (i)
            {
                case (int)PlayerMeshes.eChin:
                case (int)PlayerMeshes.eGloves:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Draws the low-detail shadow mesh and the player's stick with the skinned effect under
        /// the shadow projection matrix Loc. RenderPlayerLists wraps these calls in stencil
        /// settings.
        /// </summary>
        public void RenderCharShadow(ref Matrix Loc, Player P)
        {
            // Uses the same pose as the visible character, so the shadow follows the animation.
            Matrix[] bindings = P.PI.SkinTransforms;

            Effect R = Game.GameRenderer.SkinnedModelLit;

            R.Parameters["Bones"].SetValue(bindings);

            // Loc is the shadow projection from the renderer, used as the world matrix for every
            // draw in this method.
            R.Parameters["World"].SetValue(Loc);

            R.Begin(); 

            ModelMeshCollection Mesh = mShadowMesh.Meshes;

            foreach (ModelMesh tempMod in Mesh)
            {
                Game.graphics.GraphicsDevice.Indices = tempMod.IndexBuffer;

                // Every pass of the current technique is run, drawing each part once per pass.
                foreach (EffectPass pass in R.CurrentTechnique.Passes)
                {
                    pass.Begin();

                    foreach (ModelMeshPart tempPart in tempMod.MeshParts)
                    {

                        Game.graphics.GraphicsDevice.VertexDeclaration = tempPart.VertexDeclaration;
                        Game.graphics.GraphicsDevice.Vertices[0].SetSource(tempMod.VertexBuffer, tempPart.StreamOffset, tempPart.VertexStride);

                        Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                            tempPart.BaseVertex, 0, tempPart.NumVertices,
                                                            tempPart.StartIndex, tempPart.PrimitiveCount);
                        Game.GameRenderer.DIPCallCount += 1;
                    }
                    pass.End();
                }
            }


            Mesh = mTestManMeshes[(int)PlayerMeshes.eStick].Meshes;

            // The shadow picks its stick from LongStick and the goalkeeper role rather than from
            // StickIndex, with the long stick checked first.
            if (P.LongStick)
                Mesh = mLongStick.Meshes;
            else if(P.mRole == Formation.ePlayerRoles.GoalKeeper)
                Mesh = mGoalieStick.Meshes;

            foreach (ModelMesh tempMod in Mesh)
            {
                Game.graphics.GraphicsDevice.Indices = tempMod.IndexBuffer;

                foreach (EffectPass pass in R.CurrentTechnique.Passes)
                {
                    pass.Begin();

                    foreach (ModelMeshPart tempPart in tempMod.MeshParts)
                    {

                        Game.graphics.GraphicsDevice.VertexDeclaration = tempPart.VertexDeclaration;
                        Game.graphics.GraphicsDevice.Vertices[0].SetSource(tempMod.VertexBuffer, tempPart.StreamOffset, tempPart.VertexStride);

                        Game.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                                            tempPart.BaseVertex, 0, tempPart.NumVertices,
                                                            tempPart.StartIndex, tempPart.PrimitiveCount);
                        Game.GameRenderer.DIPCallCount += 1;
                    }
                    pass.End();
                }
            }



            R.End();

        }

        /// <summary>
        /// Draws one character completely: body, then shaft, net and helmet.
        /// </summary>
        public void RenderWholeNewChar(PlayerRenderInfo PI)
        {
            RenderNewChar(PI);

            RenderShaft(PI);

            RenderNet(PI);

            RenderHelmet(PI);
        }

        /// <summary>
        /// While true, the timer is reset between stages; RenderPlayerLists clears it at the end,
        /// so it covers only the call in which it is seen.
        /// </summary>
        bool spewoutput = false;

        /// <summary>
        /// Draws each piece type for every player before the next type (all bodies, then all
        /// shafts, nets and helmets), so effect setup repeats by type rather than by player.
        /// </summary>
        public void RenderAnimatingChars(List<Player> Players)
        {
			foreach (Player P in Players)
			{
                RenderNewChar(P.PI);
			}

            // Resets and restarts the timer after the body pass when spewoutput is set.
            if (spewoutput)
            {
                AnimRenderTimer.Reset();
                AnimRenderTimer.Start();
            }

			foreach (Player P in Players)
			{
                RenderShaft(P.PI);
			}

            foreach (Player P in Players)
            {
                RenderNet(P.PI);
            }

            foreach (Player P in Players)
            {
                RenderHelmet(P.PI);
            }
        }

        // this builds the list of players to render
        public void Render(Player P)
        {
            // Nothing is queued while the renderer is inactive, so RenderPlayerLists then draws no
            // characters.
            if (!mActive)
                return;

            // The culling sphere has radius 1 and is centred one unit above the player's position.
            Vector3 PlayerPos = P.PI.PRILocation.Translation;
            PlayerPos.Z += 1;
            BoundingSphere PlayeBSphere = new BoundingSphere(PlayerPos, 1);

            // Players whose sphere misses the view are left out of the queue; RenderPlayerLists
            // gives those it controls an edge marker instead.
            if (!Game.GameRenderer.SphereIntersects(ref PlayeBSphere))
                return;

            var H = P.mOurTeam.TeamDefinition.Kits[Game.GameMan.HomeTeamKit];

            if (!P.mHome)
                H = P.mOurTeam.TeamDefinition.Kits[Game.GameMan.AwayTeamKit];

            // The player is added to the list held by Game.PlayerRend, which RenderPlayerLists
            // reads when called on that instance.
            Game.PlayerRend.mPlayersToRender.Add(P);
        }

		public void PreRenderPlayerLists()
		{
		}

        /// <summary>
        /// For a player out of view, places a marker on the line from the player toward the
        /// camera's look-at point, at the distance returned by the renderer's EdgePosition for that
        /// ray.
        /// </summary>
        void CheckForOffScreenMarker(Player P)
        {
            Vector3 PlayerPos = P.GetPos();
            PlayerPos.Z += 1;
            BoundingSphere PlayeBSphere = new BoundingSphere(PlayerPos, 1);

            // Uses the same one-unit sphere test as Render, so any player Render would queue gets
            // no marker.
            if (Game.GameRenderer.SphereIntersects(ref PlayeBSphere))
                return; 

            // Normalised direction from the player toward the look-at point; the ray starts at the
            // player.
            Vector3 LookAtLine = Game.GameRenderer.mLookAtPos - P.GetPos();
            GameManager.SafeNormalize(ref LookAtLine);

            Ray playerLookAtRay = new Ray(P.GetPos(), LookAtLine);
            float dist = Game.GameRenderer.EdgePosition(playerLookAtRay);

            Matrix Loc = Matrix.Identity;

            // With a kick direction longer than 0.1 the marker faces it: angle = atan2(X, -Y) - π,
            // so (0,1) gives 0 and (1,0) gives -π/2. Otherwise the player's own matrix supplies
            // the orientation.
            if (P.mKickVec.Length() > 0.1f)
            {
                float angle = (float)Math.Atan2(P.mKickVec.X, -P.mKickVec.Y) - MathHelper.Pi;
                Loc = Matrix.CreateRotationZ(angle);
            }
            else
                Loc = P.GetLocation();

            // Adds 0.7 × (20 - dist) / 20 to the edge distance: dist 10 gives 10.35 and dist 20
            // gives exactly 20.
            Loc.Translation = P.GetPos() + (dist + 0.7f * ((20 - dist) / 20)) * LookAtLine;

            RenderOffScreenMarker(dist, ref Loc, P);             
        }

		/// <summary>
		/// Draws the queued frame in a set order: optional physics debug, characters, highlights
		/// and pass aids, stencil shadows, clearing the queue, then off-screen markers for
		/// controlled players.
		/// </summary>
		public void RenderPlayerLists()
		{
            // With DebugPhysics on, every physics body is drawn first with the basic effect,
            // untinted and with a white texture.
            if (Game.GameSettings.DebugPhysics)
            {
                Game.GameRenderer.Basic.Parameters["World"].SetValue(Matrix.Identity);
                Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(Color.White.ToVector4());
                Game.GameRenderer.Basic.Parameters["UserTexture"].SetValue(Game.MenuMan.mWhite);
                Game.GameMan.mWorld.debugDrawAllBodies(Game.graphics.GraphicsDevice, Game.GameRenderer.Basic, false);
            }
            // The timer is started each frame and stopped and reset at the end of this method.
            AnimRenderTimer.Start();
            RenderAnimatingChars(mPlayersToRender);

            if (spewoutput)
            {
                AnimRenderTimer.Reset();
                AnimRenderTimer.Start();
            }

            // render highlighter
            if (!Game.GameMan.ReplayActive && 
                Game.GameMan.GameState != GameManager.eGameState.HalfTime && 
                Game.GameMan.GameState != GameManager.eGameState.FullTime &&
                Game.GameMan.GameActive)
            {
                bool ShowPassAids = false;
                // Pass aids need a ball carrier and highlighting on, plus either a kick direction
                // longer than 0.5 (squared length over 0.25) or the charge-pass action bit.
                if (Game.GameMan.MatchBall.mRenderHeldBy != null && Game.GameMan.Highlight)
                {
                    if (Game.GameMan.MatchBall.mRenderHeldBy.mKickVec.LengthSquared() > 0.25f)
                    {
                        ShowPassAids = true;
                    }
                    else if ((Game.GameMan.MatchBall.mRenderHeldBy.Actions & (int)Player.ActionBits.eChargePass) > 0)
                    {
                        ShowPassAids = true;
                    }
                }

                // if previous pass target render gold ball
                if (Game.GameMan.GameType == GameManager.eGameTypes.PassingGame)
                {
                    // In the passing game, every away player flagged as the next pass target gets
                    // a pass-target ring.
                    for (int i = 0; i < Game.GameMan.AwayTeam.mPlayers.Count; ++i)
                    {
                        var p = Game.GameMan.AwayTeam.mPlayers[i];

                        if (p.mNextPassGamePassTarget)
                        {
                            Matrix temp = p.PI.PRILocation;
                            temp.M43 += .01f;
                            RenderBallHighlight(ref temp, true);
                        }
                    }
                }

				if (ShowPassAids)
				{
					// The home team's pass target wins when both teams have one; the white line
					// runs from the ball's render position to the team's PassTargetPos.
					if (Game.GameMan.HomeTeam.CurrPassTarget != null)
					{
						Matrix temp = Game.GameMan.HomeTeam.CurrPassTarget.PI.PRILocation;
                        temp.M43 += 0.01f;
						// render passing reticle
						RenderBallHighlight(ref temp, true);
						
                        Vector3 Pos = Game.GameMan.HomeTeam.CurrPassTarget.PI.PRILocation.Translation;
                        RenderShotHighlight(ref Game.GameMan.MatchBall.mRenderPos, ref Game.GameMan.HomeTeam.PassTargetPos, false);
					}
					else if (Game.GameMan.AwayTeam.CurrPassTarget != null)
					{
						Matrix temp = Game.GameMan.AwayTeam.CurrPassTarget.PI.PRILocation;
                        temp.M43 += 0.01f;

                        // render passing reticle when not in game mode passing
                        if (Game.GameMan.GameType != GameManager.eGameTypes.PassingGame)
                        {
                            // The away team's reticle is skipped in the passing game, where the
                            // loop above marks the flagged away players.
                            RenderBallHighlight(ref temp, true);
                        }

                        Vector3 Pos = Game.GameMan.AwayTeam.CurrPassTarget.PI.PRILocation.Translation;
                        RenderShotHighlight(ref Game.GameMan.MatchBall.mRenderPos, ref Game.GameMan.AwayTeam.PassTargetPos, false);
                    }
                }


                foreach (Player P in mPlayersToRender)
                {
                    // Human-controlled players get a ring turned toward their kick direction when
                    // it is longer than 0.1, otherwise one aligned with their own matrix, raised
                    // 0.01 above their position.
                    if (P.mPlayerControlled != -1)
                    {
                        Vector2 OffSet = Game.MenuMan.DirtyEgo.MeasureString(P.Info.mName);
                        OffSet = 0.5f * OffSet;
                        OffSet *= 0.5f;

                        Vector3 HalfNormalOffSet = Game.GameCamera.mCameraOffset;
                        float fudge = 2f;
                        HalfNormalOffSet.Z = 0;
                        GameManager.SafeNormalize(ref HalfNormalOffSet);

                        HalfNormalOffSet = fudge * HalfNormalOffSet;

                        if (P.mKickVec.Length() > 0.1f)
                        {
                            float angle = (float)Math.Atan2(P.mKickVec.X, -P.mKickVec.Y) - MathHelper.Pi;

                            Matrix Loc = Matrix.CreateRotationZ(angle);
                            Loc.Translation = P.PI.PRILocation.Translation;
                            Loc.M43 = Loc.M43 + 0.01f;

                            RenderHighlight(ref Loc, P);
                        }
                        else
                        {
                            Matrix temp = P.PI.PRILocation;
                            temp.M43 = temp.M43 + 0.01f;
                            RenderHighlight(ref temp, P);
                        }
                    }
                    else if (Game.GameMan.MatchBall.mRenderHeldBy == P && Game.GameMan.MatchBall.mRenderState == Ball.BallStates.BallStateHeld)
                    {
                        Matrix temp = P.PI.PRILocation;
                        temp.M43 = temp.M43 + 0.01f;

                        // An AI player holding the ball gets the name tag and ball ring from
                        // RenderHighlight, but no control ring.
                        if(Game.GameMan.MatchBall.mRenderHeldBy.mPlayerControlled == -1)
                            RenderHighlight(ref temp, Game.GameMan.MatchBall.mRenderHeldBy);
                    }

                    // While a player's save timer runs, a pass-target ring is drawn under them.
                    if (P.mSaveTimer > 0)
                    {
                        Matrix temp = P.PI.PRILocation;
                        temp.M43 = temp.M43 + 0.01f;

                        RenderBallHighlight(ref temp, true);
                    }
                }


                // A loose ball gets the spinning ring at its X and Y, with Z set to 0.01 from the
                // identity matrix.
                if (Game.GameMan.Highlight && Game.GameMan.MatchBall.mRenderState != Ball.BallStates.BallStateHeld)
                {
                    Matrix temp = Matrix.Identity;

                    temp.M41 = Game.GameMan.MatchBall.mRenderPos.X;
                    temp.M42 = Game.GameMan.MatchBall.mRenderPos.Y;
                    temp.M43 = temp.M43 + 0.01f;

                    RenderBallHighlight(ref temp, false);
                }
            }

            if (spewoutput)
            {
                AnimRenderTimer.Reset();
                AnimRenderTimer.Start();
            }

            Matrix ShadowMat = Game.GameRenderer.CurrentShadProjMat();
            // With reference 0, Equal and Increment, each pixel takes shadow only while its
            // stencil is 0 and then becomes 1, so overlapping shadow parts darken it once,
            // provided the stencil started at 0.
            Game.graphics.GraphicsDevice.RenderState.StencilEnable = true;
            Game.graphics.GraphicsDevice.RenderState.ReferenceStencil = 0;
            Game.graphics.GraphicsDevice.RenderState.StencilFunction = CompareFunction.Equal;
            Game.graphics.GraphicsDevice.RenderState.StencilPass = StencilOperation.Increment;
            foreach (Player P in mPlayersToRender)
            {
                RenderCharShadow(ref ShadowMat, P);
            }
            Game.graphics.GraphicsDevice.RenderState.StencilEnable = false;

            // Cleared only after the characters, highlights and shadows have used the queue, so
            // Render must queue players again each frame.
            mPlayersToRender.Clear();

            if (spewoutput)
            {
                AnimRenderTimer.Reset();
                AnimRenderTimer.Start();
            }

            // Markers are checked for human-controlled players of both teams, including those
            // Render did not queue.
            for (int i = 0; i < Game.GameMan.HomeTeam.mPlayers.Count; ++i)
            {
                var p = Game.GameMan.HomeTeam.mPlayers[i];
                if (p.mPlayerControlled >= 0)
                    CheckForOffScreenMarker(p);
            }

            for (int i = 0; i < Game.GameMan.AwayTeam.mPlayers.Count; ++i)
            {
                var p = Game.GameMan.AwayTeam.mPlayers[i];
                if (p.mPlayerControlled >= 0)
                    CheckForOffScreenMarker(p);
            }

            if (spewoutput)
            {
                AnimRenderTimer.Reset();
                AnimRenderTimer.Start();
            }

            AnimRenderTimer.Stop();            
            AnimRenderTimer.Reset();

            // Cleared at the end, so a true value lasts for this one call.
            spewoutput = false;
		}


        public void Update()
        {

        }

    }
}
