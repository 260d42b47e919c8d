/*
 * Loads a keyframe animation from a text file into named channels and returns linearly
 * interpolated X/Y/Z values for any time. The constructor reads the file line by line. A channel
 * tag starts a new Curve, a step-size tag sets that Curve's key spacing, and bracketed triples are
 * appended as keys to the most recent Curve. Callers look up a channel's index once with
 * getChannelIndex, then pass that index and a time to getValue, which hands the work to that
 * Curve. All data is read at construction, so later calls only index into the loaded lists.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxveNix
{
    /// <summary>
    /// Holds one Curve per channel in file order, and the indices returned by getChannelIndex are
    /// positions in that list.
    /// </summary>
    class RENRINEX_Animation
    {
        /// <summary>
        /// Inner class to seperate animation into channels.
        /// </summary>
        private class Curve
        {
            /// <summary>
            /// Constructor, gets the name of the channel.
            /// </summary>
            /// <param name="channelName">Name of the channel.</param>
            public Curve(string channelName)
            {
                mChannelName = channelName;
            }
            /// <summary>
            /// Sets the StepSize (interval).
            /// </summary>
            /// <param name="stepSize">Interval.</param>
            public void setStepSize(float stepSize)
            {
                mStepSize = stepSize;
            }
            /// <summary>
            /// Add an animation key.
            /// </summary>
            /// <param name="newValue">New key.</param>
            public void addKey(Vector3 newValue)
            {
                // mNumKeys is kept equal to mKeys.Count, and addKey is the only place either
                // changes, so getValue and getAnimationLength can rely on it.
                mKeys.Add(newValue);
                mNumKeys++;
            }
            /// <summary>
            /// Returns the name of the channel.
            /// </summary>
            /// <returns>Name of the channel.</returns>
            public string getChannelName()
            {
                return mChannelName;
            }
            /// <summary>
            /// Returns interpolated key at requested time.
            /// </summary>
            /// <param name="time">Target.</param>
            /// <returns>Interpolated key.</returns>
            public Vector3 getValue(float time)
            {
                // calculate interval

                float interval = time / mStepSize;
                // Casting truncates, so the integer part picks the key at or before the time and
                // the remainder becomes the blend factor t. For example, step 0.5 and time 1.3
                // give 2.6, which means key 2 with t = 0.6.
                int keyIndex = (int)interval;

                // and t factor

                interval -= (float)keyIndex;

                // get the target and the next key

                Vector3 value = new Vector3();
                Vector3 nextKey;

                // Past the last key both ends of the blend are the last key, so the difference is
                // zero and the result holds at the last key whatever t is. A curve with no keys
                // reaches index -1 here and throws.
                if (keyIndex >= mNumKeys)
                {
                    // end of animation

                    value = mKeys[mNumKeys - 1];
                    nextKey = value;

                    // reset keyIndex to

                    keyIndex = mNumKeys - 1;
                }
                else
                {
                    // get next key

                    value = mKeys[keyIndex];

                    // Within the final step there is no following key, so the last key is held
                    // rather than blended toward anything.
                    if (keyIndex == mNumKeys - 1)
                    {
                        // set nextKey to the last key

                        nextKey = mKeys[keyIndex];
                    }
                    else
                    {
                        // get next key

                        nextKey = mKeys[keyIndex + 1];
                    }
                }

                // interpolate between key and key[i+1]

                float diff = nextKey.X - value.X;
                // This is a linear blend per component, value + (next - value) * t. With t = 0.6
                // and X going from 2 to 7, the result is 2 + 5 * 0.6 = 5.
                value.X += (diff * interval);
                diff = nextKey.Y - value.Y;
                value.Y += (diff * interval);
                diff = nextKey.Z - value.Z;
                value.Z += (diff * interval);

                // return interpolated key

                return value;
            }
            /// <summary>
            /// Returns the length.
            /// </summary>
            /// <returns>Length.</returns>
            public float getAnimationLength()
            {
                // Length counts one step per key, so 4 keys at step 0.5 give 2.0, which is one
                // step past the time of the last key (1.5).
                return mNumKeys * mStepSize;
            }
            /// <summary>
            /// List of keys.
            /// </summary>
            private List<Vector3> mKeys = new List<Vector3>();
            /// <summary>
            /// Name of channel.
            /// </summary>
            private string mChannelName;
            /// <summary>
            /// Number of keys.
            /// </summary>
            private int mNumKeys = 0;
            /// <summary>
            /// Interval.
            /// </summary>
            private float mStepSize = 0.0f;
        }
        /// <summary>
        /// Constructor, reads animation file.
        /// </summary>
        /// <param name="animationName">Name of animation.</param>
        public RENRINEX_Animation(string animationName)
        {
            // name of animation

            mAnimationName = animationName;

            // name of file
            // ; this is the RENRINEX_Animation name!.
            // ; remember this could be different from the .anm name.

            string fileName = System.IO.Directory.GetCurrentDirectory() + "\\anim\\" + animationName + ".anm";

            // read through the animation file

            using (StreamReader r = new StreamReader(fileName))
            {
                string inputData = null;
                // Tracks the most recent channel, which receives step sizes and keys; any seen
                // before the first channel tag are dropped.
                Curve curve = null;

                while ((inputData = r.ReadLine()) != null)
                {
                    // Trimming first lets indented tags and keys be recognised by their first
                    // character, and blank lines are skipped.
                    inputData = inputData.Trim();

                    if (inputData.Length == 0)
                    {
                        continue;
                    }

                    // commentary (animation name)

                    if (inputData[0] == ';')
                    {
                        continue;
                    }
                    else if (inputData[0] == '<')
                    {
                        // Tags have the form <name=value>. For "<channel=pos>" the '=' is at index
                        // 8, so the name is characters 1 to 7, "channel", and the value is the 3
                        // characters after '=' up to but not including the closing character,
                        // "pos". A tag without '=' makes the Substring call throw.
                        int pos = inputData.IndexOf('=');
                        string cmd = inputData.Substring(1, pos - 1);

                        string val = inputData.Substring(pos + 1, inputData.Length - pos - 2);

                        cmd.ToLower();

                        if (cmd == "channel")
                        {
                            // remember channelName

                            curve = new Curve(val);
                            // Channels are appended in file order, which fixes the indices
                            // getChannelIndex returns and makes the first channel the one
                            // getAnimationLength measures.
                            mCurves.Add(curve);

                            continue;
                        }

                        if (cmd == "stepSize")
                        {
                            val = val.Replace('.', RENRINEX_Game.KOMMA);

                            if (curve != null)
                            {
                                curve.setStepSize((float)Convert.ToDouble(val));
                            }

                            continue;
                        }
                    }
                    else if (inputData[0] == '[')
                    {
                        // Drops the first and last characters, the brackets around the
                        // comma-separated X, Y and Z.
                        inputData = inputData.Substring(1);
                        inputData = inputData.Substring(0, inputData.Length - 1);

                        int commaPos = inputData.IndexOf(',');

                        // A line with fewer than two commas is skipped without adding a key, so
                        // the curve keeps only complete triples.
                        if (commaPos == -1)
                        {
                            continue;
                        }

                        string val = inputData.Substring(0, commaPos);
                        Vector3 key = new Vector3();
                        val = val.Replace('.', RENRINEX_Game.KOMMA);
                        key.X = (float)Convert.ToDouble(val);

                        inputData = inputData.Substring(commaPos + 1);

                        commaPos = inputData.IndexOf(',');

                        if (commaPos == -1)
                        {
                            continue;
                        }

                        val = inputData.Substring(0, commaPos);
                        val = val.Replace('.', RENRINEX_Game.KOMMA);
                        key.Y = (float)Convert.ToDouble(val);

                        inputData = inputData.Substring(commaPos + 1);

                        // Everything after the second comma is taken as Z.
                        val = inputData;
                        val = val.Replace('.', RENRINEX_Game.KOMMA);
                        key.Z = (float)Convert.ToDouble(val);

                        if (curve != null)
                        {
                            curve.addKey(key);
                        }

                        continue;
                    }
                }
            }


        }
        /// <summary>
        /// Returns the index of the requested channel.
        /// </summary>
        /// <param name="channelName">Channel name.</param>
        /// <returns>Channel.</returns>
        public int getChannelIndex(string channelName)
        {
            // Linear search with an exact, case-sensitive string comparison; if names repeat, the
            // first matching channel wins.
            for (int i = 0; i < mCurves.Count; i++)
            {
                if (mCurves[i].getChannelName() == channelName)
                {
                    return i;
                }
            }

            // A result of -1 means not found, and passing it on to getValue makes the list index
            // throw, so callers need to check it.
            return -1;
        }
        /// <summary>
        /// Returns current value of the channel.
        /// </summary>
        /// <param name="channelIndex">Channel.</param>
        /// <param name="time">Target.</param>
        /// <returns>Vector with interpolated key.</returns>
        public Vector3 getValue(int channelIndex, float time)
        {
            return mCurves[channelIndex].getValue(time);
        }
        /// <summary>
        /// Returns length of first animations (total length).
        /// </summary>
        /// <returns>Length.</returns>
        public float getAnimationLength()
        {
            // Only the first channel is measured, so other channels' lengths play no part, and an
            // animation file with no channel tag makes this throw.
            return mCurves[0].getAnimationLength();
        }
        /// <summary>
        /// Animation curve.
        /// </summary>
        private List<Curve> mCurves = new List<Curve>();
        /// <summary>
        /// Name of animation.
        /// </summary>
        private string mAnimationName;
    }
}
