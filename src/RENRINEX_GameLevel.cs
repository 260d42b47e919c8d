/*
 * Runs one race level: the player flies forward along +Z through gates while asteroids appear
 * ahead, break into parts and sometimes drop symbols, and a fuel pickup turns up at random
 * intervals. The constructor loads sounds and meshes, zeroes the shared counters in RENRINEX_Game,
 * builds the static gate and asteroid vertex buffers and places four gates; reset must then run
 * before the first update, because it fetches the sounds that update and keyHandler play. Each
 * update advances mLevelTime, counts down mRaceTime once the intro is over, spawns asteroids and
 * pickups, then updates every object list, and render draws them in a fixed order. Game objects
 * change the lists through fire, createParts and the remove methods. Once intro, race and extro
 * time have passed, render shows a fading score screen and keyHandler collects a name, appends a
 * record to a CSV file and switches to the main menu.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using System.Windows.Forms;
using Microsoft.Samples.DirectX.UtilityToolkit;
using System.IO;
using Microsoft.DirectX.AudioVideoPlayback;

namespace IxveNix {
    /// <summary>
    /// Derives from RENRINEX_BaseLevel, from which it inherits mLevelTime, the sound and mesh
    /// holders, mLevelBackground and mBackgroundMusic used throughout.
    /// </summary>
    public class RENRINEX_GameLevel :RENRINEX_BaseLevel{
        /// <summary>
        /// The ship receives this level in its constructor; its intro and extro lengths set the
        /// level's phase timing.
        /// </summary>
        private RENRINEX_PlayerShip mPlayer;
        /// <summary>
        /// Static and copied from the player in the constructor; the race clock only starts running
        /// once mLevelTime passes this value.
        /// </summary>
        public static float mIntroLength = 0;
        /// <summary>
        /// Also copied from the player; the score screen appears once mLevelTime exceeds intro,
        /// race and extro lengths added together.
        /// </summary>
        public static float mExtroLength = 0;
        /// <summary>
        /// Race duration in the units of elapsedTime; it also drives the asteroid cap in
        /// createAsteroids.
        /// </summary>
        public static float mRaceLength = 200;
        /// <summary>
        /// Filled by createAsteroids and emptied through removeAsteroid.
        /// </summary>
        public List<RENRINEX_GameObject> mAsteroids = new List<RENRINEX_GameObject>();
        /// <summary>
        /// Asteroid fragments added in batches by createParts and taken out through removePart.
        /// </summary>
        public List<RENRINEX_GameObject> mParts = new List<RENRINEX_GameObject>();
        /// <summary>
        /// Shots are added two per fire call and taken out through removeShot.
        /// </summary>
        public List<RENRINEX_GameObject> mShots = new List<RENRINEX_GameObject>();
        /// <summary>
        /// Replaced in the constructor and then holding exactly the four gates built there; nothing
        /// in this class removes a gate.
        /// </summary>
        public List<RENRINEX_GameObject> mGates = new List<RENRINEX_GameObject>();
        /// <summary>
        /// Symbols dropped by createParts with a 40 percent chance per call.
        /// </summary>
        public List<RENRINEX_GameObject> mSymbols = new List<RENRINEX_GameObject>();
        /// <summary>
        /// Mesh file names that the constructor loads and createParts picks from at random.
        /// </summary>
        private List<string> mPartNames = new List<string>();
        /// <summary>
        /// Recomputed on every createAsteroids call from the time already raced, so the starting
        /// value of 3 is overwritten before it is ever compared.
        /// </summary>
        int MAXASTEROIDS = 3;
        /// <summary>
        /// Countdown to the next fuel pickup, reset to a random value in [0, 25) whenever a pickup
        /// is removed.
        /// </summary>
        float mTimeToAfterburn;
        /// <summary>
        /// Countdown between asteroid spawn attempts; it is reset after every attempt, whether or
        /// not an asteroid was spawned.
        /// </summary>
        float mTimeToAsteroid;
        /// <summary>
        /// Player Z at the last spawn; a new asteroid needs the player to be more than 1500 units
        /// further along.
        /// </summary>
        float mLastAsteroidZ = 0;
        /// <summary>
        /// At most one fuel pickup exists at a time; null means none is active.
        /// </summary>
        private RENRINEX_BonusFuel mAfterBurn;
        private RENRINEX_Hud mHud;
        /// <summary>
        /// Remaining race time, starting at mRaceLength. It can end slightly below zero because a
        /// whole frame is subtracted at once.
        /// </summary>
        public float mRaceTime;
        /// <summary>
        /// Both sounds are looked up by name in reset, so they are null until reset has run.
        /// </summary>
        private Sound mKeySound;
        private Sound mCountdownSound;
        /// <summary>
        /// Built from key presses on the score screen and written out when Return is pressed.
        /// </summary>
        private string mPlayerName = "";

        public RENRINEX_GameLevel() {
            resetEverything();
            // Registers the sound files by name; reset and the game objects look them up from the
            // holder afterwards.
            mLevelSoundHolder.addSound("Engine_Low.wav");
            mLevelSoundHolder.addSound("Engine_LowNormal.wav");
            mLevelSoundHolder.addSound("Engine_Normal.wav");
            mLevelSoundHolder.addSound("Engine_NormalHigh.wav");
            mLevelSoundHolder.addSound("Engine_High.wav");
            mLevelSoundHolder.addSound("Engine_Afterburner.wav");
            mLevelSoundHolder.addSound("shot.wav");
            mLevelSoundHolder.addSound("hit.wav");
            mLevelSoundHolder.addSound("asteroidbreak.wav");
            mLevelSoundHolder.addSound("asteroidbreak2.wav");
            mLevelSoundHolder.addSound("asteroidbreak3.wav");
            mLevelSoundHolder.addSound("shield.wav");
            mLevelSoundHolder.addSound("GateHit.wav");
            mLevelSoundHolder.addSound("GateMiss.wav");
            mLevelSoundHolder.addSound("alert.wav");
            mLevelSoundHolder.addSound("countdown.wav");
            mLevelSoundHolder.addSound("countdown_high.wav");
            mLevelSoundHolder.addSound("renrinex.wav");
            mLevelSoundHolder.addSound("fuel.wav");
            mLevelSoundHolder.addSound("key.wav");

            // need to add these all again for some reason...
            mLevelSoundHolder.addSound("Engine_Low.wav");
            mLevelSoundHolder.addSound("Engine_LowNormal.wav");
            mLevelSoundHolder.addSound("Engine_Normal.wav");
            mLevelSoundHolder.addSound("Engine_NormalHigh.wav");
            mLevelSoundHolder.addSound("Engine_High.wav");
            mLevelSoundHolder.addSound("Engine_Afterburner.wav");
            mLevelSoundHolder.addSound("countdown.wav");

            // Zeroes the shared camera, player position and score counters in RENRINEX_Game, so
            // getScore starts from zero for this level.
            RENRINEX_Game.CamPos = new Vector3(0, 0, 0);
            RENRINEX_Game.PlayerPos = new Vector3(0, 0, 0);
            RENRINEX_Game.missedGates = 0;
            RENRINEX_Game.hitGates = 0;
            RENRINEX_Game.hitAsteroids = 0;
            RENRINEX_Game.collidedAsteroids = 0;
            RENRINEX_Game.numSymbols = 0;
            // Replaces the list from the field initializer before the gates are added to it.
            mGates = new List<RENRINEX_GameObject>();
            mLevelBackground = new RENRINEX_AsteroidBG();
            // The player must exist before its intro and extro lengths are copied and before the
            // HUD, which takes it as an argument, is built.
            mPlayer = new RENRINEX_PlayerShip(new Vector3(0, 0, 0), this);
            mIntroLength = mPlayer.mIntroLength;
            mExtroLength = mPlayer.mExtroLength;
            // Without music, the stop and play calls in reset and on Return are skipped by their
            // null checks.
            mBackgroundMusic = null;
            mHud = new RENRINEX_Hud(mPlayer, this);
            // Meshes are loaded through the level's mesh holder by file name.
            mLevelMeshHolder.addMesh("afterburn.x");
            mLevelMeshHolder.addMesh("renrinex_logo.x");

            mLevelMeshHolder.addMesh("HERO_AsteroidA.x");
            mLevelMeshHolder.addMesh("HERO_AsteroidB.x");
            mLevelMeshHolder.addMesh("HERO_AsteroidC.x");

            // Each part name is loaded as a mesh in the loop below, and createParts later indexes
            // this list at random.
            mPartNames.Add("asteroid_part01.x");
            mPartNames.Add("asteroid_part02.x");
            mPartNames.Add("asteroid_part03.x");
            mPartNames.Add("asteroid_part04.x");
            mPartNames.Add("asteroid_part05.x");
            mPartNames.Add("asteroid_part06.x");
            mPartNames.Add("asteroid_part07.x");

            foreach (string name in mPartNames) {
                mLevelMeshHolder.addMesh(name);
            }

            // Builds the static gate textures and buffers before any gate is constructed.
            createGateResources();

            // The gates sit on the Z axis 6000 units apart, at Z = 1000, 7000, 13000 and 19000.
            mGates.Add(new RENRINEX_Gate(new Vector3(0,0, 1000), 4, 1, this));
            mGates.Add(new RENRINEX_Gate(new Vector3(0,0, 7000), 4, 2, this));
            mGates.Add(new RENRINEX_Gate(new Vector3(0,0, 13000), 4, 3, this));
            mGates.Add(new RENRINEX_Gate(new Vector3(0,0, 19000), 4, 0, this));
            // Rebuilds the static corner-marker buffer that every RENRINEX_HeroAsteroid shares.
            createAsteroidBBox();
            loadGraphics();

            // The camera position is set to the origin again after all objects have been built.
            RENRINEX_Game.CamPos = new Vector3(0, 0, 0);

            // The race clock starts full and the first asteroid attempt waits only for the
            // level-time gate in createAsteroids; the first fuel pickup comes after a random delay
            // of 0 to 25.
            mRaceTime = mRaceLength;
            mTimeToAsteroid = 0f;
            mTimeToAfterburn = (float)RENRINEX_Game.Rand.NextDouble() * 25f;
        }
        /// <summary>
        /// Builds a static 48-vertex buffer that marks the corners of a cube of half-size 120. Each
        /// of the 8 corners gets 3 vertex pairs (8 × 6 = 48), and each pair runs from the corner 40
        /// units inward along one edge. For example, corner (-120, -120, -120) gets pairs ending at
        /// (-120, -120, -80), (-120, -80, -120) and (-80, -120, -120). Any existing buffer is
        /// disposed first, so building a new level replaces the old one.
        /// </summary>
        private static void createAsteroidBBox() {
            if (RENRINEX_HeroAsteroid.mBBox != null)
                RENRINEX_HeroAsteroid.mBBox.Dispose();
            RENRINEX_HeroAsteroid.mBBox = new VertexBuffer(typeof(CustomVertex.PositionOnly), 48,
                Project.MyDevice, 0, CustomVertex.PositionOnly.Format, Pool.Managed);
            // Lock(0, 0) locks the whole buffer, and the array it returns must be completely
            // filled before Unlock.
            CustomVertex.PositionOnly[] pPts = (CustomVertex.PositionOnly[])RENRINEX_HeroAsteroid.mBBox.Lock(0, 0);

            // l is the half-size of the marked cube and tl the length of each corner tick.
            float l = 120;
            float tl = 40;

            pPts[0].Position = new Vector3(-l, -l, -l);
            pPts[1].Position = new Vector3(-l, -l, -l + tl);
            pPts[2].Position = new Vector3(-l, -l, -l);
            pPts[3].Position = new Vector3(-l, -l + tl, -l);
            pPts[4].Position = new Vector3(-l, -l, -l);
            pPts[5].Position = new Vector3(-l + tl, -l, -l);

            pPts[6].Position = new Vector3(l, -l, -l);
            pPts[7].Position = new Vector3(l, -l, -l + tl);
            pPts[8].Position = new Vector3(l, -l, -l);
            pPts[9].Position = new Vector3(l, -l + tl, -l);
            pPts[10].Position = new Vector3(l, -l, -l);
            pPts[11].Position = new Vector3(l - tl, -l, -l);


            pPts[12].Position = new Vector3(l, l, -l);
            pPts[13].Position = new Vector3(l, l, -l + tl);
            pPts[14].Position = new Vector3(l, l, -l);
            pPts[15].Position = new Vector3(l, l - tl, -l);
            pPts[16].Position = new Vector3(l, l, -l);
            pPts[17].Position = new Vector3(l - tl, l, -l);

            pPts[18].Position = new Vector3(-l, l, -l);
            pPts[19].Position = new Vector3(-l, l, -l + tl);
            pPts[20].Position = new Vector3(-l, l, -l);
            pPts[21].Position = new Vector3(-l, l - tl, -l);
            pPts[22].Position = new Vector3(-l, l, -l);
            pPts[23].Position = new Vector3(-l + tl, l, -l);

            pPts[24].Position = new Vector3(-l, -l, l);
            pPts[25].Position = new Vector3(-l, -l, l - tl);
            pPts[26].Position = new Vector3(-l, -l, l);
            pPts[27].Position = new Vector3(-l, -l + tl, l);
            pPts[28].Position = new Vector3(-l, -l, l);
            pPts[29].Position = new Vector3(-l + tl, -l, l);

            pPts[30].Position = new Vector3(l, -l, l);
            pPts[31].Position = new Vector3(l, -l, l - tl);
            pPts[32].Position = new Vector3(l, -l, l);
            pPts[33].Position = new Vector3(l, -l + tl, l);
            pPts[34].Position = new Vector3(l, -l, l);
            pPts[35].Position = new Vector3(l - tl, -l, l);


            pPts[36].Position = new Vector3(l, l, l);
            pPts[37].Position = new Vector3(l, l, l - tl);
            pPts[38].Position = new Vector3(l, l, l);
            pPts[39].Position = new Vector3(l, l - tl, l);
            pPts[40].Position = new Vector3(l, l, l);
            pPts[41].Position = new Vector3(l - tl, l, l);

            pPts[42].Position = new Vector3(-l, l, l);
            pPts[43].Position = new Vector3(-l, l, l - tl);
            pPts[44].Position = new Vector3(-l, l, l);
            pPts[45].Position = new Vector3(-l, l - tl, l);
            pPts[46].Position = new Vector3(-l, l, l);
            pPts[47].Position = new Vector3(-l + tl, l, l);

            // Unlock commits the vertex data; the buffer cannot be drawn while it is locked.
            RENRINEX_HeroAsteroid.mBBox.Unlock();
        }

        /// <summary>
        /// Textures are loaded from the "texture" folder under the current working directory, so
        /// the process must be started from the game folder. The buffers created here are static
        /// and shared by all gates; those of an earlier level are released first.
        /// </summary>
        private static void createGateResources() {
            // mGateBase being non-null is used as the sign that all five gate resources exist, and
            // all five are disposed together before being rebuilt.
            if (RENRINEX_Gate.mGateBase != null) {
                RENRINEX_Gate.mBeamTex.Dispose();
                RENRINEX_Gate.mGateBaseTex.Dispose();
                RENRINEX_Gate.mBeamA.Dispose();
                RENRINEX_Gate.mBeamB.Dispose();
                RENRINEX_Gate.mGateBase.Dispose();
            }
            // Each texture path is built from the current directory, so a different working
            // directory changes which file is loaded.
            String path = Directory.GetCurrentDirectory() + "\\texture\\engineglow.png";
            RENRINEX_Gate.mBeamTex = TextureLoader.FromFile(Project.MyDevice, path);
            path = Directory.GetCurrentDirectory() + "\\texture\\gatebase.png";
            RENRINEX_Gate.mGateBaseTex = TextureLoader.FromFile(Project.MyDevice, path);
            // Each quad uses 4 vertices in the managed pool.
            RENRINEX_Gate.mBeamA = new VertexBuffer(typeof(CustomVertex.PositionColoredTextured),4,
                Project.MyDevice, 0, CustomVertex.PositionColoredTextured.Format, Pool.Managed);
            RENRINEX_Gate.mBeamB = new VertexBuffer(typeof(CustomVertex.PositionColoredTextured),4,
                Project.MyDevice, 0, CustomVertex.PositionColoredTextured.Format, Pool.Managed);
            RENRINEX_Gate.mGateBase = new VertexBuffer(typeof(CustomVertex.PositionColoredTextured),4,
                Project.MyDevice, 0, CustomVertex.PositionColoredTextured.Format, Pool.Managed);

            // init beam A
            CustomVertex.PositionColoredTextured[] pPts = (CustomVertex.PositionColoredTextured[])RENRINEX_Gate.mBeamA.Lock(0, 0);
            // Beam A is a quad 402 units wide in X that slopes from (y -30, z -37) down to (y -40,
            // z -50). Tu from 0.15 to 0.85 uses the middle of the texture across the beam, and Tv
            // from 0 to 2 spans the texture twice along it. Every vertex has the same faint green
            // colour with alpha 25.
            pPts[0].Position = new Vector3(-1f, -30f, -37f);
            pPts[0].Tu = 0.15f;
            pPts[0].Tv = 0f;
            pPts[0].Color = Color.FromArgb(25, 110, 255, 110).ToArgb();
            pPts[1].Position = new Vector3(401f, -30f, -37f);
            pPts[1].Tu = 0.85f;
            pPts[1].Tv = 0f;
            pPts[1].Color = Color.FromArgb(25, 110, 255, 110).ToArgb();
            pPts[2].Position = new Vector3(401f, -40f, -50f);
            pPts[2].Tu = 0.85f;
            pPts[2].Tv = 2f;
            pPts[2].Color = Color.FromArgb(25, 110, 255, 110).ToArgb();
            pPts[3].Position = new Vector3(1f, -40f, -50f);
            pPts[3].Tu = 0.15f;
            pPts[3].Tv = 2f;
            pPts[3].Color = Color.FromArgb(25, 110, 255, 110).ToArgb();
            RENRINEX_Gate.mBeamA.Unlock();

            // init beam B
            pPts = (CustomVertex.PositionColoredTextured[])RENRINEX_Gate.mBeamB.Lock(0, 0);
            // Beam B has the same shape as beam A, moved to the opposite Z side: it runs from z 50
            // down to z 38.
            pPts[0].Position = new Vector3(-1f, -30f, 50f);
            pPts[0].Tu = 0.15f;
            pPts[0].Tv = 0f;
            pPts[0].Color = Color.FromArgb(25, 110, 255, 110).ToArgb();
            pPts[1].Position = new Vector3(401f, -30f, 50f);
            pPts[1].Tu = 0.85f;
            pPts[1].Tv = 0f;
            pPts[1].Color = Color.FromArgb(25, 110, 255, 110).ToArgb();
            pPts[2].Position = new Vector3(401f, -40f, 38f);
            pPts[2].Tu = 0.85f;
            pPts[2].Tv = 2f;
            pPts[2].Color = Color.FromArgb(25, 110, 255, 110).ToArgb();
            pPts[3].Position = new Vector3(1f, -40f, 38f);
            pPts[3].Tu = 0.15f;
            pPts[3].Tv = 2f;
            pPts[3].Color = Color.FromArgb(25, 110, 255, 110).ToArgb();
            RENRINEX_Gate.mBeamB.Unlock();

            // init gatebase
            pPts = (CustomVertex.PositionColoredTextured[])RENRINEX_Gate.mGateBase.Lock(0, 0);
            // The base starts at the lower edge of beam A (y -40, z -50) and extends 400 units
            // back and 40 down to (y -80, z -450). It maps the full texture once.
            pPts[0].Position = new Vector3(-1f, -40f, -50f);
            pPts[0].Tu = 0f;
            pPts[0].Tv = 0f;
            pPts[0].Color = Color.FromArgb(25, 110, 255, 110).ToArgb();
            pPts[1].Position = new Vector3(401f, -40f, -50f);
            pPts[1].Tu = 1f;
            pPts[1].Tv = 0f;
            pPts[1].Color = Color.FromArgb(25, 110, 255, 110).ToArgb();
            pPts[2].Position = new Vector3(401f, -80f, -450f);
            pPts[2].Tu = 1f;
            pPts[2].Tv = 1f;
            pPts[2].Color = Color.FromArgb(25, 110, 255, 110).ToArgb();
            pPts[3].Position = new Vector3(1f, -80f, -450f);
            pPts[3].Tu = 0f;
            pPts[3].Tv = 1f;
            pPts[3].Color = Color.FromArgb(25, 110, 255, 110).ToArgb();
            RENRINEX_Gate.mGateBase.Unlock();
        }

        public override void reset() {
            // Only the player, asteroids, parts, gates and fuel pickup are reset; shots and
            // symbols are left as they are.
            if (mPlayer != null) {
                mPlayer.reset();
            }
            foreach (RENRINEX_GameObject go in mAsteroids) {
                go.reset();
            }
            foreach (RENRINEX_GameObject go in mParts) {
                go.reset();
            }
            foreach (RENRINEX_GameObject go in mGates) {
                go.reset();
            }
            // Background and HUD are resized to the current window on every reset.
            mLevelBackground.reset(Project.CurrentWindowWidth, Project.CurrentWindowHeight);
            mHud.reset(Project.CurrentWindowWidth, Project.CurrentWindowHeight);
            if (mAfterBurn != null) {
                mAfterBurn.reset();
            }
            resetCamera();
            // Fetches the sounds that update and keyHandler play, which is why reset has to run
            // before either of them.
            mKeySound = mLevelSoundHolder.getSound("key.wav");
            mCountdownSound = mLevelSoundHolder.getSound("countdown.wav");
            // Stop and then Play makes the music start over from the beginning.
            if (mBackgroundMusic != null) {
                mBackgroundMusic.Stop();
                mBackgroundMusic.Play();
            }
        }

        public override void update(float elapsedTime) {
            // Plays the countdown sound when mLevelTime crosses a whole number during this frame
            // while 0 <= mRaceTime <= 5, giving about one tick per level-time unit at the end of
            // the race. Example: mLevelTime 203.98 plus 0.03 gives 204.01, so 203 < 204 and the
            // sound plays.
            if ((int)mLevelTime < (int) (mLevelTime + elapsedTime) && mRaceTime <= 5 && mRaceTime >= 0) {
                mCountdownSound.Play();
            }
            // Level time is advanced before the player update, so the player sees this frame's
            // time.
            mLevelTime += elapsedTime;
            if (mPlayer != null)
                mPlayer.update(elapsedTime, Matrix.Identity);
            // Spawning and the race clock only run between the end of the intro and the point
            // where mRaceTime drops to zero; existing objects keep updating after that.
            if (mLevelTime > mIntroLength && mRaceTime > 0) {
                mRaceTime -= elapsedTime;
                createAsteroids(elapsedTime);
                updateBonusItems(elapsedTime);
            }
            // Objects are updated after spawning, so an asteroid created this frame is also
            // updated this frame.
            updateGameObjects(elapsedTime);
            mLevelBackground.update(elapsedTime);
            mHud.update(elapsedTime);
            // The view matrix is built after every update has run, so render uses this frame's
            // camera.
            RENRINEX_Game.ViewMatrix = Matrix.LookAtLH(RENRINEX_Game.CamPos, RENRINEX_Game.CamTarget, RENRINEX_Game.CamUp);
        }
        private void updateBonusItems(float elapsedTime) {
            // The timer keeps falling while a pickup is active, but it is only checked while
            // mAfterBurn is null.
            mTimeToAfterburn -= elapsedTime;
            if (mAfterBurn == null && mTimeToAfterburn < 0) {
                // Spawns the pickup at a random X in [-900, 900), at Y 0, and 20000 units ahead of
                // the player.
                mAfterBurn = new RENRINEX_BonusFuel(new Vector3((float)RENRINEX_Game.Rand.NextDouble() * 1800f - 900f, 0,
                    mPlayer.position.Z + 20000), mPlayer);
                this.mAfterBurn.reset();
            }
            if (mAfterBurn != null) {
                mAfterBurn.update(elapsedTime, Matrix.Identity);
                // Once the pickup reports it can be deleted, the slot is cleared and a new random
                // delay of 0 to 25 begins.
                if (mAfterBurn.deleteMe()) {
                    mAfterBurn = null;
                    mTimeToAfterburn = (float)RENRINEX_Game.Rand.NextDouble() * 25f;
                }
            }
        }
        private void updateGameObjects(float elapsedTime) {
            // Each list is walked by index from the end, using a count taken beforehand. If an
            // object removes itself from its list during its update, the elements still waiting to
            // be visited keep their indexes.
            int count = mAsteroids.Count;
            for (int i = count; i > 0; i--) {
                mAsteroids[i-1].update(elapsedTime, Matrix.Identity);
            }
            count = mParts.Count;
            for (int i = count; i > 0; i--) {
                mParts[i-1].update(elapsedTime, Matrix.Identity);
            }
            count = mSymbols.Count;
            for (int i = count; i > 0; i--) {
                mSymbols[i-1].update(elapsedTime, Matrix.Identity);
            }
            // Gates are walked with foreach, so a gate update must not add or remove gates,
            // because List enumeration throws when the list changes.
            foreach (RENRINEX_GameObject go in mGates) {
                go.update(elapsedTime, Matrix.Identity);
            }
            count = mShots.Count;
            for (int i = count; i > 0; i--) {
                mShots[i - 1].update(elapsedTime, Matrix.Identity);
            }
        }

        private int createAsteroids(float elapsedTime) {
            // The cast applies before the division, so the cap is whole elapsed race time divided
            // by 10. Example: mRaceTime 155.5 gives (int)44.5 = 44, then 44 / 10 = 4. During the
            // first 10 units of the race the cap is 0, so no asteroid appears.
            MAXASTEROIDS = (int) (mRaceLength - mRaceTime) / 10;
            int count = mAsteroids.Count;
            // The spawn timer only runs once level time passes 14, whatever the intro length is.
            if (mLevelTime > 14f) {
                mTimeToAsteroid -= elapsedTime;
            }
            if (mTimeToAsteroid < 0f) {
                // A spawn needs room under the cap and at least 1500 units of forward travel since
                // the last spawn; if either is missing, the attempt is simply skipped.
                if (count < this.MAXASTEROIDS
                    && RENRINEX_Game.PlayerPos.Z > mLastAsteroidZ + 1500f) {
                    // The asteroid is placed at a random X in [-1200, 1200) and Y in [-75, 75),
                    // 20000 units ahead of the player, and reset before it is added to the list.
                    RENRINEX_HeroAsteroid heroAsteroid = new RENRINEX_HeroAsteroid(
                        new Vector3(((float)RENRINEX_Game.Rand.NextDouble() * 2400f) - 1200f,
                                    ((float)RENRINEX_Game.Rand.NextDouble() * 150f) - 75f,
                                    mPlayer.position.Z + 20000f),
                        this);
                    heroAsteroid.reset();
                    mAsteroids.Add(heroAsteroid);
                    mLastAsteroidZ = RENRINEX_Game.PlayerPos.Z;
                }
                // The next attempt comes after 0.25 to 0.75 time units, whether or not this
                // attempt spawned an asteroid.
                mTimeToAsteroid = (float)RENRINEX_Game.Rand.NextDouble() * 0.5f + 0.25f;
            }
            // Returns the count taken before any spawn; update ignores the returned value.
            return count;
        }

        public override void render() {
            // The background is drawn first, then each object after setting its own world
            // transform.
            mLevelBackground.render();

            if (mPlayer != null) {
                this.setupMatrices(mPlayer.getTransformationMatrix());
                mPlayer.render();
            }

            foreach (RENRINEX_GameObject go in mAsteroids) {
                this.setupMatrices(go.getTransformationMatrix());
                go.render();
            }
            foreach (RENRINEX_GameObject go in mParts) {
                this.setupMatrices(go.getTransformationMatrix());
                go.render();
            }
            foreach (RENRINEX_GameObject go in mSymbols) {
                this.setupMatrices(go.getTransformationMatrix());
                go.render();
            }
            if (mAfterBurn != null) {
                this.setupMatrices(mAfterBurn.getTransformationMatrix());
                mAfterBurn.render();
            }

            // Gates are drawn with fog starting at 15000 so distant gates stay clearer; afterwards
            // the fog start is set to 5000 rather than to whatever value it had before.
            Project.MyDevice.RenderState.FogStart = 15000;
            // Gates and shots get no setupMatrices call here, unlike the objects drawn above.
            foreach (RENRINEX_GameObject go in mGates) {
                go.render();
            }
            Project.MyDevice.RenderState.FogStart = 5000;

            foreach (RENRINEX_GameObject go in mShots) {
                go.render();
            }

            // The HUD is drawn after the 3D scene so that it appears on top.
            mHud.render();

            //----------------------------------------
            // render ending screen
            //----------------------------------------

            if (mLevelTime > mIntroLength + mRaceLength + mExtroLength) {
                // Additive One/One blending with depth, lighting and fog switched off, so text
                // brightness follows its RGB values.
                Project.MyDevice.RenderState.AlphaBlendEnable = true;
                Project.MyDevice.RenderState.SourceBlend = Microsoft.DirectX.Direct3D.Blend.One;
                Project.MyDevice.RenderState.DestinationBlend = Microsoft.DirectX.Direct3D.Blend.One;
                Project.MyDevice.RenderState.Lighting = false;
                Project.MyDevice.RenderState.ZBufferEnable = false;
                Project.MyDevice.RenderState.FogEnable = false;

                // The fade is driven by scaling the colour channels instead of the alpha channel,
                // because blending is additive. alpha is half the time past the threshold, capped
                // at 1. Example: 1 unit past the threshold gives 0.5, so white text is drawn at
                // 127.
                float alpha = mLevelTime - mIntroLength - mRaceLength - mExtroLength;
                alpha *= 0.5f;
                if (alpha > 1) alpha = 1;

                // The position and size arguments are written as fractions over 64 horizontally
                // and 60 vertically.
                mHud.renderText(2.0f / 64.0f, 20.0f / 60.0f, 3.0f / 60.0f, Color.FromArgb((int)(255*alpha), (int)(255*alpha), (int)(255*alpha)).ToArgb(), "enter name");
                mHud.renderText(2.8f / 64.0f, 24.0f / 60.0f, 3.0f / 60.0f, Color.FromArgb((int)(128*alpha), (int)(255*alpha), (int)(128*alpha)).ToArgb(), mPlayerName);

                mHud.renderText(2.0f / 64.0f, 30.0f / 60.0f, 3.0f / 60.0f,  Color.FromArgb((int)(255*alpha), (int)(255*alpha), (int)(255 * alpha)).ToArgb(), "score");
                // The score is printed with 8 digits and can be negative, because getScore
                // subtracts misses and collisions.
                mHud.renderNumber(2.8f / 64.0f, 34.0f / 60.0f, 3.0f / 60.0f, Color.FromArgb((int)(128 * alpha), (int)(128*alpha), (int)(255 * alpha)).ToArgb(), getScore(), 8);

                // The labels occupy rows 38 to 46 in steps of 2. The numbers below go in the same
                // rows: the count at 28, an "x" at 30.8, the points each at 32 and their product
                // at 36.
                mHud.renderText(4.0f / 64.0f, 38.0f / 60.0f, 1.6f / 60.0f, Color.FromArgb((int)(128*alpha), (int)(128*alpha), (int)(128 * alpha)).ToArgb(), "gates flown through");
                mHud.renderText(4.0f / 64.0f, 40.0f / 60.0f, 1.6f / 60.0f, Color.FromArgb((int)(128*alpha), (int)(128*alpha), (int)(128 * alpha)).ToArgb(), "missed gates");
                mHud.renderText(4.0f / 64.0f, 42.0f / 60.0f, 1.6f / 60.0f, Color.FromArgb((int)(128*alpha), (int)(128*alpha), (int)(128 * alpha)).ToArgb(), "asteroids destroyed");
                mHud.renderText(4.0f / 64.0f, 44.0f / 60.0f, 1.6f / 60.0f, Color.FromArgb((int)(128*alpha), (int)(128*alpha), (int)(128 * alpha)).ToArgb(), "collisions");
                mHud.renderText(4.0f / 64.0f, 46.0f / 60.0f, 1.6f / 60.0f, Color.FromArgb((int)(128*alpha), (int)(128*alpha), (int)(128 * alpha)).ToArgb(), "renrinex symbols");

                mHud.renderNumber(28.0f / 64.0f, 38.0f / 60.0f, 1.6f / 60.0f, Color.FromArgb((int)(128 * alpha), (int)(255*alpha), (int)(128 * alpha)).ToArgb(), RENRINEX_Game.hitGates, 3);
                mHud.renderText(30.8f/64.0f, 38.0f/60.0f, 1.6f/60.0f, Color.FromArgb((int)(128 * alpha), (int)(128*alpha), (int)(128 * alpha)).ToArgb(), "x");
                mHud.renderNumber(32.0f/64.0f, 38.0f/60.0f, 1.6f/60.0f,  Color.FromArgb((int)(128 * alpha), (int)(128*alpha), (int)(255 * alpha)).ToArgb(), RENRINEX_Game.hitGatesPoints, 3);
                mHud.renderNumber(36.0f/64.0f, 38.0f/60.0f, 1.6f/60.0f,  Color.FromArgb((int)(128 * alpha), (int)(128*alpha), (int)(255 * alpha)).ToArgb(), RENRINEX_Game.hitGatesPoints * RENRINEX_Game.hitGates, 6);

                // Missed gates and collisions show a positive product here, even though getScore
                // subtracts those terms.
                mHud.renderNumber(28.0f / 64.0f, 40.0f / 60.0f, 1.6f / 60.0f, Color.FromArgb((int)(255 * alpha), (int)(128*alpha), (int)(128 * alpha)).ToArgb(), RENRINEX_Game.missedGates, 3);
                mHud.renderText(30.8f/64.0f, 40.0f/60.0f, 1.6f/60.0f, Color.FromArgb((int)(128 * alpha), (int)(128*alpha), (int)(128 * alpha)).ToArgb(), "x");
                mHud.renderNumber(32.0f/64.0f, 40.0f/60.0f, 1.6f/60.0f,  Color.FromArgb((int)(128 * alpha), (int)(128*alpha), (int)(255 * alpha)).ToArgb(), RENRINEX_Game.missedGatesPoints, 3);
                mHud.renderNumber(36.0f/64.0f, 40.0f/60.0f, 1.6f/60.0f,  Color.FromArgb((int)(128 * alpha), (int)(128*alpha), (int)(255 * alpha)).ToArgb(), RENRINEX_Game.missedGatesPoints * RENRINEX_Game.missedGates, 6);

                mHud.renderNumber(28.0f / 64.0f, 42.0f / 60.0f, 1.6f / 60.0f, Color.FromArgb((int)(128 * alpha), (int)(255*alpha), (int)(128 * alpha)).ToArgb(), RENRINEX_Game.hitAsteroids, 3);
                mHud.renderText(30.8f/64.0f, 42.0f/60.0f, 1.6f/60.0f, Color.FromArgb((int)(128 * alpha), (int)(128*alpha), (int)(128 * alpha)).ToArgb(), "x");
                mHud.renderNumber(32.0f/64.0f, 42.0f/60.0f, 1.6f/60.0f,  Color.FromArgb((int)(128 * alpha), (int)(128*alpha), (int)(255 * alpha)).ToArgb(), RENRINEX_Game.hitAsteroidsPoints, 3);
                mHud.renderNumber(36.0f/64.0f, 42.0f/60.0f, 1.6f/60.0f,  Color.FromArgb((int)(128 * alpha), (int)(128*alpha), (int)(255 * alpha)).ToArgb(), RENRINEX_Game.hitAsteroidsPoints * RENRINEX_Game.hitAsteroids, 6);

                mHud.renderNumber(28.0f / 64.0f, 44.0f / 60.0f, 1.6f / 60.0f, Color.FromArgb((int)(255 * alpha), (int)(128*alpha), (int)(128 * alpha)).ToArgb(), RENRINEX_Game.collidedAsteroids, 3);
                mHud.renderText(30.8f/64.0f, 44.0f/60.0f, 1.6f/60.0f, Color.FromArgb((int)(128 * alpha), (int)(128*alpha), (int)(128 * alpha)).ToArgb(), "x");
                mHud.renderNumber(32.0f/64.0f, 44.0f/60.0f, 1.6f/60.0f,  Color.FromArgb((int)(128 * alpha), (int)(128*alpha), (int)(255 * alpha)).ToArgb(), RENRINEX_Game.collidedAsteroidsPoints, 3);
                mHud.renderNumber(36.0f/64.0f, 44.0f/60.0f, 1.6f/60.0f,  Color.FromArgb((int)(128 * alpha), (int)(128*alpha), (int)(255 * alpha)).ToArgb(), RENRINEX_Game.collidedAsteroidsPoints * RENRINEX_Game.collidedAsteroids, 6);

                mHud.renderNumber(28.0f / 64.0f, 46.0f / 60.0f, 1.6f / 60.0f, Color.FromArgb((int)(255 * alpha), (int)(255*alpha), (int)(255 * alpha)).ToArgb(), RENRINEX_Game.numSymbols, 3);
                mHud.renderText(30.8f/64.0f, 46.0f/60.0f, 1.6f/60.0f, Color.FromArgb((int)(128 * alpha), (int)(128*alpha), (int)(128 * alpha)).ToArgb(), "x");
                mHud.renderNumber(32.0f/64.0f, 46.0f/60.0f, 1.6f/60.0f,  Color.FromArgb((int)(128 * alpha), (int)(128*alpha), (int)(255 * alpha)).ToArgb(), RENRINEX_Game.numSymbolsPoints, 3);
                mHud.renderNumber(36.0f/64.0f, 46.0f/60.0f, 1.6f/60.0f,  Color.FromArgb((int)(128 * alpha), (int)(128*alpha), (int)(255 * alpha)).ToArgb(), RENRINEX_Game.numSymbols * RENRINEX_Game.numSymbolsPoints, 6);

                // Puts the states back to fixed values (no blending, One/Zero, depth, lighting and
                // fog on), not to whatever they were before this block.
                Project.MyDevice.RenderState.AlphaBlendEnable = false;
                Project.MyDevice.RenderState.SourceBlend = Microsoft.DirectX.Direct3D.Blend.One;
                Project.MyDevice.RenderState.DestinationBlend = Microsoft.DirectX.Direct3D.Blend.Zero;
                Project.MyDevice.RenderState.ZBufferEnable = true;
                Project.MyDevice.RenderState.Lighting = true;
                Project.MyDevice.RenderState.FogEnable = true;
            }
        }

        public override void keyHandler(KeyEventArgs key, bool down) {
            // The player gets every key first, including keys pressed while the score screen is
            // up.
            if (mPlayer != null) {
                mPlayer.handleKey(key, down);
            }
            // Name entry reacts only to key-down events after the race, intro and extro are over.
            // Keys that have no case below are ignored.
            if (mLevelTime > mIntroLength + mExtroLength + mRaceLength && down) {
                switch (key.KeyCode) {
                    case Keys.A:
                        // Only letters, digits and space can be typed, so a name never contains
                        // the ';' used as the field separator in the file.
                        mPlayerName += "A"; mKeySound.Play(); break;
                    case Keys.B:
                        mPlayerName += "B"; mKeySound.Play(); break;
                    case Keys.C:
                        mPlayerName += "C"; mKeySound.Play(); break;
                    case Keys.D:
                        mPlayerName += "D"; mKeySound.Play(); break;
                    case Keys.E:
                        mPlayerName += "E"; mKeySound.Play(); break;
                    case Keys.F:
                        mPlayerName += "F"; mKeySound.Play(); break;
                    case Keys.G:
                        mPlayerName += "G"; mKeySound.Play(); break;
                    case Keys.H:
                        mPlayerName += "H"; mKeySound.Play(); break;
                    case Keys.I:
                        mPlayerName += "I"; mKeySound.Play(); break;
                    case Keys.J:
                        mPlayerName += "J"; mKeySound.Play(); break;
                    case Keys.K:
                        mPlayerName += "K"; mKeySound.Play(); break;
                    case Keys.L:
                        mPlayerName += "L"; mKeySound.Play(); break;
                    case Keys.M:
                        mPlayerName += "M"; mKeySound.Play(); break;
                    case Keys.N:
                        mPlayerName += "N"; mKeySound.Play(); break;
                    case Keys.O:
                        mPlayerName += "O"; mKeySound.Play(); break;
                    case Keys.Q:
                        mPlayerName += "Q"; mKeySound.Play(); break;
                    case Keys.P:
                        mPlayerName += "P"; mKeySound.Play(); break;
                    case Keys.R:
                        mPlayerName += "R"; mKeySound.Play(); break;
                    case Keys.S:
                        mPlayerName += "S"; mKeySound.Play(); break;
                    case Keys.T:
                        mPlayerName += "T"; mKeySound.Play(); break;
                    case Keys.U:
                        mPlayerName += "U"; mKeySound.Play(); break;
                    case Keys.V:
                        mPlayerName += "V"; mKeySound.Play(); break;
                    case Keys.W:
                        mPlayerName += "W"; mKeySound.Play(); break;
                    case Keys.X:
                        mPlayerName += "X"; mKeySound.Play(); break;
                    case Keys.Y:
                        mPlayerName += "Y"; mKeySound.Play(); break;
                    case Keys.Z:
                        mPlayerName += "Z"; mKeySound.Play(); break;
                    case Keys.Space:
                        mPlayerName += " "; mKeySound.Play(); break;
                    case Keys.D0:
                    case Keys.NumPad0:
                        // The top-row digits and the numpad digits add the same character.
                        mPlayerName += "0"; mKeySound.Play(); break;
                    case Keys.D1:
                    case Keys.NumPad1:
                        mPlayerName += "1"; mKeySound.Play(); break;
                    case Keys.D2:
                    case Keys.NumPad2:
                        mPlayerName += "2"; mKeySound.Play(); break;
                    case Keys.D3:
                    case Keys.NumPad3:
                        mPlayerName += "3"; mKeySound.Play(); break;
                    case Keys.D4:
                    case Keys.NumPad4:
                        mPlayerName += "4"; mKeySound.Play(); break;
                    case Keys.D5:
                    case Keys.NumPad5:
                        mPlayerName += "5"; mKeySound.Play(); break;
                    case Keys.D6:
                    case Keys.NumPad6:
                        mPlayerName += "6"; mKeySound.Play(); break;
                    case Keys.D7:
                    case Keys.NumPad7:
                        mPlayerName += "7"; mKeySound.Play(); break;
                    case Keys.D8:
                    case Keys.NumPad8:
                        mPlayerName += "8"; mKeySound.Play(); break;
                    case Keys.D9:
                    case Keys.NumPad9:
                        mPlayerName += "9"; mKeySound.Play(); break;
                    case Keys.Back:
                        // Backspace on an empty name does nothing and plays no sound.
                        if (mPlayerName.Length > 0)
                        {
                            mPlayerName = mPlayerName.Remove(mPlayerName.Length-1); mKeySound.Play();
                        }
                        break;
                    case Keys.Return:
                        // Return with an empty name is ignored, so no record is written and the
                        // level stays.
                        if (mPlayerName.Length > 0)
                        {
                            // File.AppendText creates the file if it is missing and otherwise adds
                            // to its end.
                            String filepath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/renrinex_game_highscore.csv";
                            StreamWriter sw = File.AppendText(filepath);
                            // The using block disposes the writer, closing the file before the
                            // level is replaced.
                            using (sw)
                            {
                                // Writes one line per entry: name, score, gates passed, gates
                                // missed, asteroids destroyed, collisions and symbols, each
                                // followed by ';', and then DateTime.Now in the current culture's
                                // default format.
                                sw.Write(mPlayerName);
                                sw.Write(";");
                                sw.Write(getScore());
                                sw.Write(";");
                                sw.Write(RENRINEX_Game.hitGates);
                                sw.Write(";");
                                sw.Write(RENRINEX_Game.missedGates);
                                sw.Write(";");
                                sw.Write(RENRINEX_Game.hitAsteroids);
                                sw.Write(";");
                                sw.Write(RENRINEX_Game.collidedAsteroids);
                                sw.Write(";");
                                sw.Write(RENRINEX_Game.numSymbols);
                                sw.Write(";");
                                sw.WriteLine(DateTime.Now);
                            }
                            if (mBackgroundMusic != null)
                            {
                                mBackgroundMusic.Stop();
                            }
                            // Replaces the current level with a fresh main menu and resets it.
                            // After this, this level receives no more calls through
                            // RENRINEX_Game.CurrentLevel.
                            RENRINEX_Game.CurrentLevel = new RENRINEX_MainMenu();
                            RENRINEX_Game.CurrentLevel.reset();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The score is built from the shared counters and point values in RENRINEX_Game. Missed
        /// gates and collisions subtract, so the result can be negative.
        /// </summary>
        public static int getScore() {
            // Hypothetical worked example: 3 gates passed at 100 points and 1 missed at 50, with
            // everything else zero, gives 300 − 50 = 250.
            return
                        RENRINEX_Game.hitGates * RENRINEX_Game.hitGatesPoints
                  - RENRINEX_Game.missedGates * RENRINEX_Game.missedGatesPoints
                  + RENRINEX_Game.hitAsteroids * RENRINEX_Game.hitAsteroidsPoints
                  - RENRINEX_Game.collidedAsteroids * RENRINEX_Game.collidedAsteroidsPoints
                  + RENRINEX_Game.numSymbols * RENRINEX_Game.numSymbolsPoints;
        }

        /// <summary>
        /// Window messages are not handled here; keyboard input arrives through keyHandler instead.
        /// </summary>
        public override void handleMessages(IntPtr hWnd, NativeMethods.WindowMessage msg, IntPtr wParam, IntPtr lParam) {
        }

        public void fire(Vector3 position, float zAngle) {
            // Each call adds two shots with the same position and angle, which differ only in the
            // boolean argument.
            mShots.Add(new RENRINEX_LXRWeapon(position, zAngle, true, this));
            mShots.Add(new RENRINEX_LXRWeapon(position, zAngle, false, this));
        }
        public void removeShot(RENRINEX_LXRWeapon oldWeapon) {
            // List.Remove deletes the first match and does nothing if the shot has already been
            // removed.
            mShots.Remove(oldWeapon);
        }

        public void removeAsteroid(RENRINEX_GameObject oldAsteroid) {
            // Removing an asteroid that is not in the list has no effect.
            mAsteroids.Remove(oldAsteroid);
        }
        public void createParts(Vector3 position) {
            // NextDouble is below 1, so this gives 8 to 15 parts.
            int partCount = (int)(RENRINEX_Game.Rand.NextDouble() * 8) + 8;
            for (int i = 0; i < partCount; i++) {
                // The index is a value from 0 to mPartNames.Count − 1, which is 0 to 6 for the
                // seven names loaded in the constructor.
                int partIndex = (int) (RENRINEX_Game.Rand.NextDouble() * this.mPartNames.Count);
                mParts.Add(new RENRINEX_HeroPart(position, mPartNames[partIndex], this));
            }
            // About four in ten breakups also drop a symbol at the same position.
            if (RENRINEX_Game.Rand.NextDouble() < 0.4f) {
                mSymbols.Add(new RENRINEX_Symbol(position, this));
            }
        }
        public void removePart(RENRINEX_GameObject oldPart) {
            // Called to take a fragment out of mParts; nothing happens if it is not there.
            mParts.Remove(oldPart);
        }
        public void removeSymbol(RENRINEX_GameObject oldPart) {
            // Takes a symbol out of mSymbols; nothing happens if it is not there.
            mSymbols.Remove(oldPart);
        }
    }
}
