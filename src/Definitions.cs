/*
 * Holds the game's team data: kit colours in Strip, each player's ratings and looks in
 * sPlayerInfo, and whole teams in TeamDef, which are written to and read back from XML on the save
 * device. Player stats come from a Random seeded from the player's name, so a given name and team
 * rating always give the same stats, while looks draw from a generator shared through
 * Game.GameMan. The SanityCheck methods clamp values into range, and TeamDef.SanityCheck also
 * fills the roster up to 11 players. Save runs that check before it serializes, and Load returns
 * null when the XML cannot be deserialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Xml.Serialization;

namespace Lacrosse
{
    /// <summary>
    /// Value type, so assigning a Strip copies its colours and styles, but ShirtTex and
    /// GoalieShortsTex stay references to the same textures.
    /// </summary>
    public struct Strip
    {
        public Color BaseShortColor;
        public Color SecondShortColor;
        public Color BaseShirtColor;
        public Color ShirtColor;
        public Color HelmetColor;
        public Color HelmetSecondColor;
        public Color NumberColor;
        public Color ShaftColor;
        public Color HeadColor;
        public string ShirtTextureName;
        public string GoalieShortsTextureName;
        public TeamDef.eHelmetStyle ShirtStyle;
        public TeamDef.eShortStyle ShortStyle;
        public Texture2D ShirtTex;
        public Texture2D GoalieShortsTex;
        /// <summary>
        /// A struct constructor must assign every field, so each colour, name and texture is set
        /// here. Helmet, shaft and number colours default to white and the head colour to black.
        /// </summary>
        public Strip(Color BaseShortCol, Color SecondShortCol, Color BaseShirtCol, Color ShirtCol, TeamDef.eHelmetStyle ShirtS, TeamDef.eShortStyle ShortS)
        {
            BaseShortColor = BaseShortCol;
            SecondShortColor = SecondShortCol;
            BaseShirtColor = BaseShirtCol;
            ShirtColor = ShirtCol;
            ShirtStyle = ShirtS;
            ShortStyle = ShortS;

            HelmetColor = Color.White;
            HelmetSecondColor = Color.White;
            ShaftColor = Color.White;
            HeadColor = Color.Black;
            NumberColor = Color.White;

            ShirtTextureName = "";
            GoalieShortsTextureName = "";
            GoalieShortsTextureName = null;
            ShirtTex = null;
            GoalieShortsTex = null;
        }
    }
    /// <summary>
    /// Field initializers give the defaults that a player has after the parameterless constructor
    /// or XML deserialization.
    /// </summary>
    public class sPlayerInfo
    {
        public string mName = "Triallist";
        public string mFirstName = "John";
        public float mHeight = 1.7f;
        public float mWeight = 1.2f;
        public float mSpeed = 1.0f;
        public float mPower = 1.0f;
        public float mPassAccuracy = 1.0f;
        public float mShotAccuracy = 1.0f;
        public float mHeading = 1.0f;
        public int mSkinToneIndex;
        public bool mLeftHanded;
        public int mSquadNo;
        public int mRole;
        public int mInches;
        public float mStarRating = 1.5f;
        public int mTexId;
        public int mFeet = 6;
        public int mPds = 180;

        public Texture2D HeadShot = null;
        public bool HeadShotRequested = false;
        /// <summary>
        /// Each new instance picks up the shared SetPieceRand reference, and CopyFrom copies that
        /// reference, so copies draw from the same sequence.
        /// </summary>
        private Random appRand = Game.GameMan.SetPieceRand;

        /// <summary>
        /// Copies field by field. HeadShot is copied as a reference, so both players end up
        /// pointing at one texture.
        /// </summary>
        public void CopyFrom(sPlayerInfo C)
        {
            mName = C.mName;
            mFirstName = C.mFirstName;
            mHeight = C.mHeight;
            mWeight = C.mWeight;
            mSpeed = C.mSpeed;
            mPower = C.mPower;
            mPassAccuracy = C.mPassAccuracy;
            mShotAccuracy = C.mShotAccuracy;
            mLeftHanded = C.mLeftHanded;
            mRole = C.mRole;
            mHeading = C.mHeading;
            mSkinToneIndex = C.mSkinToneIndex;
            mTexId = C.mTexId;
            mSquadNo = C.mSquadNo;
            mStarRating = C.mStarRating;
            mFeet = C.mFeet;
            mInches = C.mInches;
            mPds = C.mPds;
            HeadShotRequested = C.HeadShotRequested;
            HeadShot = C.HeadShot;
            appRand = C.appRand;
        }

        /// <summary>
        /// Scaling NextDouble in [0,1) by the tone count and truncating gives an index from 0 to
        /// Length-1. Height falls in [1.65, 1.95) and weight in [0.8, 1.2); for example, a draw of
        /// 0.5 gives height 1.80.
        /// </summary>
        private void RandomiseAppearance(Formation Form)
        {
            mSkinToneIndex = (int)(Game.PlayerRend.SkinTones.Length * (float)appRand.NextDouble());
            mHeight = 1.65f + ((float)appRand.NextDouble() * 0.3f);
            mWeight = 0.8f + ((float)appRand.NextDouble() * 0.4f);
        }
        /// <summary>
        /// Stats are generated first, then looks, and SanityCheck runs last to clamp the results of
        /// both.
        /// </summary>
        public void Randomise(float TeamStarRating, Formation Form)
        {
            GenerateStats(TeamStarRating); 
            RandomiseAppearance(Form);
            SanityCheck();
        }

        /// <summary>
        /// The squad number is stored before Randomise so that the SanityCheck at its end can wrap
        /// an out-of-range number.
        /// </summary>
        public sPlayerInfo(int SquadNo, float TeamStarRating, Formation Form)
        {
            mSquadNo = SquadNo;
            Randomise(TeamStarRating, Form);
        }
        public sPlayerInfo()
        {
        }
        /// <summary>
        /// Adds up the squares of the character codes. For "Ab" that is 65²+98² = 13829. Letter
        /// order does not matter, so anagrams and repeated default names get the same seed.
        /// </summary>
        private int NameCRC()
        {
            int Total = 0;
            foreach (char c in mName)
            {
                Total += (int)c*(int)c;
            }
            return Total;
        }

        /// <summary>
        /// Adds 0.07 per star, so a 5-star player gets +0.35.
        /// </summary>
        float GetStarRatingFac()
        {
            return 0.07f * mStarRating;
        }
        void AdjustStatsForRole()
        {
        }

        /// <summary>
        /// Star rating is TeamStarRating plus an offset in [-1, 1), clamped to 0..5. Each stat is
        /// 0.8 plus up to 0.2 plus the star factor. For example, with team rating 3 and every draw
        /// 0.5, the star rating is 3.0 and each stat is 0.8+0.1+0.21 = 1.11. Values above 1.25
        /// remain until SanityCheck runs.
        /// </summary>
        public void GenerateStats(float TeamStarRating)
        {

            // A name-based seed makes repeated calls for the same name reproduce the same draws.
            Random Gen = new Random(NameCRC());

            mStarRating = TeamStarRating - 1.0f + (float)Gen.NextDouble() * 2.0f;
            if (mStarRating < 0.0f)
            {
                mStarRating = 0.0f;
            }
            else if (mStarRating > 5.0f)
            {
                mStarRating = 5.0f;
            }

            mSpeed = 0.8f + 0.2f * (float)Gen.NextDouble() + GetStarRatingFac();
            mPower = 0.8f + 0.2f * (float)Gen.NextDouble() + GetStarRatingFac();
            mPassAccuracy = 0.8f + 0.2f * (float)Gen.NextDouble() + GetStarRatingFac();
            mShotAccuracy = 0.8f + 0.2f * (float)Gen.NextDouble() + GetStarRatingFac();
            mHeading = 0.8f + 0.2f * (float)Gen.NextDouble() + GetStarRatingFac();
            mHeading = 0.8f + 0.2f * (float)Gen.NextDouble() + GetStarRatingFac();
            
            AdjustStatsForRole();

        }
        /// <summary>
        /// Leaves the current mStarRating unchanged. Because the first draw goes to speed here
        /// instead of the star rating, the stats differ from what GenerateStats produces for the
        /// same name. SanityCheck is not called, so a 5-star player can reach 1.35.
        /// </summary>
        public void GenStatsFromStarRating()
        {
            Random Gen = new Random(NameCRC());
            
            mSpeed = 0.8f + 0.2f * (float)Gen.NextDouble() + GetStarRatingFac();
            mPower = 0.8f + 0.2f * (float)Gen.NextDouble() + GetStarRatingFac();
            mPassAccuracy = 0.8f + 0.2f * (float)Gen.NextDouble() + GetStarRatingFac();
            mShotAccuracy = 0.8f + 0.2f * (float)Gen.NextDouble() + GetStarRatingFac();
            mHeading = 0.8f + 0.2f * (float)Gen.NextDouble() + GetStarRatingFac();
            mHeading = 0.8f + 0.2f * (float)Gen.NextDouble() + GetStarRatingFac();
            
            AdjustStatsForRole();
        }

        /// <summary>
        /// Clamps a stat to the range [0.75, 1.25].
        /// </summary>
        float BoundValue(float OrigValue)
        {
            if (OrigValue < 0.75f)
                return 0.75f;
            else if (OrigValue > 1.25f)
                return 1.25f;

            return OrigValue;
        }
        /// <summary>
        /// Height is clamped to 1.6–1.95 and weight to 0.8–1.2. An out-of-range skin tone resets to
        /// 0 when too high and to the last tone when negative. A squad number wraps, so 100 becomes
        /// 1 and 0 becomes 99. The star rating is clamped to 0–5.
        /// </summary>
        public void SanityCheck()
        {
            if (mHeight > 1.95f)
                mHeight = 1.95f;
            else if (mHeight < 1.6f)
                mHeight = 1.6f;

            if (mWeight > 1.2f)
                mWeight = 1.2f;
            else if (mWeight < 0.8f)
                mWeight = 0.8f;

            mSpeed = BoundValue(mSpeed);
            mPower = BoundValue(mPower);
            mPassAccuracy = BoundValue(mPassAccuracy);
            mShotAccuracy = BoundValue(mShotAccuracy);
            mHeading = BoundValue(mHeading);

            if (mSkinToneIndex >= Game.PlayerRend.SkinTones.Length)
                mSkinToneIndex = 0;

            if (mSkinToneIndex < 0)
                mSkinToneIndex = Game.PlayerRend.SkinTones.Length - 1;

            if (mSquadNo > 99)
                mSquadNo = 1;
            else
                if (mSquadNo < 1)
                mSquadNo = 99;
            
            if (mStarRating > 5.0f)
            {
                mStarRating = 5.0f;
            }
            else
                if (mStarRating < 0.0f)
                {
                    mStarRating = 0.0f;
                }
        }

    }

    /// <summary>
    /// XmlSerializer writes and reads this class, which relies on its public fields and public
    /// parameterless constructor.
    /// </summary>
    public class TeamDef
    {
        /// <summary>
        /// Used as Strip.ShirtStyle. eNumShirtStyles (value 11) is the count of the entries before
        /// it, not a style.
        /// </summary>
        public enum eHelmetStyle
        {
            eShirtPlain,
            eShirtStripe,
            eShirtTopBar,
            eShirtSleeves,
            eShirtHalves,
            eShirtHoops,
            eOrlando,
            ePhilly,
            eRochester,
            eToronto,
            eWashington,
            eNumShirtStyles
        }

        /// <summary>
        /// Helmet textures, one a team, indexed like eHelmetStyle.
        /// </summary>
        public enum eHelmets
        {
            TEAM_BLAZERS,
            TEAM_BANDITS,
            TEAM_ROUGHNECKS,
            TEAM_CUTTHROATS,
            TEAM_RATTLERS,
            TEAM_ORIOLES,
            TEAM_OSPREYS,
            TEAM_PATRIOTS,
            TEAM_ROVERS,
            TEAM_TITANS,
            TEAM_WARRIORS
        }

        /// <summary>
        /// eNumShortStyles (value 2) is the count of short styles, not a style.
        /// </summary>
        public enum eShortStyle
        {
            eShortPlain,
            eShortTrim,
            eNumShortStyles
        }

        public string LeagueName = "Default";
        public string FileName = "DefaultTeam.xml";
        public string TeamName = "UnNamed United";
        public string LogoName = "";
        public string IconName = "";
        public float StarRating = 3.0f;
        public Texture2D LogoTex = null;
        public Texture2D IconTex = null;
        public bool Eastern = false;
        public Vector2 PitchSize = new Vector2(68, 100);
        public string ArenaName = "";
        public int ArenaCapacity = 0;
        public string HeadCoach = "";
        public string GeneralManager = "";
        public string LastSeason = "";
        /// <summary>
        /// SanityCheck fills this list until it holds at least 11 players.
        /// </summary>
        public List<sPlayerInfo> PlayerInfo = new List<sPlayerInfo>();
        
        public string FormationName = "Circle";

        /// <summary>
        /// CopyTo copies exactly indices 0 to 2, so both the source and the target need at least
        /// three kits.
        /// </summary>
        public Strip[] Kits = new Strip[] {

            new Strip(Color.White,Color.Blue,Color.Blue,Color.White, TeamDef.eHelmetStyle.eShirtSleeves, TeamDef.eShortStyle.eShortTrim),
            new Strip(Color.Black,Color.Red,Color.Black,Color.Red, TeamDef.eHelmetStyle.eShirtStripe, TeamDef.eShortStyle.eShortTrim),
            new Strip(Color.Green,Color.Green,Color.Yellow, Color.Green, TeamDef.eHelmetStyle.eShirtTopBar, TeamDef.eShortStyle.eShortPlain)
        };
            
        public TeamDef()
        {
        }

        /// <summary>
        /// Overwrites the target team's fields. Players are rebuilt through CopyFrom, so list edits
        /// on either team stay separate, but the logo, icon, headshot and kit textures are shared
        /// references.
        /// </summary>
        public void CopyTo(TeamDef C)
        {
            C.LeagueName = LeagueName;
            C.FileName = FileName;
            C.TeamName = TeamName;
            C.StarRating = StarRating;
            C.Eastern = Eastern;
            C.PitchSize = PitchSize;
            C.PlayerInfo.Clear();
            C.ArenaName = ArenaName;
            C.ArenaCapacity = ArenaCapacity;
            C.HeadCoach = HeadCoach;
            C.GeneralManager = GeneralManager;
            C.LastSeason = LastSeason;
            
            foreach (sPlayerInfo P in PlayerInfo)
            {
                sPlayerInfo C2 = new sPlayerInfo();
                C2.CopyFrom(P);
                C.PlayerInfo.Add(C2);
            }

            C.FormationName = FormationName;
            C.Kits[0] = this.Kits[0];
            C.Kits[1] = this.Kits[1];
            C.Kits[2] = this.Kits[2];

            C.LogoName = LogoName;
            C.IconName = IconName;

            C.LogoTex = LogoTex;
            C.IconTex = IconTex;
        }

        /// <summary>
        /// Averages the players' star ratings, and leaves 0 when the list is empty; ratings of 2.0
        /// and 4.0 give 3.0.
        /// </summary>
        public void CalcStarRatingFromPlayers()
        {
            StarRating = 0.0f;
            foreach (sPlayerInfo P in PlayerInfo)
            {
                StarRating += P.mStarRating;
            }
            if (PlayerInfo.Count > 0)
                StarRating /= PlayerInfo.Count;
        }

        /// <summary>
        /// Added players get squad number Count+1 and team rating 1.5, with the formation looked up
        /// by FormationName. Every player, old and new, is then clamped.
        /// </summary>
        public void SanityCheck()
        {
            while (PlayerInfo.Count < 11)
            {
                PlayerInfo.Add(new sPlayerInfo(PlayerInfo.Count+1, 1.5f, Game.GameMan.TacticsMan.GetSixASideFormation(FormationName)));
            }
            foreach (sPlayerInfo P in PlayerInfo)
            {
                P.SanityCheck();
            }        
        }


        /// <summary>
        /// Accepts backslash, dot, separator characters such as spaces, letters and digits, and
        /// rejects a null or empty string. Save uses it only to add a hint after a failure.
        /// </summary>
        public static bool IsAlphaNum(string str)
        {
            if (string.IsNullOrEmpty(str))
                return false;

            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '\\' ||
                    str[i] == '.' ||
                    Char.IsSeparator(str[i]) ||
                    Char.IsLetter(str[i]) ||
                    Char.IsNumber(str[i]) )
                        continue;

                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs SanityCheck first, so saving may change the team in memory. Returns true only after
        /// serialization succeeds. Returns false with a dialog when no device is connected, when
        /// FileName is empty, when NoOverwrite is set and the file exists, or when any step throws.
        /// </summary>
        public bool Save(bool NoOverwrite)
        {
            SanityCheck();
            if (Game.SaveDevice != null && Game.SaveDevice.IsConnected && !string.IsNullOrEmpty(FileName))
            {
                StorageContainer container = null;
                Stream stream = null;
                try
                {
                    container = Game.SaveDevice.OpenContainer(Game.MenuMan.GetContainerName());
                    // The file goes in the TeamDefs folder inside the container. If that folder is
                    // missing, File.Create throws and the catch reports a device error.
                    string filename = Path.Combine(container.Path, "TeamDefs", FileName);

                    if (NoOverwrite)
                        if (File.Exists(filename))
                        {
                            // The container is disposed before this early return because the catch
                            // block never runs on this path.
                            container.Dispose();
                            Game.MenuMan.PopInfoDialog("A Team with this name already exists.");
                            return false;
                        }

                    stream = File.Create(filename);
                    XmlSerializer serializer = new XmlSerializer(typeof(TeamDef));
                    serializer.Serialize(stream, this);
                    stream.Close();
                    container.Dispose();
                    // Clearing the reference keeps the catch block from disposing the container a
                    // second time.
                    container = null;

                    Game.MenuMan.PopInfoDialog("Save Successful");
                }
                catch (Exception)
                {
                    // Either object may still be null if the exception was thrown before it was
                    // opened, hence the null checks.
                    if (stream != null)
                        stream.Close();
                    if (container != null)
                        container.Dispose();
                    Game.MenuMan.PopInfoDialog("Save Device Error");
                    if (!IsAlphaNum(FileName))
                        Game.MenuMan.mDialogText.Add("Please use alpha numeric characters");
                    return false;
                }

            }
            else
            {
                Game.MenuMan.PopInfoDialog("Save Device Error");
                return false;
            }


            return true;

        }

        /// <summary>
        /// File.OpenRead sits outside the try, so a missing or unreadable file throws to the
        /// caller. Deserialization errors are logged and give null. The loaded team is not
        /// sanity-checked here.
        /// </summary>
        public static TeamDef Load(string filename)
        {

            Stream stream = File.OpenRead(filename);
            XmlSerializer Serializer = new XmlSerializer(typeof(TeamDef));
            try
            {
                TeamDef M = (TeamDef)Serializer.Deserialize(stream);
                stream.Close();
                return M;
            }
            catch (Exception E)
            {
                stream.Close();
                Console.WriteLine("Whilst Loading " + filename + " " + E.ToString());
                return null;
            }
        }


    }
}
