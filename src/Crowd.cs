/*
 * Places four positional crowd sound sources around the pitch and drives the crowd and background
 * music audio from game events. Init must run before the other methods: it builds the four points
 * from the pitch size, and each later method reads them by index 0 to 3. Update is called
 * repeatedly: it starts a new random music track when none is playing and restarts any point's
 * ambient loop that has stopped. The event methods each fetch a fresh cue from the game sound
 * bank, position it at every point (or one random point) against the shared listener, and play it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Lacrosse
{
    public class Crowd
    {
        /// <summary>
        /// One sound source on the stand, holding its position, a 3D emitter and the cues currently
        /// started from it.
        /// </summary>
        class CrowdPoint
        {
            /// <summary>
            /// Position of this point; ReSet can overwrite it after construction.
            /// </summary>
            public Vector3 mLocation;
            /// <summary>
            /// Emitter that Apply3D uses to place this point's cues relative to
            /// Game.mAudioListener.
            /// </summary>
            public AudioEmitter mAudioLoc;
            /// <summary>
            /// Looping crowd background; Update replaces it with a fresh cue whenever it is not
            /// playing.
            /// </summary>
            public Cue mAmbientCue;
            /// <summary>
            /// Holds the most recent one-off reaction cue; each event method replaces the reference
            /// with a new cue.
            /// </summary>
            public Cue mSpotCue;
            /// <summary>
            /// Holds the goal celebration cue; it stays null until GoalScored first runs, so
            /// IsCelebrating checks for null.
            /// </summary>
            public Cue mCelebCue;

            public CrowdPoint(Vector3 Loc)
            {
                this.mLocation = Loc;

                // The cue is fetched but not played, so the first Update finds it not playing and
                // swaps in a new one.
                this.mAmbientCue = Game.GameSoundBank.GetCue("CrowdAmbient");

                this.mAudioLoc = new AudioEmitter();
                this.mAudioLoc.Position = Loc;
            }

        }

        /// <summary>
        /// Always four entries, one per side of the pitch; the loops below hard-code that count.
        /// </summary>
        private CrowdPoint[] mCrowdPoints = new CrowdPoint[4];

        /// <summary>
        /// Background music currently playing, or null before the first Update with audio enabled.
        /// </summary>
        public Cue MusicCue;

        /// <summary>
        /// Range for the random pick in Update, giving track numbers 0 to 10; the three name arrays
        /// below each hold 11 entries.
        /// </summary>
        int NumMusicTracks = 11;

        public string[] TrackNames = new string[]{"Clue",
                                                  "Lonesome Whistle",
                                                  "Hot Wired",
                                                  "Killers & Saviours",
                                                  "Come To My Party",
                                                  "We Runnin",
                                                  "Bodies (On iTunes)",
                                                  "Rehab",
                                                  "Get Away",
                                                  "Lust Over Attraction",
                                                  "Torn"};
        public string[] ArtistNames = new string[]{"Band Alpha",
                                                   "Band Bravo",
                                                   "Band Charlie",
                                                   "Band Charlie",
                                                   "Band Delta",
                                                   "Artist Echo",
                                                   "Band Foxtrot",
                                                   "Band Golf",
                                                   "Band Hotel",
                                                   "Band Hotel",
                                                   "Band Hotel"};
        public string[] LabelNames = new string[]{"bandalpha.example",
                                                  "www.bandbravo.example",
                                                  "myspace.com/BandCharlie",
                                                  "myspace.com/BandCharlie",
                                                  "Available on iTunes",
                                                  "myspace.com/ArtistEcho",
                                                  "www.myspace.com/BandFoxtrot",
                                                  "myspace.com/BandGolf",
                                                  "myspace.com/BandHotel",
                                                  "myspace.com/BandHotel",
                                                  "myspace.com/BandHotel"};


        /// <summary>
        /// -1 means no track has played yet, so the first random pick always passes the repeat
        /// check in Update.
        /// </summary>
        public int CurrentMusicTrack = -1;

        /// <summary>
        /// For pitch dimensions X=100 and Y=60, the points sit at (50,-2,0), (50,62,0), (-2,30,0)
        /// and (102,30,0): the middle of each touchline and each end, two units outside the pitch.
        /// </summary>
        public void Init()
        {
            this.mCrowdPoints[0] = new CrowdPoint(new Vector3(0.5f * Game.PitchRend.WorldDims.X,
                                                      -2f, 0));

            this.mCrowdPoints[1] = new CrowdPoint(new Vector3(0.5f * Game.PitchRend.WorldDims.X,
                                          Game.PitchRend.WorldDims.Y + 2f, 0));

            this.mCrowdPoints[2] = new CrowdPoint(new Vector3(-2f,
                                          Game.PitchRend.WorldDims.Y * 0.5f, 0));
            this.mCrowdPoints[3] = new CrowdPoint(new Vector3(2f + Game.PitchRend.WorldDims.X,
                                          Game.PitchRend.WorldDims.Y * 0.5f, 0));
        }

        /// <summary>
        /// Moves each point onto the translation of the matching stand matrix; needs Init first and
        /// at least four StandVals entries.
        /// </summary>
        public void ReSet()
        {
            for (int i = 0; i < 4; i++)
            {
                this.mCrowdPoints[i].mLocation = Game.PitchRend.StandVals[i].LocMat.Translation;
            }

            return;
        }

        public void Update()
        {
            // With audio off, neither music nor ambient cues are started.
            if (!Game.AudioEnabled) return;

            // A new track is chosen when there is no cue yet or the last one has finished, so
            // music stays continuous without a playlist.
            if ((MusicCue == null) || (!MusicCue.IsPlaying && !MusicCue.IsPreparing))
            {
                //Choose a track
                int NextTrack = 0;
                // Repeats the draw until it differs from the track just played; for example, after
                // track 4, a draw of 4 is rejected and drawn again.
                do
                {
                    NextTrack = Game.GameMan.SetPieceRand.Next(this.NumMusicTracks);
                } while (NextTrack == CurrentMusicTrack);


                // Cue names are "Track" followed by the number, so the music sound bank needs cues
                // Track0 to Track10.
                MusicCue = Game.MusicSoundBank.GetCue("Track" + NextTrack.ToString());
                // Resets the menu's music info timer to 1 each time a new track starts.
                Game.MenuMan.mMusicInfoTimer = 1f;
                MusicCue.Play();

                CurrentMusicTrack = NextTrack;
            }

            // Training matches get music but no crowd sound.
            if (Game.GameMan.IsTrainingMatch()) return;

            // Index 3 is the last one Init fills, so this skips the crowd loops when Update runs
            // before Init.
            if (this.mCrowdPoints[3] == null) return;

            for (int i = 0; i < 4; i++)
            {
                if (!this.mCrowdPoints[i].mAmbientCue.IsPlaying)
                {
                    // While the current menu screen is hidden the in-match ambience is used;
                    // otherwise the "CrowdAmbientFE" variant plays.
                    if (Game.MenuMan.CurrentScreen.IsHidden)
                    {
                        this.mCrowdPoints[i].mAmbientCue = Game.GameSoundBank.GetCue("CrowdAmbient");
                    }
                    else
                    {
                        this.mCrowdPoints[i].mAmbientCue = Game.GameSoundBank.GetCue("CrowdAmbientFE");
                    }
                    // Apply3D is called before Play so the new cue starts at this point's
                    // position.
                    this.mCrowdPoints[i].mAmbientCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                    this.mCrowdPoints[i].mAmbientCue.Play();
                }
            }
        }

        /// <summary>
        /// Plays the same reaction at all four points; the home flag does not change the cue.
        /// </summary>
        public void PlayerDecked(bool home)
        {
            if (!Game.AudioEnabled || Game.GameMan.IsTrainingMatch()) return;

            for (int i = 0; i < 4; i++)
            {
                this.mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("CrowdOppFoul");
                this.mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                this.mCrowdPoints[i].mSpotCue.Play();
            }
        }


        /// <summary>
        /// True while any point's goal celebration cue is still playing; points that have never
        /// celebrated are skipped by the null check.
        /// </summary>
        public bool IsCelebrating()
        {
            foreach (CrowdPoint CP in this.mCrowdPoints)
            {
                if (CP.mCelebCue != null && CP.mCelebCue.IsPlaying)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same test for one point; index must be 0 to 3.
        /// </summary>
        public bool IsCelebrating(int index)
        {
            if (this.mCrowdPoints[index].mCelebCue != null && this.mCrowdPoints[index].mCelebCue.IsPlaying)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The team celebration animations run first, so they still play with audio off or in a
        /// training match.
        /// </summary>
        public void GoalScored(bool home)
        {
            if (home)
            {
                Game.GameMan.HomeTeam.PlayCelebAnims();
            }
            else
            {
                Game.GameMan.AwayTeam.PlayCelebAnims();
            }

            if (!Game.AudioEnabled || Game.GameMan.IsTrainingMatch()) return;

            for (int i = 0; i < 4; i++)
            {
                // Replaces each point's celebration cue, which IsCelebrating then reports until it
                // finishes.
                this.mCrowdPoints[i].mCelebCue = Game.GameSoundBank.GetCue("CrowdGoalCeleb");
                this.mCrowdPoints[i].mCelebCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                this.mCrowdPoints[i].mCelebCue.Play();
            }
        }

        /// <summary>
        /// Crowd reaction to a substitution, played at all four points.
        /// </summary>
        public void SubMade(bool home)
        {
            if (!Game.AudioEnabled || Game.GameMan.IsTrainingMatch()) return;

            for (int i = 0; i < 4; i++)
            {
                this.mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("OurSubMade");
                this.mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                this.mCrowdPoints[i].mSpotCue.Play();
            }
        }

        /// <summary>
        /// Crowd reaction to a player leaving for a substitution, played at all four points.
        /// </summary>
        public void SubGoingOff(bool home)
        {
            if (!Game.AudioEnabled || Game.GameMan.IsTrainingMatch()) return;

            for (int i = 0; i < 4; i++)
            {
                this.mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("OurSubRunningOff");
                this.mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                this.mCrowdPoints[i].mSpotCue.Play();
            }
        }

        /// <summary>
        /// Light applause from all four points at kick-off.
        /// </summary>
        public void StartOfGame()
        {
            if (!Game.AudioEnabled || Game.GameMan.IsTrainingMatch()) return;

            for (int i = 0; i < 4; i++)
            {
                this.mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("CrowdMinorClap");
                this.mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                this.mCrowdPoints[i].mSpotCue.Play();
            }
        }

        /// <summary>
        /// Reuses the "ShotSaved" cue, so hitting the woodwork sounds the same as a save.
        /// </summary>
        public void HitWoodwork(bool home)
        {
            if (!Game.AudioEnabled || Game.GameMan.IsTrainingMatch()) return;

            for (int i = 0; i < 4; i++)
            {
                this.mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("ShotSaved");
                this.mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                this.mCrowdPoints[i].mSpotCue.Play();
            }
        }

        /// <summary>
        /// "CloseShot" reaction from all four points.
        /// </summary>
        public void NearMiss(bool home)
        {
            if (!Game.AudioEnabled || Game.GameMan.IsTrainingMatch()) return;

            for (int i = 0; i < 4; i++)
            {
                this.mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("CloseShot");
                this.mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                this.mCrowdPoints[i].mSpotCue.Play();
            }
        }

        /// <summary>
        /// Plays the "ShotSaved" cue at all four points.
        /// </summary>
        public void ShotSaved(bool home)
        {
            if (!Game.AudioEnabled || Game.GameMan.IsTrainingMatch()) return;

            for (int i = 0; i < 4; i++)
            {
                this.mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("ShotSaved");
                this.mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                this.mCrowdPoints[i].mSpotCue.Play();
            }
        }


        /// <summary>
        /// Unlike the other events, plays at a single randomly chosen point.
        /// </summary>
        public void BallHitRef()
        {
            if (!Game.AudioEnabled || Game.GameMan.IsTrainingMatch()) return;

            bool HomeTeamKicked = Game.GameMan.MatchBall.LastHeldBy.mHome;

            // NextDouble is in [0,1), so the product is below 3.99 and truncation gives 0 to 3;
            // for example 0.6 gives 2.394, which becomes index 2.
            int CPIndex = (int)((float)Game.GameMan.SetPieceRand.NextDouble() * 3.99f);

            this.mCrowdPoints[CPIndex].mSpotCue = Game.GameSoundBank.GetCue("HitRef");
            this.mCrowdPoints[CPIndex].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[CPIndex].mAudioLoc);
            this.mCrowdPoints[CPIndex].mSpotCue.Play();
        }

        /// <summary>
        /// "CrowdOooh" reaction from all four points.
        /// </summary>
        public void NotSoNearMiss(bool home)
        {
            if (!Game.AudioEnabled || Game.GameMan.IsTrainingMatch()) return;

            for (int i = 0; i < 4; i++)
            {
                this.mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("CrowdOooh");
                this.mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                this.mCrowdPoints[i].mSpotCue.Play();
            }
        }

        /// <summary>
        /// Plays "TimeUpShout" at all four points.
        /// </summary>
        public void CallForTime(bool home)
        {
            if (!Game.AudioEnabled || Game.GameMan.IsTrainingMatch()) return;

            for (int i = 0; i < 4; i++)
            {
                this.mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("TimeUpShout");
                this.mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                this.mCrowdPoints[i].mSpotCue.Play();
            }
        }

        /// <summary>
        /// Plays "CrowdComeOn" at all four points when a corner is given.
        /// </summary>
        public void CornerGiven(bool home)
        {
            if (!Game.AudioEnabled || Game.GameMan.IsTrainingMatch()) return;

            for (int i = 0; i < 4; i++)
            {
                this.mCrowdPoints[i].mSpotCue = Game.GameSoundBank.GetCue("CrowdComeOn");
                this.mCrowdPoints[i].mSpotCue.Apply3D(Game.mAudioListener, mCrowdPoints[i].mAudioLoc);
                this.mCrowdPoints[i].mSpotCue.Play();
            }
        }

    }
}
