/*
 * A destructible, spinning asteroid with a randomly chosen mesh, scale, spin rates and break
 * sound. Each update removes it once the player is 1500 units past it during the intro and race,
 * and otherwise tests the level's shots for hits in the XZ plane. When its life runs out it plays
 * the sound and has the level spawn parts, and the next update removes it. Render draws the mesh
 * while intact and always draws two nested outlines from the shared static vertex buffer mBBox.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.AudioVideoPlayback;

namespace IxveNix
{
    class RENRINEX_HeroAsteroid : RENRINEX_GameObject
    {
        // Keep a reference to the level, so we can remove this asteroid and spawn debris
        private RENRINEX_GameLevel mLevel;

        private Sound mDestroySound;

        /// <summary>
        /// Each hit subtracts 10, so five hits destroy an asteroid.
        /// </summary>
        private int mLife = 50;
        public float mScale = 1.5f;

        /// <summary>
        /// Spin rates in degrees per unit of elapsedTime, each in [0, 55).
        /// </summary>
        private float drX, drY, drZ;

        public static VertexBuffer mBBox;

        public RENRINEX_HeroAsteroid(Microsoft.DirectX.Vector3 newPosition, RENRINEX_GameLevel level)
            : base(newPosition, "HERO_AsteroidB.x", "")
        {
            mLevel = level;

            // Scale falls in [0.75, 1.75).
            mScale = (float)RENRINEX_Game.Rand.NextDouble() + 0.75f;

            drX = (float)RENRINEX_Game.Rand.NextDouble() * 55f;
            drY = (float)RENRINEX_Game.Rand.NextDouble() * 55f;
            drZ = (float)RENRINEX_Game.Rand.NextDouble() * 55f;

            // Picks one of three meshes with roughly equal odds, replacing the mesh name passed to
            // the base constructor.
            float type = (float)RENRINEX_Game.Rand.NextDouble();
            if (type < 0.33f)
                mMeshName = "HERO_AsteroidA.x";
            else if (type < 0.66f)
                mMeshName = "HERO_AsteroidB.x";
            else
                mMeshName = "HERO_AsteroidC.x";

            // NextDouble is below 1, so the product truncates to 0, 1 or 2 and every value has a
            // case.
            int sound = (int)(RENRINEX_Game.Rand.NextDouble() * 3.0);
            switch (sound)
            {
                case 0:
                    mDestroySound = RENRINEX_BaseLevel.mLevelSoundHolder.getSound("asteroidbreak.wav");
                    break;
                case 1:
                    mDestroySound = RENRINEX_BaseLevel.mLevelSoundHolder.getSound("asteroidbreak2.wav");
                    break;
                case 2:
                    mDestroySound = RENRINEX_BaseLevel.mLevelSoundHolder.getSound("asteroidbreak3.wav");
                    break;
            }

        }
        public override void update(float elapsedTime, Matrix parentTransformation)
        {
            // The pass-by removal applies only while level time is inside the intro plus race
            // length.
            if (RENRINEX_Game.PlayerPos.Z > (this.position.Z + 1500.0f) && RENRINEX_BaseLevel.mLevelTime < RENRINEX_GameLevel.mRaceLength + RENRINEX_GameLevel.mIntroLength)
            {
                mLevel.removeAsteroid(this);
                return;
            }

            if (mLife > 0)
            {
                float deltaX, deltaZ;
                float sqrDist;
                // Hit radius scales with size and is compared squared to avoid a square root; at
                // scale 1 the threshold is 32400. Height (Y) is ignored.
                float distValue = 180.0f * mScale;
                distValue = distValue * distValue;
 
                foreach(RENRINEX_LXRWeapon shot in mLevel.mShots)
                {
                    deltaZ = shot.position.Z - this.position.Z;
                    deltaX = shot.position.X - this.position.X;

                    sqrDist = (deltaZ * deltaZ) + (deltaX * deltaX);
                    if (sqrDist < distValue)
                    {
                        // Several shots in one frame each subtract 10, and every shot that hits is
                        // flagged for deletion.
                        mLife -= 10;
                        shot.mDelete = true;
                    }
                }

                // Destruction effects fire once, because later updates take the else branch.
                if (mLife <= 0)
                {
                    RENRINEX_Game.hitAsteroids++;
                    mDestroySound.Play();
                    mLevel.createParts(position);
                }
            }
            else
                mLevel.removeAsteroid(this);

            this.xAngle += drX * elapsedTime;
            this.yAngle += drY * elapsedTime;
            this.zAngle += drZ * elapsedTime;

            // Row-vector order: rotate about Y, then X, then Z, then scale, then translate to the
            // world position.
            this.transformation = Matrix.RotationY((float)Math.PI * this.yAngle / 180.0f);
            this.transformation *= Matrix.RotationX((float)Math.PI * this.xAngle / 180.0f);
            this.transformation *= Matrix.RotationZ((float)Math.PI * this.zAngle / 180.0f);

            this.transformation *= Matrix.Scaling(mScale, mScale, mScale);
            this.transformation *= Matrix.Translation(this.position.X,
                                                        this.position.Y,
                                                        this.position.Z);
        }

        /// <summary>
        /// A destroyed asteroid loses its mesh but keeps its outline until it is removed.
        /// </summary>
        public override void render()
        {
            // Draw the mesh only while the asteroid is still intact
            if(mLife > 0)
                base.render();

            // Then draw the bounding box outline
            Project.MyDevice.SetTexture(0, null);

            // The 24 line-list primitives read 48 vertices from mBBox.
            Project.MyDevice.SetStreamSource(0, mBBox, 0);
            Project.MyDevice.VertexFormat = CustomVertex.PositionOnly.Format;

            // Calculate position and set the world matrix
            Matrix m = Matrix.Scaling(mScale,
                                mScale,
                                mScale);

            // The outline ignores the spin, so it stays axis-aligned.
            m *= Matrix.Translation(this.position.X,
                                        this.position.Y,
                                        this.position.Z);

            // Set it
            Project.MyDevice.Transform.World = m;
            Material newMaterial = new Material();
            newMaterial.EmissiveColor = new ColorValue(0.4f, 0.4f, 0.8f, 0.0f);
            newMaterial.AmbientColor = newMaterial.EmissiveColor;
            newMaterial.DiffuseColor = newMaterial.EmissiveColor;
            Project.MyDevice.Material = newMaterial;

            Project.MyDevice.DrawPrimitives(PrimitiveType.LineList, 0, 24);

            // The second, slightly smaller box gives a doubled outline.
            m = Matrix.Scaling(mScale - 0.04f,
                                mScale - 0.04f,
                                mScale - 0.04f);

            m *= Matrix.Translation(this.position.X,
                                        this.position.Y,
                                        this.position.Z);

            // Set it
            Project.MyDevice.Transform.World = m;
            Project.MyDevice.DrawPrimitives(PrimitiveType.LineList, 0, 24);

        }

        /// <summary>
        /// Destroys the asteroid without the sound or the hit counter; the next update removes it.
        /// </summary>
        public void explode()
        {
            mLife = 0;
            mLevel.createParts(position);
        }
    }
}
