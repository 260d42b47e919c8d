/*
 * Implements one gate of a recycling row. Each gate tests the player as they pass, counts a hit or
 * a miss, and then jumps far ahead once the player is well past it, so a small set of gates forms
 * an endless course. Results go to static counters on RENRINEX_Game and flash colours on RENRINEX_Hud. The
 * static mLastPos links successive relocations so consecutive gates stay within MAXDELTA of each
 * other sideways. Gates start marked as checked, so the first pass plays only a countdown cue and
 * scoring begins after a gate has moved forward.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxveNix
{
    /// <summary>
    /// RENRINEX_Gate class.
    /// </summary>
    class RENRINEX_Gate : RENRINEX_GameObject
    {
        /// <summary>
        /// These textures and quads are static and shared by every gate; nothing in this class
        /// creates them.
        /// </summary>
        public static Microsoft.DirectX.Direct3D.Texture mBeamTex = null;
        public static Microsoft.DirectX.Direct3D.Texture mGateBaseTex = null;
        public static VertexBuffer mBeamA;
        public static VertexBuffer mBeamB;
        public static VertexBuffer mGateBase = null;
        /// <summary>
        /// The distance in X between the two posts. The hit window extends 50 past each post, so a
        /// hit needs the player within 250 of the gate centre.
        /// </summary>
        private float    mGateWidth = 400;
        private RENRINEX_GameLevel mLevel;
        /// <summary>
        /// A relocated gate jumps 6000 * mMult forward, so with mMult 5 it moves 30000 units.
        /// </summary>
        private int mMult;
        private float lightValue;
        private float time;
        private int mIndex;
        private bool mChecked;
        private bool mStart = true;
        /// <summary>
        /// Static, so it holds the X of whichever gate was relocated most recently, across all
        /// gates.
        /// </summary>
        private static float mLastPos = 0;
        private static float MAXDELTA = 1100;
        private Sound mHitSound;
        private Sound mMissSound;
        private Sound mStartSound;
        private Sound mStartSoundHigh;

        /// <summary>
        /// RENRINEX_Gate constructor.
        /// </summary>
        /// <param name="newPosition">position</param>
        /// <param name="mult">number of gates ahead</param>
        /// <param name="index">current gate</param>
        /// <param name="level">level reference</param>
        public RENRINEX_Gate(Vector3 newPosition, int mult, int index, RENRINEX_GameLevel level) : base(newPosition, "tor.x", "")
        {
            mLevel = level;
            mMult = mult;
            lightValue = 0;
            mIndex = index;
            time = 0;
            // Starting checked means the first pass through the hit zone only plays the start cue
            // and never scores.
            mChecked = true;
            // Sounds are looked up by name in the level's sound holder, and a name that is not
            // loaded gives null.
            mHitSound = RENRINEX_BaseLevel.mLevelSoundHolder.getSound("GateHit.wav");
            mMissSound = RENRINEX_BaseLevel.mLevelSoundHolder.getSound("GateMiss.wav");
            mStartSound = RENRINEX_BaseLevel.mLevelSoundHolder.getSound("countdown.wav");
            mStartSoundHigh = RENRINEX_BaseLevel.mLevelSoundHolder.getSound("countdown_high.wav");
        }

        /// <summary>
        /// Update function.
        /// </summary>
        /// <param name="elapsedTime">elapsed time in seconds</param>
        /// <param name="parentTransformation">parent matrix</param>
        public override void update(float elapsedTime, Matrix parentTransformation)
        {
            /// check gate hit
            if (RENRINEX_Game.PlayerPos.Z < position.Z + 350 &&
                RENRINEX_Game.PlayerPos.Z > position.Z - 250 &&
                mLevel.mRaceTime > 0)
            {
                // The zone spans 250 behind to 350 ahead of the gate along Z and is active only
                // while race time remains. Because mChecked is set below, each pass scores once.
                if (!mChecked)
                {
                    if (RENRINEX_Game.PlayerPos.X > position.X - mGateWidth / 2 - 50 &&
                        RENRINEX_Game.PlayerPos.X < position.X + mGateWidth / 2 + 50)
                    {
                        mHitSound.Play();
                        RENRINEX_Hud.mFlashLeftTime = 0.2f;
                        RENRINEX_Hud.mFlashLeftColor = new ColorValue(0, 1, 0);
                        RENRINEX_Hud.mFlashRightTime = 0.2f;
                        RENRINEX_Hud.mFlashRightColor = new ColorValue(0, 1, 0);
                        RENRINEX_Game.hitGates++;

                    }
                    else
                    {
                        mMissSound.Play();
                        // On a miss, a player X greater than the gate's flashes the left panel and
                        // a smaller one flashes the right.
                        if (RENRINEX_Game.PlayerPos.X > position.X)
                        {
                            RENRINEX_Hud.mFlashLeftTime = 0.4f;
                            RENRINEX_Hud.mFlashLeftColor = new ColorValue(0.65f, 0.2f, 0);
                        }
                        if (RENRINEX_Game.PlayerPos.X < position.X)
                        {
                            RENRINEX_Hud.mFlashRightTime = 0.4f;
                            RENRINEX_Hud.mFlashRightColor = new ColorValue(0.65f, 0.2f, 0);
                        }
                        RENRINEX_Game.missedGates++;
                    }

                }
                else
                {
                    if (mStart)
                    {
                        // Gate index 0 plays the high countdown tone and every other gate the
                        // normal one.
                        if (mIndex > 0)
                        {
                            mStartSound.Play();
                        }
                        else
                        {
                            mStartSoundHigh.Play();
                        }
                    }
                    mStart = false;
                }
                mChecked = true;
                mStart = false;
            }

            //move gates in front if PlayerPos passes this one
            // move gates closer if in range
            if (RENRINEX_Game.PlayerPos.Z > position.Z + 1500 &&
                RENRINEX_BaseLevel.mLevelTime < (RENRINEX_GameLevel.mIntroLength + RENRINEX_GameLevel.mRaceLength - 3) &&
                mLevel.mRaceTime > 0)
            {
                // Relocation needs the player 1500 past the gate, race time left, and level time
                // more than 3 before the end of intro plus race, so no gate is moved during that
                // last stretch.
                mChecked = false;
                position.Z += 6000 * mMult;
                // The new X is uniform in [-900, 900) and is then pulled within MAXDELTA of the
                // last placed gate. For example, with a last X of 800 and a drawn X of -600, delta
                // is -1400, so X becomes -600 - (-1400 + 1100) = -300, exactly 1100 from 800.
                position.X = -900 + 1800 * (float)RENRINEX_Game.Rand.NextDouble();
                float delta = position.X - mLastPos;
                if (delta < -MAXDELTA) position.X -= (delta + MAXDELTA);
                if (delta > MAXDELTA) position.X -= (delta - MAXDELTA);
                mLastPos = position.X;
            }
            time += elapsedTime;

            /// simulate start lights
            float phase = time;
            // The phase advances one unit per second and is offset by 2*mIndex/mMult, so the
            // lights pulse in a staggered wave along the row.
            phase -= 2f * mIndex / mMult;

            // With fractional phase f, 3 - 5f is clamped to [0,1]: f up to 0.4 gives full
            // brightness, which fades to 0 at f = 0.6 and stays dark for the rest of the cycle. A
            // negative phase truncates toward zero, so f is negative and the light clamps to full.
            lightValue = phase - (int)phase;
            lightValue = 3 - lightValue * 5;
            if (lightValue < 0) lightValue = 0;
            if (lightValue > 1) lightValue = 1;
        }

        /// <summary>
        /// Get transformation matrix.
        /// </summary>
        /// <returns>matrix</returns>
        public override Matrix getTransformationMatrix()
        {
            // render builds its own world matrices from position and does not use this.
            return new Matrix();
        }

        /// <summary>
        /// Render gate.
        /// </summary>
        public override void render()
        {
            // teleporter "lighting"
            if (mMeshReference != null)
            {
                // Material 1 of the mesh gets the light value as emissive grey, so it glows
                // regardless of scene lighting.
                mMeshReference.mMeshMaterials[1].EmissiveColor = new ColorValue(lightValue, lightValue, lightValue);
            }

            // render left part
            Matrix m = Matrix.Translation(position.X - mGateWidth / 2, position.Y, position.Z);
            Project.MyDevice.Transform.World = m;
            base.render();

            // render right part
            Matrix m2 = Matrix.RotationY((float)Math.PI);
            // The right post is the same mesh turned 180 degrees about Y, so it faces the left
            // post.
            m2 *= Matrix.Translation(position.X + mGateWidth / 2, position.Y, position.Z);
            Project.MyDevice.Transform.World = m2;
            base.render();

            // render beam
            if (!mChecked)
            {
                Project.MyDevice.RenderState.Lighting = false;
                // The beam is drawn with the left post's transform, so the beam and base quads are
                // placed relative to that post.
                Project.MyDevice.Transform.World = m;
                Project.MyDevice.SetTexture(0, mBeamTex);
                Project.MyDevice.RenderState.AlphaBlendEnable = true;
                // One/One blending adds the beam colour onto what is already drawn, so black
                // texels leave the scene unchanged.
                Project.MyDevice.RenderState.SourceBlend = Blend.One;
                Project.MyDevice.RenderState.DestinationBlend = Blend.One;
                Project.MyDevice.VertexFormat = CustomVertex.PositionColoredTextured.Format;
                Project.MyDevice.SetStreamSource(0, mBeamA, 0);
                Project.MyDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);
                Project.MyDevice.SetStreamSource(0, mBeamB, 0);
                Project.MyDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);
           
                Project.MyDevice.SetTexture(0, mGateBaseTex);
                Project.MyDevice.SetStreamSource(0, mGateBase, 0);
                Project.MyDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);

                Project.MyDevice.RenderState.AlphaBlendEnable = false;
                Project.MyDevice.RenderState.SourceBlend = Blend.One;
                // One/Zero with blending off means plain overwrite for the draws that follow.
                Project.MyDevice.RenderState.DestinationBlend = Blend.Zero;
                Project.MyDevice.RenderState.Lighting = true;
            }
        }
    }
}
