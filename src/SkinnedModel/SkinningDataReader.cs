using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SkinnedModel
{
    /// <summary>
    /// Makes the SkinningData of an animated model from the text after the model placeholder's
    /// tag line. One statement a line, numbers in invariant culture, '#' lines ignored:
    ///   bones N                     N bones, each with an identity bind pose
    ///   parents P0 P1 ... PN-1      parent of each bone (-1 for the root); without it bone 0 is
    ///                               the root and every other bone hangs from it
    ///   clip NAME DURATION          a clip (the name may hold spaces) DURATION seconds long
    ///   key BONE SECONDS X Y Z      a keyframe of the last clip: BONE moved by X Y Z at SECONDS
    /// A bone with no key line in a clip gets identity keyframes at 0 and at the clip's end.
    /// </summary>
    public class SkinningDataReader : ContentTypeReader<SkinningData>
    {
        protected override SkinningData Read(ContentReader input, SkinningData existingInstance)
        {
            int boneCount = 0;
            List<int> hierarchy = null;
            var clips = new Dictionary<string, AnimationClip>();
            var clipOrder = new List<string>();
            var durations = new Dictionary<string, TimeSpan>();
            var keys = new Dictionary<string, List<Keyframe>>();
            string lastClip = null;

            using (var text = new StreamReader(input.BaseStream, Encoding.UTF8, false, 1024, true))
            {
                string line;
                while ((line = text.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#"))
                        continue;

                    string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    switch (words[0])
                    {
                        case "bones":
                            boneCount = int.Parse(words[1], CultureInfo.InvariantCulture);
                            break;
                        case "parents":
                            hierarchy = new List<int>();
                            for (int i = 1; i < words.Length; i++)
                                hierarchy.Add(int.Parse(words[i], CultureInfo.InvariantCulture));
                            break;
                        case "clip":
                            lastClip = string.Join(" ", words, 1, words.Length - 2);
                            durations[lastClip] = Seconds(words[words.Length - 1]);
                            keys[lastClip] = new List<Keyframe>();
                            clipOrder.Add(lastClip);
                            break;
                        case "key":
                            if (lastClip == null)
                                throw new InvalidDataException("key line before any clip line");
                            keys[lastClip].Add(new Keyframe(int.Parse(words[1], CultureInfo.InvariantCulture),
                                Seconds(words[2]),
                                Matrix.CreateTranslation(Number(words[3]), Number(words[4]), Number(words[5]))));
                            break;
                        default:
                            throw new InvalidDataException("unknown skinning data line: " + line);
                    }
                }
            }

            if (hierarchy == null)
            {
                hierarchy = new List<int>();
                for (int i = 0; i < boneCount; i++)
                    hierarchy.Add(i == 0 ? -1 : 0);
            }
            if (hierarchy.Count != boneCount)
                throw new InvalidDataException("parents line does not give one parent per bone");

            var bindPose = new List<Matrix>();
            var inverseBindPose = new List<Matrix>();
            for (int i = 0; i < boneCount; i++)
            {
                bindPose.Add(Matrix.Identity);
                inverseBindPose.Add(Matrix.Identity);
            }

            foreach (string name in clipOrder)
            {
                List<Keyframe> clipKeys = keys[name];
                var keyed = new bool[boneCount];
                foreach (Keyframe key in clipKeys)
                {
                    if (key.Bone < 0 || key.Bone >= boneCount)
                        throw new InvalidDataException("key for a bone that does not exist: " + key.Bone);
                    keyed[key.Bone] = true;
                }
                for (int bone = 0; bone < boneCount; bone++)
                {
                    if (!keyed[bone])
                    {
                        clipKeys.Add(new Keyframe(bone, TimeSpan.Zero, Matrix.Identity));
                        clipKeys.Add(new Keyframe(bone, durations[name], Matrix.Identity));
                    }
                }
                clipKeys.Sort((a, b) => a.Time.CompareTo(b.Time));
                clips[name] = new AnimationClip(durations[name], clipKeys);
            }

            return new SkinningData(clips, bindPose, inverseBindPose, hierarchy);
        }

        static float Number(string word)
        {
            return float.Parse(word, CultureInfo.InvariantCulture);
        }

        static TimeSpan Seconds(string word)
        {
            return TimeSpan.FromTicks((long)(double.Parse(word, CultureInfo.InvariantCulture) * TimeSpan.TicksPerSecond));
        }
    }
}
