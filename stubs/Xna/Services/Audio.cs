// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Audio (no sound; cues and categories keep their state).
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions
    {
        AsAuthored = 0,
        Immediate = 1
    }

    public class AudioListener
    {
        public AudioListener()
        {
            Forward = Vector3.Forward;
            Up = Vector3.Up;
        }

        public Vector3 Position { get; set; }
        public Vector3 Forward { get; set; }
        public Vector3 Up { get; set; }
        public Vector3 Velocity { get; set; }
    }

    public class AudioEmitter
    {
        public AudioEmitter()
        {
            Forward = Vector3.Forward;
            Up = Vector3.Up;
        }

        public Vector3 Position { get; set; }
        public Vector3 Forward { get; set; }
        public Vector3 Up { get; set; }
        public Vector3 Velocity { get; set; }
    }

    /// <summary>
    /// The engine, wave banks and sound banks open their XACT files beside the executable (the
    /// placeholders are short text files) and fail as XNA does when a file is missing.
    /// </summary>
    internal static class AudioFiles
    {
        internal static void Check(string path)
        {
            string full = Path.IsPathRooted(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            if (!File.Exists(full))
            {
                throw new FileNotFoundException("Audio file not found: " + path, full);
            }
        }
    }

    public class AudioEngine : IDisposable
    {
        internal class CategoryState
        {
            internal string Name;
            internal float Volume = 1.0f;
            internal bool Paused;
            internal readonly List<Cue> Cues = new List<Cue>();
        }

        private readonly Dictionary<string, CategoryState> mCategories = new Dictionary<string, CategoryState>();

        public AudioEngine(string settingsFile)
        {
            AudioFiles.Check(settingsFile);
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Drops stopped cues from the categories; nothing else happens over time.
        /// </summary>
        public void Update()
        {
            lock (mCategories)
            {
                foreach (CategoryState c in mCategories.Values)
                {
                    lock (c.Cues)
                    {
                        c.Cues.RemoveAll(cue => cue.IsStopped || cue.IsDisposed);
                    }
                }
            }
        }

        public AudioCategory GetCategory(string name)
        {
            return new AudioCategory(GetCategoryState(name));
        }

        internal CategoryState GetCategoryState(string name)
        {
            lock (mCategories)
            {
                CategoryState state;
                if (!mCategories.TryGetValue(name, out state))
                {
                    state = new CategoryState();
                    state.Name = name;
                    mCategories.Add(name, state);
                }
                return state;
            }
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public struct AudioCategory
    {
        private readonly AudioEngine.CategoryState mState;

        internal AudioCategory(AudioEngine.CategoryState state)
        {
            mState = state;
        }

        public string Name { get { return mState.Name; } }

        internal float Volume { get { return mState.Volume; } }

        public void SetVolume(float volume)
        {
            mState.Volume = volume;
        }

        public void Stop(AudioStopOptions options)
        {
            foreach (Cue cue in Cues())
            {
                cue.Stop(options);
            }
        }

        public void Pause()
        {
            mState.Paused = true;
            foreach (Cue cue in Cues())
            {
                cue.Pause();
            }
        }

        public void Resume()
        {
            mState.Paused = false;
            foreach (Cue cue in Cues())
            {
                cue.Resume();
            }
        }

        private Cue[] Cues()
        {
            lock (mState.Cues)
            {
                return mState.Cues.ToArray();
            }
        }
    }

    public class WaveBank : IDisposable
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
            AudioFiles.Check(nonStreamingWaveBankFilename);
        }

        public WaveBank(AudioEngine audioEngine, string streamingWaveBankFilename, int offset, short packetsize)
        {
            AudioFiles.Check(streamingWaveBankFilename);
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    /// <summary>
    /// Any cue name gives a cue; every cue belongs to the "Default" category.
    /// </summary>
    public class SoundBank : IDisposable
    {
        private readonly AudioEngine mEngine;

        public SoundBank(AudioEngine audioEngine, string filename)
        {
            AudioFiles.Check(filename);
            mEngine = audioEngine;
        }

        public bool IsDisposed { get; private set; }

        public Cue GetCue(string name)
        {
            return new Cue(name, mEngine.GetCategoryState("Default"));
        }

        public void PlayCue(string name)
        {
            GetCue(name).Play();
        }

        public void PlayCue(string name, AudioListener listener, AudioEmitter emitter)
        {
            Cue cue = GetCue(name);
            cue.Apply3D(listener, emitter);
            cue.Play();
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    /// <summary>
    /// A cue plays from Play until it is stopped (there is no sound, so it never ends by itself).
    /// </summary>
    public class Cue : IDisposable
    {
        private readonly AudioEngine.CategoryState mCategory;
        private readonly Dictionary<string, float> mVariables = new Dictionary<string, float>();
        private bool mPlaying, mPaused, mStopped;

        internal Cue(string name, AudioEngine.CategoryState category)
        {
            Name = name;
            mCategory = category;
        }

        public string Name { get; private set; }
        public bool IsPrepared { get { return !mPlaying && !mStopped; } }
        public bool IsPreparing { get { return false; } }
        public bool IsPlaying { get { return mPlaying; } }
        public bool IsPaused { get { return mPaused; } }
        public bool IsStopped { get { return mStopped; } }
        public bool IsDisposed { get; private set; }

        public void Play()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("Cue");
            }
            if (mPlaying || mStopped)
            {
                throw new InvalidOperationException("A cue can be played only once.");
            }
            mPlaying = true;
            mPaused = mCategory.Paused;
            lock (mCategory.Cues)
            {
                mCategory.Cues.Add(this);
            }
        }

        public void Stop(AudioStopOptions options)
        {
            if (mPlaying)
            {
                mPlaying = false;
                mPaused = false;
                mStopped = true;
            }
        }

        public void Pause()
        {
            if (mPlaying)
            {
                mPaused = true;
            }
        }

        public void Resume()
        {
            if (mPlaying)
            {
                mPaused = false;
            }
        }

        public void Apply3D(AudioListener listener, AudioEmitter emitter)
        {
            // No sound is placed: nothing to compute.
        }

        public void SetVariable(string name, float value)
        {
            mVariables[name] = value;
        }

        public float GetVariable(string name)
        {
            float value;
            mVariables.TryGetValue(name, out value);
            return value;
        }

        public void Dispose()
        {
            mPlaying = false;
            mPaused = false;
            IsDisposed = true;
        }
    }
}
