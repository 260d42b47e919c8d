/*
 * Builds and draws a scrolling space backdrop for a race level: a nebula mesh and a star sphere
 * that follow the camera, streak lines that pass the camera, tumbling asteroids above and below
 * the track, and two rows of blinking buoys along its sides. The constructor only registers file
 * names with the static level holders and fills vertex buffers. reset must run after the holders
 * have loaded, so it can fetch the loaded meshes and textures and then set up lights and fog.
 * update recycles objects that fall behind the camera or player and rebuilds the camera-following
 * matrix that render uses. render draws in a fixed order and changes device state (z-buffer,
 * lighting, fog, light 5) as it goes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxveNix
{
    class RENRINEX_AsteroidBG : RENRINEX_Background
    {

        // mesh for background planet
        private RENRINEX_Mesh mBGNebulaMesh;
        /// <summary>
        /// Fixed rotation followed by translation to the camera position, rebuilt every update;
        /// render uses it as the world matrix for both the nebula and the star points, so both stay
        /// centred on the camera.
        /// </summary>
        private Matrix mBGNebulaTransform;

        private Microsoft.DirectX.Direct3D.VertexBuffer mStarBuffer;
        /// <summary>
        /// The count scales with the detail multiplier; with a multiplier of 1 this is 8000 stars,
        /// which render splits into 800 bright, 800 light, 2400 medium and 4000 dark points.
        /// </summary>
        private int mNumStars = (int) (8000f * RENRINEX_Game.DETAILMULT);
        private Texture mBrightStar;
        private Texture mLightStar;
        private Texture mMediumStar;
        private Texture mDarkStar;

        private Microsoft.DirectX.Direct3D.VertexBuffer mLineBuffer;
        /// <summary>
        /// Each line uses two vertices, so the line buffer holds 2 * mNumLines positions.
        /// </summary>
        private int mNumLines = (int)(100f * RENRINEX_Game.DETAILMULT);

        /// <summary>
        /// Fixed nebula orientation in radians: 0.1π, -7/12π and 13/90π are 18, -105 and 26 degrees
        /// about X, Y and Z.
        /// </summary>
        private float mXRot;
        private float mYRot;
        private float mZRot;

        private Random mRand;

        /// <summary>
        /// Camera Z from the previous update. It starts at 0, so on the first update dz equals
        /// -CamPos.Z, which is 180 when the camera sits at z = -180.
        /// </summary>
        private float mOldCamZ;

        /// <summary>
        /// Asteroids in the lower band use mAsteroidNames and those in the upper band use
        /// mAsteroidNamesDetailed; the names are mesh file names passed to the base constructor.
        /// </summary>
        private List<Asteroid> mAsteroids = new List<Asteroid>();
        private List<string> mAsteroidNames = new List<string>();
        private List<string> mAsteroidNamesDetailed = new List<string>();
        private int mNumAsteroids = (int)(250f * RENRINEX_Game.DETAILMULT);

        /// <summary>
        /// Buoys in two rows, one at each side limit of the player's sideways movement.
        /// </summary>
        private List<Boje> mBojen = new List<Boje>();

        public RENRINEX_AsteroidBG()
        {
            // Only registers the file name; the mesh loads when the holder's resetGraphics runs,
            // and reset fetches it afterwards.
            RENRINEX_BaseLevel.mLevelMeshHolder.addMesh("nebula_bg.x");

            mXRot = (float)Math.PI * 0.1f;
            mYRot = (float)Math.PI * (-7f/12f);
            mZRot = (float)Math.PI * (13f / 90f);

            mRand = new Random();

            float radius = 1000f;
            // Stars sit on a sphere of radius radius around the origin; the world matrix later moves
            // them with the camera so they never get closer.
            mStarBuffer = new VertexBuffer(typeof(CustomVertex.PositionOnly), mNumStars, Project.MyDevice, Usage.WriteOnly | Usage.Points, VertexFormats.Position, Pool.Managed);
            CustomVertex.PositionOnly[] data = (CustomVertex.PositionOnly[])mStarBuffer.Lock(0, 0);
            for (int a = 0; a < mNumStars; a++)
            {
                // r1 acts as latitude and r2 as longitude, so every point has length radius:
                // sin(r1)^2 + cos(r1)^2 = 1.
                float r1 = (float) (mRand.NextDouble() * Math.PI * 2);
                float r2 = (float) (mRand.NextDouble() * Math.PI * 2);

                float t1 = (float)(Math.Sin(r1) * radius);
                float t2 = (float)(Math.Cos(r1) * radius);

                float x = (float)(Math.Cos(r2) * t2);
                float y = (float)(Math.Sin(r2) * t2);
                float z = t1;

                data[a].X = x;
                data[a].Y = y;
                data[a].Z = z;
                
                    mRand.NextDouble();
            }
            mStarBuffer.Unlock();
            

            // Registering the star textures here puts them in the level texture list; reset caches
            // the loaded Texture objects later.
            RENRINEX_BaseLevel.mLevelTexHolder.addTexture("starLight.bmp");
            RENRINEX_BaseLevel.mLevelTexHolder.addTexture("starBright.bmp");
            RENRINEX_BaseLevel.mLevelTexHolder.addTexture("starMid.bmp");
            RENRINEX_BaseLevel.mLevelTexHolder.addTexture("starDark.bmp");

            // Created without WriteOnly, because update locks this buffer every frame and reads
            // the stored Z values back.
            mLineBuffer = new VertexBuffer(typeof(CustomVertex.PositionOnly), 2* mNumLines, Project.MyDevice, 0, VertexFormats.Position, Pool.Managed);
            CustomVertex.PositionOnly[] data2 = (CustomVertex.PositionOnly[]) mLineBuffer.Lock(0, 0);
            // Each pair starts as two identical points: X within ±2000 of the camera, Y within
            // ±600, and Z 0 to 5000 ahead of the camera. update then moves the second point to
            // stretch it into a streak.
            for (int i = 0; i < mNumLines * 2; i += 2)
            {
                float x = (float) (mRand.NextDouble()-0.5) * 4000.0f + RENRINEX_Game.CamPos.X;
                float y = (float) (mRand.NextDouble()-0.5) * 1200.0f;
                float z = RENRINEX_Game.CamPos.Z + (float)mRand.NextDouble() * 5000.0f;

                data2[i].X = x;
                data2[i].Y = y;
                data2[i].Z = z;

                data2[i+1].X = x;
                data2[i+1].Y = y;
                data2[i+1].Z = z;
            }
            mLineBuffer.Unlock();

            // Six asteroid meshes for the lower band and four for the upper band.
            mAsteroidNames.Add("BG_AsteroidA.x"); mAsteroidNames.Add("BG_AsteroidB.x"); mAsteroidNames.Add("BG_AsteroidC.x");
            mAsteroidNames.Add("BG_AsteroidD.x"); mAsteroidNames.Add("BG_AsteroidE.x"); mAsteroidNames.Add("BG_AsteroidF.x");

            mAsteroidNamesDetailed.Add("BG_AsteroidDA.x"); mAsteroidNamesDetailed.Add("BG_AsteroidDB.x"); mAsteroidNamesDetailed.Add("BG_AsteroidDC.x");
            mAsteroidNamesDetailed.Add("BG_AsteroidDD.x");

            // Integer division rounds the lower band down to two thirds: with 250 asteroids,
            // 250/3*2 = 166 lower and 84 upper. Lower asteroids sit at y -400 to -2900, x within
            // ±4000 and z from -5000 to 10000.
            for (int i = 0; i < mNumAsteroids/3*2; i++)
            {
                float x = (float)(mRand.NextDouble() - 0.5) * 8000f;
                float y = (float)(-400 - mRand.NextDouble() * 2500f);
                float z = (float)(mRand.NextDouble() * 15000) - 5000;
                // Next() is never negative, so the modulo always gives a valid list index.
                mAsteroids.Add(new Asteroid(new Vector3(x,y,z), mAsteroidNames[mRand.Next() % mAsteroidNames.Count], true));
            }
            // Starts at the current count, so this loop fills the remainder up to mNumAsteroids;
            // upper asteroids get y from 350 to 2150.
            for (int i = mAsteroids.Count; i < mNumAsteroids; i++)
            {
                float x = (float)(mRand.NextDouble() - 0.5) * 8000f;
                float y = (float)(350 + mRand.NextDouble() * 1800f);
                float z = (float)(mRand.NextDouble() * 15000) - 5000;
                mAsteroids.Add(new Asteroid(new Vector3(x, y, z), mAsteroidNamesDetailed[mRand.Next() % mAsteroidNamesDetailed.Count], false));
            }

            // Sixteen rows 1000 apart, at z = 0 to 15000. Each buoy gets mult 16, so when the
            // player passes it, it jumps 16000 ahead to the end of the chain. Its index sets its
            // place in the blink wave.
            for (int i = 0; i < 16; i++)
            {
                mBojen.Add(new Boje(new Vector3(-RENRINEX_PlayerShip.MAXLEFTRIGHT, 0, i*1000), 16, i));
                mBojen.Add(new Boje(new Vector3(RENRINEX_PlayerShip.MAXLEFTRIGHT, 0, i*1000), 16, i));
            }
        }

        #region Override functions
        /// <summary>
        /// Must run after the level holders have loaded. getTexture returns the current Texture
        /// object, and RENRINEX_Texture.reset disposes and replaces that object on every reload, so
        /// these cached fields must be fetched again after each reload.
        /// </summary>
        public override void reset(int width, int height)
        {
            mLightStar = RENRINEX_BaseLevel.mLevelTexHolder.getTexture("starLight.bmp");
            mBrightStar = RENRINEX_BaseLevel.mLevelTexHolder.getTexture("starBright.bmp");
            mMediumStar = RENRINEX_BaseLevel.mLevelTexHolder.getTexture("starMid.bmp");
            mDarkStar = RENRINEX_BaseLevel.mLevelTexHolder.getTexture("starDark.bmp");

            mBGNebulaMesh = RENRINEX_BaseLevel.mLevelMeshHolder.getMesh("nebula_bg.x");
            mBGNebulaMesh.mMeshMaterials[0].EmissiveColor = new ColorValue(1f, 1f, 1f);

            for (int i = 0; i < mAsteroids.Count; i++)
                mAsteroids[i].reset();

            for (int i = 0; i < mBojen.Count; i++)
                mBojen[i].reset();

            // One warm key light, two dim blue fill lights and a faint light along +Z. Lights 4
            // and 5 start off, and render switches light 5 on only while drawing buoys.
            Project.MyDevice.Lights[0].Type = LightType.Directional;
            Project.MyDevice.Lights[0].DiffuseColor = new ColorValue(1f, 1f, 0.85f);
            Project.MyDevice.Lights[0].Direction = new Vector3(0.5f, -0.2f, -0.2f);
            Project.MyDevice.Lights[0].Enabled = true;
            Project.MyDevice.Lights[0].Update();

            Project.MyDevice.Lights[1].Type = LightType.Directional;
            Project.MyDevice.Lights[1].DiffuseColor = new ColorValue(0.2f, 0.2f, 0.4f);
            Project.MyDevice.Lights[1].Direction = new Vector3(-0.5f, -0.5f, -0.1f);
            Project.MyDevice.Lights[1].Enabled = true;
            Project.MyDevice.Lights[1].Update();

            Project.MyDevice.Lights[2].Type = LightType.Directional;
            Project.MyDevice.Lights[2].DiffuseColor = new ColorValue(0.2f, 0.2f, 0.4f);
            Project.MyDevice.Lights[2].Direction = new Vector3(-0.5f, 0.3f, 0.3f);
            Project.MyDevice.Lights[2].Enabled = true;
            Project.MyDevice.Lights[2].Update();

            Project.MyDevice.Lights[3].Type = LightType.Directional;
            Project.MyDevice.Lights[3].DiffuseColor = new ColorValue(0.1f, 0.1f, 0.1f);
            Project.MyDevice.Lights[3].Direction = new Vector3(0f, 0f, 0.3f);
            Project.MyDevice.Lights[3].Enabled = true;
            Project.MyDevice.Lights[3].Update();

            Project.MyDevice.Lights[4].Enabled = false;
            Project.MyDevice.Lights[5].Enabled = false;

            Project.MyDevice.RenderState.ShadeMode = ShadeMode.Gouraud;

            // Linear vertex fog towards a near-black blue between 5000 and 20000. render overrides
            // the end distance for each group of objects, so these values hold only until the
            // first render.
            Project.MyDevice.RenderState.FogEnable = true;
            Project.MyDevice.RenderState.FogColorValue = Color.FromArgb(0, 0, 0, 10).ToArgb();
            Project.MyDevice.RenderState.FogStart = 5000f;
            Project.MyDevice.RenderState.FogEnd = 20000f;
            Project.MyDevice.RenderState.FogVertexMode = FogMode.Linear;
            Project.MyDevice.RenderState.FogDensity = 1f;
        }

        public override void update(float elapsedTime)
        {
            // Rotation comes first and translation to the camera last, so the nebula and stars
            // keep a fixed orientation and move with the camera. The matrix is rebuilt every
            // update because the camera moves.
            mBGNebulaTransform = Matrix.RotationY(mYRot);
            mBGNebulaTransform *= Matrix.RotationX(mXRot);
            mBGNebulaTransform *= Matrix.RotationZ(mZRot);
            mBGNebulaTransform *= Matrix.Translation(RENRINEX_Game.CamPos);

            // Children get an identity parent, so each one's own transformation is its world
            // matrix.
            foreach(RENRINEX_GameObject obj in mAsteroids)
                obj.update(elapsedTime, Matrix.Identity);

            foreach (RENRINEX_GameObject obj in mBojen)
                obj.update(elapsedTime, Matrix.Identity);

            // dz is the camera's movement along Z since the last update and is negative when the
            // camera moves forward; for example, a move from 1000 to 1010 gives dz = -10.
            float dz = mOldCamZ - RENRINEX_Game.CamPos.Z;
            mOldCamZ = RENRINEX_Game.CamPos.Z;

            CustomVertex.PositionOnly[] data2 = (CustomVertex.PositionOnly[])mLineBuffer.Lock(0, 0);
            {
                float x;
                float y;
                for (int i = 0; i < mNumLines * 2; i += 2)
                {
                    // A streak more than 2000 behind the camera is respawned 5000 to 10000 ahead,
                    // at a new X near the camera and a new Y within ±600. This keeps all mNumLines
                    // streaks in play ahead of the camera.
                    if (data2[i].Z < RENRINEX_Game.CamPos.Z - 2000.0f)
                    {
                        x = (float)(mRand.NextDouble() - 0.5) * 4000.0f + RENRINEX_Game.CamPos.X;
                        y = (float)(mRand.NextDouble() - 0.5) * 1200.0f;

                        data2[i].X = x;
                        data2[i].Y = y;
                        data2[i].Z = RENRINEX_Game.CamPos.Z + (float)mRand.NextDouble() * 5000.0f + 5000;

                        data2[i + 1].X = x;
                        data2[i + 1].Y = y;

                    }
                    // Runs for every line, respawned or not: the second point trails the first by
                    // twice this frame's movement. With dz = -10 it sits 20 units behind, so
                    // streaks get longer as speed rises.
                    data2[i + 1].Z = data2[i].Z + dz * 2f;
                }
                mLineBuffer.Unlock();
            }
        }

        public override void render()
        {
            // Fog, z-buffer and lighting are off for the backdrop, so the nebula and stars are
            // neither fogged nor depth tested, and everything drawn later covers them.
            Project.MyDevice.RenderState.FogEnable = false;

            Project.MyDevice.Transform.World = mBGNebulaTransform;
            Project.MyDevice.RenderState.ZBufferEnable = false;
            Project.MyDevice.RenderState.Lighting = false;
            if (mBGNebulaMesh != null)
            {
                mBGNebulaMesh.render();
            }

            // The stars use the nebula's camera-following world matrix, which is still set from
            // the previous step.
            Project.MyDevice.SetStreamSource(0, mStarBuffer, 0);
            Project.MyDevice.VertexFormat = VertexFormats.Position;
            Project.MyDevice.RenderState.PointSize = 1f;

            Material mat = new Material();
            mat.DiffuseColor = new ColorValue(1f, 1f, 1f);
            mat.AmbientColor = mat.DiffuseColor;
            mat.EmissiveColor = mat.DiffuseColor;
            Project.MyDevice.Material = mat;

            // DrawPrimitives takes a start vertex and a point count. The four ranges follow one
            // another, and the last one takes whatever remains, so every star is drawn exactly
            // once.
            int start = 0;
            int stop = mNumStars / 10;
            Project.MyDevice.SetTexture(0, mBrightStar);
            Project.MyDevice.DrawPrimitives(PrimitiveType.PointList, start, stop);

            start += stop;
            stop = mNumStars / 10;
            Project.MyDevice.SetTexture(0, mLightStar);
            Project.MyDevice.DrawPrimitives(PrimitiveType.PointList, start, stop);

            start += stop;
            stop = mNumStars * 3 / 10;
            Project.MyDevice.SetTexture(0, mMediumStar);
            Project.MyDevice.DrawPrimitives(PrimitiveType.PointList, start, stop);

            start += stop;
            stop = mNumStars - start;
            Project.MyDevice.SetTexture(0, mDarkStar);
            Project.MyDevice.DrawPrimitives(PrimitiveType.PointList, start, stop);

            // Streak vertices are stored in world coordinates, so they need the identity world
            // matrix; they are also depth tested against asteroids and buoys.
            Project.MyDevice.RenderState.ZBufferEnable = true;
            Project.MyDevice.Transform.World = Matrix.Identity;
            Project.MyDevice.SetTexture(0, mDarkStar);
            Project.MyDevice.SetStreamSource(0, mLineBuffer, 0);
            Project.MyDevice.DrawPrimitives(PrimitiveType.LineList, 0, mNumLines);

            // hier nebel
            #region RENDER NEBEL
            Project.MyDevice.RenderState.Lighting = true;
            // Asteroids fog out completely at 12000 units. Buoys then use a range of 5000 to 25000
            // and get the extra light 5, which shines along +Z.
            Project.MyDevice.RenderState.FogEnable = true;
            Project.MyDevice.RenderState.FogEnd = 12000f;
            foreach (RENRINEX_GameObject obj in mAsteroids)
            {
                Project.MyDevice.Transform.World = obj.getTransformationMatrix();

                obj.render();
            }
            Project.MyDevice.RenderState.FogStart = 5000;
            Project.MyDevice.RenderState.FogEnd = 25000;
            Project.MyDevice.Lights[5].Type = LightType.Directional;
            Project.MyDevice.Lights[5].DiffuseColor = new ColorValue(0.1f, 0.1f, 0.1f);
            Project.MyDevice.Lights[5].Direction = new Vector3(0f, 0f, 1f);
            Project.MyDevice.Lights[5].Enabled = true;
            Project.MyDevice.Lights[5].Update();

            foreach (RENRINEX_GameObject obj in mBojen)
            {
                Project.MyDevice.Transform.World = obj.getTransformationMatrix();

                obj.render();
            }

            Project.MyDevice.RenderState.FogStart = 5000;
            // Light 5 is switched off again so that it lights only the buoys.
            Project.MyDevice.Lights[5].Enabled = false;
            Project.MyDevice.Lights[5].Update();
            #endregion
        }
        #endregion

        #region Nested classes
        /// <summary>
        /// Background asteroid whose size, spin and respawn positions come from its own Random. The
        /// Random is seeded from the start X+Z, so two asteroids with equal X+Z get the same
        /// sequence.
        /// </summary>
        private class Asteroid : RENRINEX_GameObject
        {
            private float mScale = 1f;
            private Random mRand;

            private float drX;
            private float drY;
            private float drZ;

            /// <summary>
            /// Selects the height band the asteroid respawns into: true for the lower band, false
            /// for the upper band.
            /// </summary>
            private bool mLower;

            public Asteroid(Vector3 newPosition, string asteroidName, bool lower)
                : base(newPosition, asteroidName, "")
            {
                mLower = lower;
                mRand = new Random((int)(newPosition.Z + newPosition.X));
                // Scale ranges from 0.75 to 4.75.
                mScale = (float)mRand.NextDouble() * 4f + 0.75f;

                // Spin rates of 0 to 55 per second on each axis; update converts the accumulated
                // angles from degrees to radians.
                drX = (float)mRand.NextDouble() * 55f ;
                drY = (float)mRand.NextDouble() * 55f ;
                drZ = (float)mRand.NextDouble() * 55f ;
            }

            public override void update(float elapsedTime, Microsoft.DirectX.Matrix parentTransformation)
            {
                // Recycles only while the level time is within intro plus race length; after that,
                // passed asteroids stay behind. A respawned asteroid lands 10000 to 20000 ahead of
                // the camera and keeps its band.
                if (position.Z < RENRINEX_Game.CamPos.Z - 5550 && RENRINEX_BaseLevel.mLevelTime < RENRINEX_GameLevel.mRaceLength + RENRINEX_GameLevel.mIntroLength)
                {
                    position.Z = (float)mRand.NextDouble() * 10000 + 10000 + RENRINEX_Game.CamPos.Z;
                    position.X = (float)(mRand.NextDouble() - 0.5) * 8000f;

                    if (mLower)
                    {
                        position.Y = (float)(-400 - mRand.NextDouble() * 2500f);
                    }
                    else
                    {
                        position.Y = (float)(350 + mRand.NextDouble() * 1800f);
                    }
                }

                xAngle += drX * elapsedTime;
                yAngle += drY * elapsedTime;
                zAngle += drZ * elapsedTime;


                // DirectX multiplies row vectors from the left, so this product rotates about Y,
                // then X, then Z, then scales, then translates.
                transformation = Matrix.RotationY((float)Math.PI * yAngle / 180);
                transformation *= Matrix.RotationX((float)Math.PI * xAngle / 180);
                transformation *= Matrix.RotationZ((float)Math.PI * zAngle / 180);

                transformation *= Matrix.Scaling(mScale, mScale, mScale);
                transformation *= Matrix.Translation(position.X, position.Y, position.Z);
            }

        }

        /// <summary>
        /// Side-of-track buoy that leapfrogs ahead once passed and blinks red in a wave that runs
        /// along the rows.
        /// </summary>
        private class Boje :  RENRINEX_GameObject
        {
            private int mMult;
            private float lightValue;
            private float time;

            private int mIndex;

            public Boje(Vector3 position, int mult, int index)
                : base(position, "boje.x", "")
            {
                lightValue = 0f;
                mMult = mult;
                mIndex = index;
            }

            public override void update(float elapsedTime, Microsoft.DirectX.Matrix parentTransformation)
            {
                // Once the player is 250 past the buoy, it moves ahead by 1000 * mMult. With mult
                // 16, a buoy at z 0 jumps to 16000, the slot after the last of the sixteen rows.
                // This happens only while the race runs.
                if (RENRINEX_Game.PlayerPos.Z > position.Z + 250 && RENRINEX_BaseLevel.mLevelTime < RENRINEX_GameLevel.mRaceLength + RENRINEX_GameLevel.mIntroLength)
                { 
                    position.Z += 1000 * mMult;
                }

                time += elapsedTime;
                // One blink every 0.5 seconds. Each index delays the phase by index/8 of a period,
                // so rows i and i+8 blink together and the wave runs down the rows.
                float phase = time / 0.5f;
                phase -= 2.0f * mIndex / mMult;

                // Fractional part of phase. The cast truncates toward zero, so a negative phase
                // (early on, for high indices) gives a negative fraction, which the clamp below
                // turns into full light.
                lightValue = phase - (int)phase;

                // Maps fraction 0 to 0.25 to full light and 0.25 to 0.5 to a fade down to 0; the
                // rest of the period is dark. For example, fraction 0.375 gives 2 - 1.5 = 0.5.
                lightValue = 2 - lightValue * 4;

                if(lightValue < 0)
                    lightValue = 0;
                if (lightValue > 1)
                    lightValue = 1;
                
                base.update(elapsedTime, parentTransformation);
            }

            public override void render()
            {
                if (mMeshReference != null)
                {
                    // The emissive red of material 1 follows lightValue and is set just before
                    // drawing.
                    mMeshReference.mMeshMaterials[1].EmissiveColor = new ColorValue(lightValue, 0f, 0f);
                }

                base.render();
            }

            
        }
        #endregion
    }
}
