/*
 * Flies the player ship through the three phases of a level, chosen each frame in update from the
 * static level clock and the level's remaining race time. During the intro, the ship, camera, a
 * decorative asteroid and a jump gate follow the "intro" animation. During the race, input from
 * keyboard and joystick drives fire, lateral steering and an energy value that the speed chases.
 * Each frame also checks asteroid collisions, engine sound bands and a follow camera. Once race
 * time runs out, the "extro" animation is blended in from the last race pose, with music chosen by
 * score. reset fills the vertex buffers that render draws, so it must run before the first render.
 */
namespace IxveNix {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    using Microsoft.DirectX;
    using Microsoft.DirectX.Direct3D;
    using Microsoft.DirectX.DirectInput;

    /// <summary>
    /// Writes the shared camera fields RENRINEX_Game.CamPos, CamTarget and CamUp,
    /// RENRINEX_Game.PlayerPos and the RENRINEX_Hud flash fields, which other code reads.
    /// </summary>
    public class RENRINEX_PlayerShip : RENRINEX_GameObject {
        /// <summary>
        /// MAXAFTSPEED is the top of the speed range the camera maps to 0..1, and MAXSPEED is where
        /// camera jitter begins.
        /// </summary>
        float MAXAFTSPEED = 1.0f;
        float MAXSPEED = 0.7f;
        float MINSPEED = 0.1f;
        /// <summary>
        /// Turns mSpeed into forward Z units per second in updateGame; for example, mSpeed 0.35
        /// gives 4550 units per second.
        /// </summary>
        float SPEEDMULT = 13000.0f;

        /// <summary>
        /// The energy constants are targets and per-second rates for mEnergy, which mSpeed follows
        /// in speedControl: MINENERGY when braking, DEFAULTENERGY at rest, MAXENERGY when
        /// accelerating and AFTERBURNENERGY on afterburner.
        /// </summary>
        float MINENERGY = 0.1f;
        float DEFAULTENERGY = 0.35f;
        float MAXENERGY = 0.7f;
        float AFTERBURNENERGY = 1.0f;
        /// <summary>
        /// Fuel drained per second of afterburner, so a full tank of 1.0 lasts 10 seconds.
        /// </summary>
        float FUELBURNRATE = 0.1f;
        float DECENERGY = 1.0f;
        float INCENERGY = 0.6f;
        float AFTENERGY = 1.0f;
        float DELTAENERGY = 0.3f;

        /// <summary>
        /// Lateral speed cap in X units per second; at this speed the bank reaches MAXBANK degrees.
        /// </summary>
        float MAXLEFTRIGHTSPEED = 2500.0f;
        /// <summary>
        /// Half-width of the free flying lane in X; past it the edge zone slows the ship.
        /// </summary>
        public static float MAXLEFTRIGHT = 1250.0f;
        float INCLEFTRIGHTSPEED = 16000.0f;
        float DECLEFTRIGHTSPEED = 8000.0f;
        float MAXBANK = 65.0f;

        /// <summary>
        /// Width of the edge zone beyond MAXLEFTRIGHT; X is clamped at 1250 + 240 = 1490 on either
        /// side.
        /// </summary>
        float LEFTRIGHTSLOWDOWN = 240.0f;

        /// <summary>
        /// Camera pitch runs from CAMMINDEGREE up to CAMMINDEGREE + CAMDEGREERANGE degrees, and
        /// distance from CAMDISTMIN + CAMDISTDELTA down to CAMDISTMIN, as speed rises.
        /// </summary>
        float CAMDEGREERANGE = 24.0f;
        float CAMMINDEGREE = 38.0f;
        float CAMDISTMIN = 300.0f;
        float CAMDISTDELTA = 800.0f;
        float CAMMAXJITTER = 10.0f;
        float CAMBEFOREBASE = 600.0f;
        float CAMBEFORE;
        float CAMBACK = 100.0f;

        /// <summary>
        /// Shot cooldown in seconds; above heat 0.5, FIRERATEMULT adds to it per unit of heat.
        /// </summary>
        float FIRERATE = 0.1f;
        float FIRERATEMULT = 0.75f;
        /// <summary>
        /// Firing stops while mLaserHeat is at or above MAXHEAT; each shot adds INCHEAT, and heat
        /// only falls at DECHEAT per second while fire is not held.
        /// </summary>
        public float MAXHEAT = 1.3f;
        float INCHEAT = 0.08f;
        float DECHEAT = 1.5f;
        /// <summary>
        /// Remaining afterburner fuel, starting full at 1.0; afterburn is refused once it reaches
        /// zero.
        /// </summary>
        public float mFuel = 1.0f;

        Random mRand = new Random();
        /// <summary>
        /// Actual forward speed; it eases toward mEnergy in speedControl and also spaces the engine
        /// flame quads.
        /// </summary>
        public float mSpeed;
        /// <summary>
        /// Target speed set by input, the edge zone and collisions; it goes negative during a
        /// collision, so the ship is pushed backward.
        /// </summary>
        public float mEnergy;
        public float mLaserHeat;

        /// <summary>
        /// Signed lateral velocity in X units per second; negative moves left.
        /// </summary>
        float mLeftRightSpeed;
        /// <summary>
        /// Counts down to the next allowed shot; it is not clamped and keeps falling while idle.
        /// </summary>
        float mLastFired;
        /// <summary>
        /// Collision countdown in seconds; while it is positive, the shield is drawn and mEnergy is
        /// forced negative.
        /// </summary>
        float mCollisionWait;

        /// <summary>
        /// Each cancel flag makes a skip happen at most once.
        /// </summary>
        bool mIntroCancelled = false;
        bool mExtroCancelled = false;

        /// <summary>
        /// Input flags, cleared and rebuilt from joystick and keyboard on every race frame by
        /// checkKeys.
        /// </summary>
        bool mMoveLeft, mMoveRight, mIncSpeed, mAfterburn, mDecSpeed, mIsFiring;
        float mBanking;
        /// <summary>
        /// Pose and camera from the last race frame; the extro blends away from them, and
        /// renderShield draws at mOldPosition and mOldBanking.
        /// </summary>
        Vector3 mOldPosition;
        Vector3 mOldCamPos;
        Vector3 mOldCamTarget;
        float mOldBanking;
        RENRINEX_Animation mIntro;
        public float mIntroLength;
        /// <summary>
        /// Channel indices are looked up once in the constructor and then used with getValue for
        /// every frame of the intro.
        /// </summary>
        int mIntroCamPosIndex;
        int mIntroCamTargetPosIndex;
        int mIntroShipPosIndex;
        int mIntroShipRotIndex;
        int mIntroJumpWaveIndex;
        int mIntroJumpCenterIndex;
        int mIntroJumpRaysIndex;
        int mIntroJumpWaveColorIndex;
        int mAsteroidPosIndex;
        int mAsteroidRotIndex;
        /// <summary>
        /// Set to null on the first race frame; render only touches it while the level time is
        /// before mIntroLength.
        /// </summary>
        RENRINEX_GameObject mIntroAsteroid;

        /// <summary>
        /// Engine loops ordered from low to high energy, so a list index equals the band chosen in
        /// calcEngine.
        /// </summary>
        List<Sound> mEngineSounds = new List<Sound>();
        /// <summary>
        /// mStopSound1..8 form a delay line of sound indices: an index entered in mStopSound1 moves
        /// one slot per race frame and is stopped when it reaches mStopSound8, so a previous band
        /// plays on for seven more calls. The values 5 and -1 lie outside the five-entry list, so
        /// they stop nothing.
        /// </summary>
        int mStopSound1 = 5;
        int mStopSound2 = 5;
        int mStopSound3 = 5;
        int mStopSound4 = 5;
        int mStopSound5 = 5;
        int mStopSound6 = 5;
        int mStopSound7 = 5;
        int mStopSound8 = 5;

        /// <summary>
        /// mExtroMusics is indexed by score in updateExtro: 0 to 2 are picked at random for low
        /// scores, and 3, 4 and 5 by rising thresholds.
        /// </summary>
        List<Music> mIntroMusics = new List<Music>();
        List<Music> mExtroMusics = new List<Music>();

		RENRINEX_Animation mExtro;
		public float mExtroLength;
		int mExtroCamPosIndex;
		int mExtroCamTargetPosIndex;
		int mExtroShipPosIndex;
		int mExtroShipRotIndex;
		int mExtroJumpWaveIndex;
		int mExtroJumpCenterIndex;
		int mExtroJumpRaysIndex;
		int mExtroJumpWaveColorIndex;
		/// <summary>
		/// The Blend channel gives per-axis weights between the extro animation and the last race
		/// pose.
		/// </summary>
		int mExtroBlendIndex;

		/// <summary>
		/// The texture and four-vertex quad drawn twenty times per side as engine flames.
		/// </summary>
		Texture mEngineTexture;
		VertexBuffer mVertexBuffer;
		RENRINEX_Mesh mShield;

		RENRINEX_GameLevel mLevel;
		
		Sound mShieldSound;
		Sound mAlertSound;
		Sound mShotSound;

		Sound mEngineAfterburner;

		/// <summary>
		/// The jump gate's shared 100 by 100 quad. Its three textures are drawn with the matrices
		/// and wave color that updateIntro or updateExtro write and renderJumpGate reads.
		/// </summary>
		VertexBuffer mJumpBuffer;
		Texture mJumpWaveTex;
		Texture mJumpCenterTex;
		Texture mJumpRaysTex;
		Matrix mJumpWaveTrans;
		Matrix mJumpCenterTrans;
		Matrix mJumpRaysTrans;
		ColorValue mJumpWaveColor;

		/// <summary>
		/// Chosen music tracks; null until the first intro or extro frame, which lets each be
		/// picked and started once.
		/// </summary>
		Music mIntroSound;
		Music mExtroSound;

        /// <summary>
        /// Energy and speed start at 3.0 so that updateIntro, which subtracts 3 / mIntroLength per
        /// second, brings them to zero at the end of the intro.
        /// </summary>
        public RENRINEX_PlayerShip(Vector3 newPosition, RENRINEX_GameLevel level) : base(newPosition, "ship_lxr.x", "") {
			mLevel = level;

			mEnergy = 3.0f;
            mSpeed = 3.0f;

			// The path is built from the process working directory, so assets resolve relative to
			// where the program was started.
			string filename = Directory.GetCurrentDirectory() + "\\texture\\engineglow.png";
			mEngineTexture = TextureLoader.FromFile(Project.MyDevice, filename);
            // Only allocated here; reset writes the vertices and calcEngine recolors them.
            mVertexBuffer = new VertexBuffer(
                typeof(CustomVertex.PositionColoredTextured), 4, Project.MyDevice,
                Usage.None,
                CustomVertex.PositionColoredTextured.Format,
                Pool.Managed
            );

			filename = Directory.GetCurrentDirectory() + "\\texture\\weapon.png";
			// These are static fields on RENRINEX_LXRWeapon, so constructing a ship replaces the
			// weapon texture and buffer for all weapons.
			RENRINEX_LXRWeapon.mTexWeapon = TextureLoader.FromFile(Project.MyDevice, filename);
            RENRINEX_LXRWeapon.mVertWeapon = new VertexBuffer(
                typeof(CustomVertex.PositionColoredTextured), 4, Project.MyDevice,
                Usage.None,
                CustomVertex.PositionColoredTextured.Format,
                Pool.Managed
            );

            // Registers the shield mesh so that reset can fetch it with getMesh.
            RENRINEX_BaseLevel.mLevelMeshHolder.addMesh("shield.x");

            mIntro = new RENRINEX_Animation("intro");
            // Every phase boundary in update, render, calcEngine and the cancel checks is measured
            // from this length.
            mIntroLength = mIntro.getAnimationLength();

            mIntroCamPosIndex = mIntro.getChannelIndex("CamPos");
            mIntroCamTargetPosIndex = mIntro.getChannelIndex("CamTarget");
            mIntroShipPosIndex = mIntro.getChannelIndex("ShipPos");
            mIntroShipRotIndex = mIntro.getChannelIndex("ShipRot");
            mAsteroidPosIndex = mIntro.getChannelIndex("AsteroidPos");
            mAsteroidRotIndex = mIntro.getChannelIndex("AsteroidRot");
            mIntroJumpWaveIndex = mIntro.getChannelIndex("JumpWaveScale");
            mIntroJumpCenterIndex = mIntro.getChannelIndex("JumpCenterScale");
            mIntroJumpRaysIndex = mIntro.getChannelIndex("JumpRaysScale");

            mIntroJumpWaveColorIndex = mIntro.getChannelIndex("JumpWaveCol");

            mIntroAsteroid = new RENRINEX_GameObject(
                new Vector3(0.0f, 0.0f, 0.0f),
                "IntroAsteroid.x", ""
            );

            mJumpBuffer = new VertexBuffer(
                typeof(CustomVertex.PositionTextured), 4, Project.MyDevice,
                Usage.None,
                CustomVertex.PositionTextured.Format,
                Pool.Managed
            );

			filename = Directory.GetCurrentDirectory() + "\\texture\\jumpout_wave.jpg";
			mJumpWaveTex = TextureLoader.FromFile(Project.MyDevice, filename);
			filename = Directory.GetCurrentDirectory() + "\\texture\\jumpout_center.jpg";
			mJumpCenterTex = TextureLoader.FromFile(Project.MyDevice, filename);
			filename = Directory.GetCurrentDirectory() + "\\texture\\jumpout_rays.jpg";
			mJumpRaysTex = TextureLoader.FromFile(Project.MyDevice, filename);

			mExtro = new RENRINEX_Animation("extro");
			mExtroLength = mExtro.getAnimationLength();
			mExtroCamPosIndex = mExtro.getChannelIndex("CamPos");
			mExtroCamTargetPosIndex = mExtro.getChannelIndex("CamTarget");
			mExtroShipPosIndex = mExtro.getChannelIndex("ShipPos");
			mExtroShipRotIndex = mExtro.getChannelIndex("ShipRot");
			mExtroJumpWaveIndex = mExtro.getChannelIndex("JumpWaveScale");
			mExtroJumpCenterIndex = mExtro.getChannelIndex("JumpCenterScale");
			mExtroJumpRaysIndex = mExtro.getChannelIndex("JumpRaysScale");
			mExtroJumpWaveColorIndex = mExtro.getChannelIndex("JumpWaveCol");
			mExtroBlendIndex = mExtro.getChannelIndex("Blend");

			// The order of these five calls fixes the band index used in calcEngine and in the
			// mStopSound delay line.
			mEngineSounds.Add(RENRINEX_BaseLevel.mLevelSoundHolder.getSound("Engine_Low.wav"));
			mEngineSounds.Add(RENRINEX_BaseLevel.mLevelSoundHolder.getSound("Engine_LowNormal.wav"));
			mEngineSounds.Add(RENRINEX_BaseLevel.mLevelSoundHolder.getSound("Engine_Normal.wav"));
			mEngineSounds.Add(RENRINEX_BaseLevel.mLevelSoundHolder.getSound("Engine_NormalHigh.wav"));
			mEngineSounds.Add(RENRINEX_BaseLevel.mLevelSoundHolder.getSound("Engine_High.wav"));

			mEngineAfterburner = RENRINEX_BaseLevel.mLevelSoundHolder.getSound("Engine_Afterburner.wav");

			// With a single intro track, the random index in updateIntro is always 0.
			mIntroMusics.Add(new Music("intro.mp3"));

			mExtroMusics.Add(new Music("extro_bad_1.mp3"));
			mExtroMusics.Add(new Music("extro_bad_2.mp3"));
			mExtroMusics.Add(new Music("extro_bad_3.mp3"));
			mExtroMusics.Add(new Music("extro_ok.mp3"));
			mExtroMusics.Add(new Music("extro_good.mp3"));
			mExtroMusics.Add(new Music("extro_super.mp3"));
        }

        /// <summary>
        /// Refills all three vertex buffers after base.reset, and also fetches the shield mesh and
        /// sounds, so render depends on it having run.
        /// </summary>
        public override void reset() {
			base.reset();

			if (mIntroAsteroid != null)
				mIntroAsteroid.reset();

			// An empty 20 by 20 quad in the XY plane centered at the origin; calcEngine overwrites
			// its vertex colors every frame.
			CustomVertex.PositionColoredTextured[] verts = (CustomVertex.PositionColoredTextured[])mVertexBuffer.Lock(0, 0);
            verts[0].Position = new Vector3(10.0f, -10.0f, 0.0f);
			verts[0].Tu = 0.0f;
			verts[0].Tv = 0.0f;
			verts[0].Color = Color.FromArgb(25, 20, 20, 60).ToArgb();
            verts[1].Position = new Vector3(-10.0f, -10.0f, 0.0f);
			verts[1].Tu = 1.0f;
			verts[1].Tv = 0.0f;
			verts[1].Color = Color.FromArgb(25, 20, 20, 60).ToArgb();
            verts[2].Position = new Vector3(-10.0f, 10.0f, 0.0f);
			verts[2].Tu = 1.0f;
			verts[2].Tv = 1.0f;
			verts[2].Color = Color.FromArgb(25, 20, 20, 60).ToArgb();
            verts[3].Position = new Vector3(10.0f, 10.0f, 0.0f);
			verts[3].Tu = 0.0f;
			verts[3].Tv = 1.0f;
			verts[3].Color = Color.FromArgb(25, 20, 20, 60).ToArgb();
            mVertexBuffer.Unlock();

			// The shared weapon quad is 16 wide in X and 64 long in Z, tilted from Y -5 at the
			// rear to 5 at the front, with U running from 0 to 2 across its width.
			verts = (CustomVertex.PositionColoredTextured[])RENRINEX_LXRWeapon.mVertWeapon.Lock(0, 0);
            verts[0].Position = new Vector3(8.0f, -5.0f, -32.0f);
			verts[0].Tu = 0.0f;
			verts[0].Tv = 1.0f;
			verts[0].Color = Color.FromArgb(25, 255, 255, 255).ToArgb();
            verts[1].Position = new Vector3(-8.0f, -5.0f, -32.0f);
			verts[1].Tu = 2.0f;
			verts[1].Tv = 1.0f;
			verts[1].Color = Color.FromArgb(25, 255, 255, 255).ToArgb();
            verts[2].Position = new Vector3(-8.0f, 5.0f, 32.0f);
			verts[2].Tu = 2.0f;
			verts[2].Tv = 0.0f;
			verts[2].Color = Color.FromArgb(25, 255, 255, 255).ToArgb();
            verts[3].Position = new Vector3(8.0f, 5.0f, 32.0f);
			verts[3].Tu = 0.0f;
			verts[3].Tv = 0.0f;
			verts[3].Color = Color.FromArgb(25, 255, 255, 255).ToArgb();
            RENRINEX_LXRWeapon.mVertWeapon.Unlock();

			mShield = RENRINEX_BaseLevel.mLevelMeshHolder.getMesh("shield.x");

			mShieldSound = RENRINEX_BaseLevel.mLevelSoundHolder.getSound("shield.wav");
			mAlertSound = RENRINEX_BaseLevel.mLevelSoundHolder.getSound("alert.wav");
			mShotSound = RENRINEX_BaseLevel.mLevelSoundHolder.getSound("shot.wav");

			// Centered 100 by 100 quad in the XY plane; the per-frame jump gate matrices scale and
			// place it.
			CustomVertex.PositionTextured[] jverts = (CustomVertex.PositionTextured[])mJumpBuffer.Lock(0, 0);
			jverts[0].Position = new Vector3(-50.0f, -50.0f, 0.0f);
			jverts[0].Tu = 0.0f;
			jverts[0].Tv = 0.0f;
			jverts[1].Position = new Vector3(50.0f, -50.0f, 0.0f);
			jverts[1].Tu = 1.0f;
			jverts[1].Tv = 0.0f;
			jverts[2].Position = new Vector3(50.0f, 50.0f, 0.0f);
			jverts[2].Tu = 1.0f;
			jverts[2].Tv = 1.0f;
			jverts[3].Position = new Vector3(-50.0f, 50.0f, 0.0f);
			jverts[3].Tu = 0.0f;
			jverts[3].Tv = 1.0f;
			mJumpBuffer.Unlock();
        }

        /// <summary>
        /// Engine and shield are drawn with additive blending and lighting off, and the vertex
        /// diffuse color times the texture gives both color and alpha; renderEngine then switches
        /// SourceBlend to One. States are restored before the asteroid and gate are drawn.
        /// </summary>
        public override void render() {
            base.render();

			Project.MyDevice.RenderState.AlphaBlendEnable = true;
			Project.MyDevice.RenderState.SourceBlend = Blend.SourceAlpha;
			Project.MyDevice.RenderState.DestinationBlend = Blend.One;

			Project.MyDevice.RenderState.Lighting = false;

			Project.MyDevice.SetTexture(0, mEngineTexture);
            Project.MyDevice.TextureState[0].ColorOperation = TextureOperation.Modulate;
            Project.MyDevice.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
            Project.MyDevice.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
            Project.MyDevice.TextureState[0].AlphaOperation = TextureOperation.Modulate;
            Project.MyDevice.TextureState[0].AlphaArgument1 = TextureArgument.TextureColor;
            Project.MyDevice.TextureState[0].AlphaArgument2 = TextureArgument.Diffuse;

			renderShield();

			renderEngine();

			Project.MyDevice.RenderState.AlphaBlendEnable = false;
			Project.MyDevice.RenderState.SourceBlend = Blend.One;
			Project.MyDevice.RenderState.DestinationBlend = Blend.Zero;
			Project.MyDevice.RenderState.Lighting = true;

			// The intro asteroid is only drawn during the intro, before updateGame sets it to
			// null.
			if (RENRINEX_BaseLevel.mLevelTime < mIntroLength) {
				Project.MyDevice.Transform.World = mIntroAsteroid.getTransformationMatrix();
				mIntroAsteroid.render();

				renderJumpGate();
			}

			// After intro plus race length, the jump gate is drawn again, placed by updateExtro.
			if (RENRINEX_BaseLevel.mLevelTime > mIntroLength + RENRINEX_GameLevel.mRaceLength)
				renderJumpGate();
        }

        /// <summary>
        /// Draws 20 glow quads behind each exhaust, stepping further back in Z and shrinking as i
        /// grows, with random flicker scaled by mEnergy.
        /// </summary>
        private void renderEngine() {
			Project.MyDevice.RenderState.SourceBlend = Blend.One;

			Project.MyDevice.SetStreamSource(0, mVertexBuffer, 0);
            Project.MyDevice.VertexFormat = CustomVertex.PositionColoredTextured.Format;

			float scs = 0.05f;
			for (int i = 0; i < 20; i++) {
				Matrix leftFlame, rightFlame;
				// Example: i = 0 with mEnergy 0.35 gives a scale between 1.2 - 0.175 = 1.025 and
				// 1.2; by i = 19, the base is 1.2 - 0.95 = 0.25.
				float dif = (float) mRand.NextDouble() * 0.5f * mEnergy;
				dif = 1.2f - i * scs - (1.0f - i * scs) * dif;
				leftFlame = Matrix.Scaling(dif, dif, dif);
				rightFlame = leftFlame;

				// Step spacing grows with speed: at mSpeed 0.35 each step is 1.95 units, so the
				// last quad sits at Z -15 - 19 * 1.95 = -52.05 in ship space.
				leftFlame *= Matrix.Translation(-10.23f, -1.9f, -15.0f - i * 3.0f * (this.mSpeed + 0.3f));
				rightFlame *= Matrix.Translation(10.23f, -1.9f, -15.0f - i * 3.0f * (this.mSpeed + 0.3f));

				// The order is scale, then ship-local offset, then the ship's world transform.
				leftFlame *= this.getTransformationMatrix();
				rightFlame *= this.getTransformationMatrix();

				Project.MyDevice.Transform.World = leftFlame;
				Project.MyDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);

				Project.MyDevice.Transform.World = rightFlame;
				Project.MyDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);
			}
        }

		/// <summary>
		/// Draws the shield mesh while the collision countdown is positive, fading as it runs out.
		/// </summary>
		private void renderShield() {
			if (mCollisionWait > 0) {
				// Brightness is wait * 765, capped at 255: full until the wait falls below 1/3,
				// and 0.2 gives 153.
				int brightness = (int) (mCollisionWait * 3.0f * 255.0f);
				if (brightness > 255)
					brightness = 255;

				// Uses the pose from before this frame's move, with the same sign as zAngle =
				// -mBanking, converted from degrees to radians.
				Matrix wm = Matrix.RotationZ(-mOldBanking / 180.0f * (float) Math.PI);
				wm *= Matrix.Translation(mOldPosition);

				Project.MyDevice.Transform.World = wm;
				Project.MyDevice.RenderState.BlendFactor = Color.FromArgb(brightness, brightness, brightness);
				// render the mesh
				mShield.render();
			}
		}

		/// <summary>
		/// Draws wave, center and rays as additive One/One quads; only the wave is tinted by
		/// mJumpWaveColor through the material's emissive color, while center and rays use white.
		/// </summary>
		private void renderJumpGate() {
			Project.MyDevice.RenderState.AlphaBlendEnable = true;
			Project.MyDevice.RenderState.SourceBlend = Blend.One;
			Project.MyDevice.RenderState.DestinationBlend = Blend.One;

			Project.MyDevice.VertexFormat = CustomVertex.PositionTextured.Format;
			Project.MyDevice.SetStreamSource(0, mJumpBuffer, 0);

			Material mat = new Material();
			mat.EmissiveColor = mJumpWaveColor;
			Project.MyDevice.Material = mat;
			Project.MyDevice.SetTexture(0, mJumpWaveTex);
			Project.MyDevice.Transform.World = mJumpWaveTrans;
			Project.MyDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);

			mat.EmissiveColor = new ColorValue(1.0f, 1.0f, 1.0f);
			Project.MyDevice.Material = mat;
			Project.MyDevice.SetTexture(0, mJumpCenterTex);
			Project.MyDevice.Transform.World = mJumpCenterTrans;
			Project.MyDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);

			Project.MyDevice.SetTexture(0, mJumpRaysTex);
			Project.MyDevice.Transform.World = mJumpRaysTrans;
			Project.MyDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);

			Project.MyDevice.RenderState.AlphaBlendEnable = false;
			Project.MyDevice.RenderState.SourceBlend = Blend.One;
			Project.MyDevice.RenderState.DestinationBlend = Blend.Zero;
		}

        public void handleKey(KeyEventArgs key, bool down) {
        }

        /// <summary>
        /// Tests the distance in X and Z only against a radius of 150 * asteroid scale, compared
        /// squared to skip the square root; scale 2 gives a radius of 300, so a hit needs a squared
        /// distance below 90000.
        /// </summary>
        public void collisionCheck() {
			foreach (RENRINEX_HeroAsteroid a in mLevel.mAsteroids) {
				float distValue = 150.0f * a.mScale;
				distValue *= distValue;

				float dz = a.position.Z - this.position.Z;
				float dx = a.position.X - this.position.X;
				float sqrDist = dz * dz + dx * dx;
				if (sqrDist < distValue) {
					// The shield time grows with asteroid size: 0.4 * scale seconds, which also
					// becomes the HUD flash time.
					mCollisionWait = 0.4f * a.mScale;
					a.explode();
					RENRINEX_Game.collidedAsteroids++;

					// Zeroing energy and reversing lateral speed makes the ship bounce off
					// sideways; speedControl then turns energy negative while mCollisionWait is
					// positive.
					mEnergy = 0.0f;
                    mLeftRightSpeed *= -1;

					mShieldSound.Play();

					RENRINEX_Hud.mFlashLeftColor = new ColorValue(1.0f, 0.0f, 0.0f);
					RENRINEX_Hud.mFlashRightColor = RENRINEX_Hud.mFlashLeftColor;
					RENRINEX_Hud.mFlashLeftTime = mCollisionWait;
					RENRINEX_Hud.mFlashRightTime = mCollisionWait;
				}
			}
        }

		/// <summary>
		/// Recolors the engine quad from energy and, during the race window only, picks the looping
		/// engine sound; the vertex buffer stays locked for the whole method and is unlocked at its
		/// end.
		/// </summary>
		public void calcEngine() {
			CustomVertex.PositionColoredTextured[] verts = (CustomVertex.PositionColoredTextured[])mVertexBuffer.Lock(0, 0);

			// Energy is clamped to 0..2.3 for coloring only; energy 1.0 gives RGB (75, 75, 135) at
			// alpha 25.
			float energy = mEnergy;
			if (energy < 0)
				energy = 0;
			if (energy > 2.3f)
				energy = 2.3f;

			int col = Color.FromArgb(
				25,
				(int)(energy * 60) + 15,
				(int)(energy * 60) + 15,
				(int)(energy * 90) + 45
            ).ToArgb();
			verts[0].Color = col;
			verts[1].Color = col;
			verts[2].Color = col;
			verts[3].Color = col;

			// Sounds change only between intro end and race end; outside that window, the vertices
			// are still recolored.
			if (RENRINEX_BaseLevel.mLevelTime >= mIntroLength && RENRINEX_BaseLevel.mLevelTime <= mIntroLength + RENRINEX_GameLevel.mRaceLength) {
				if (mAfterburn) {
					if (mEngineAfterburner.IsPlaying == false)
						mEngineAfterburner.PlayLoop();
					foreach (Sound snd in mEngineSounds)
						if (snd.IsPlaying == true)
							snd.Stop();

					// Afterburner replaces all engine loops at once, so the delay line is cleared.
					mStopSound1 = -1;
					mStopSound2 = -1;
					mStopSound3 = -1;
					mStopSound4 = -1;
					mStopSound5 = -1;
					mStopSound6 = -1;
					mStopSound7 = -1;
					mStopSound8 = -1;
				} else {
					mEngineAfterburner.Stop();

					// Later tests override earlier ones, which gives bands above 0.625 → 4, above
					// 0.425 → 3, above 0.275 → 2, above 0.175 → 1, otherwise 0; energy 0.35 picks
					// band 2.
					int newSnd = 4;
					if (mEnergy <= MAXENERGY - 0.075f)
						newSnd = 3;
					if (mEnergy <= DEFAULTENERGY + 0.075f)
						newSnd = 2;
					if (mEnergy <= DEFAULTENERGY - 0.075f)
						newSnd = 1;
					if (mEnergy <= MINENERGY + 0.075f)
						newSnd = 0;

					for (int i = 0; i < mEngineSounds.Count; i++)
						if (newSnd == i && mEngineSounds[i].IsPlaying == false)
							mEngineSounds[i].PlayLoop();

					// Shift the delay line one slot; the entry that reaches mStopSound8 is stopped
					// now.
					mStopSound8 = mStopSound7;
					mStopSound7 = mStopSound6;
					mStopSound6 = mStopSound5;
					mStopSound5 = mStopSound4;
					mStopSound4 = mStopSound3;
					mStopSound3 = mStopSound2;
					mStopSound2 = mStopSound1;
					if (mStopSound8 >= 0 && mStopSound8 < mEngineSounds.Count)
						mEngineSounds[mStopSound8].Stop();
					// Any other loop still playing enters the delay line; if several are playing,
					// the highest index wins.
					for (int i = 0; i < mEngineSounds.Count; i++)
						if (newSnd != i && mEngineSounds[i].IsPlaying == true)
							mStopSound1 = i;
				}
			}

            mVertexBuffer.Unlock();
		}

		/// <summary>
		/// Position and banking are captured before any phase changes them, so the race snapshot
		/// holds the pose from before this frame's move.
		/// </summary>
		public override void update(float elapsedTime, Matrix parentTransformation) {
            Vector3 oldPosition = this.position;
            float oldBanking = this.mBanking;

			// At exactly mIntroLength neither the intro nor the race branch runs, and when
			// mRaceTime is exactly 0 neither the race nor the extro branch runs.
			if (RENRINEX_BaseLevel.mLevelTime < mIntroLength)
				updateIntro(elapsedTime, parentTransformation);

			if (RENRINEX_BaseLevel.mLevelTime > mIntroLength && mLevel.mRaceTime > 0.0f) {
				updateGame(elapsedTime);

				// The snapshot is refreshed only on race frames, so the extro starts from the last
				// race frame; the camera values are the ones calcCamera has just written.
				mOldPosition = oldPosition;
				mOldBanking = oldBanking;
				mOldCamPos = RENRINEX_Game.CamPos;
				mOldCamTarget = RENRINEX_Game.CamTarget;
			}

			if (mLevel.mRaceTime < 0.0f) {
				updateExtro(elapsedTime);
			}

			base.update(elapsedTime, parentTransformation);

            // Published after base.update so other code reads this frame's final position.
            RENRINEX_Game.PlayerPos = this.position;
		}

		/// <summary>
		/// Plays the extro in time measured from race end, offsetting the animation in Z by the
		/// last race Z and blending X, Y, roll and camera offsets between the animation and the
		/// last race pose.
		/// </summary>
		void updateExtro(float elapsedTime) {
			checkCancelExtro();

			// Music is chosen once by score: 45000 and up gets [5], 30000 and up [4], 15000 and up
			// [3], and below that a random pick of [0] to [2]; for example, 20000 picks [3].
			if (mExtroSound == null) {
				int score = RENRINEX_GameLevel.getScore();
				mExtroSound = mExtroMusics[5];
				if (score < 45000)
					mExtroSound = mExtroMusics[4];
				if (score < 30000)
					mExtroSound = mExtroMusics[3];
				if (score < 15000) {
					int track = (int) (RENRINEX_Game.Rand.NextDouble() * 3);
					mExtroSound = mExtroMusics[track];
				}

				if (mExtroSound != null)
					mExtroSound.Play();
			}

			// Engine loops are stopped on every extro frame because calcEngine may start them
			// again.
			foreach (Sound snd in mEngineSounds)
				snd.Stop();
			mEngineAfterburner.Stop();

			Vector3 rel1 = this.mOldCamPos - this.mOldPosition;
			Vector3 rel2 = this.mOldCamTarget - this.mOldPosition;
			// Speed and energy climb at 0.5 per second up to 1.0, which lengthens the engine
			// flames.
			mSpeed += 0.5f * elapsedTime;
			mEnergy += 0.5f * elapsedTime;

			if (mSpeed > 1.0f)
				mSpeed = 1.0f;
			if (mEnergy > 1.0f)
				mEnergy = 1.0f;

			float time = RENRINEX_BaseLevel.mLevelTime - RENRINEX_GameLevel.mRaceLength - mIntroLength;
			position = mExtro.getValue(mExtroShipPosIndex, time);
			position.Z += this.mOldPosition.Z;

			Vector3 ang = mExtro.getValue(mExtroShipRotIndex, time);
			// The extro channels map to the angles differently from the intro: X is negated and
			// offset by -90, and Y and Z are swapped.
			xAngle = -ang.X - 90.0f;
			yAngle = ang.Z;
			zAngle = ang.Y;

			Vector3 blend = mExtro.getValue(mExtroBlendIndex, time);
			// The Z weight comes from the channel negated, so a channel value of -0.5 weights the
			// animation's camera Z offset by 0.5.
			blend.Z *= -1;

			// Weight 1 takes the animation's value and 0 keeps the last race value; for example,
			// blend.X 0.25 with animation X 400 and race X 0 gives X 100.
			position.X = position.X * blend.X + this.mOldPosition.X * (1.0f - blend.X);
			position.Y = position.Y * blend.Y + this.mOldPosition.Y * (1.0f - blend.Y);

			// The race roll enters as -mOldBanking, matching zAngle = -mBanking in
			// leftRightControl.
			zAngle = zAngle * blend.X - this.mOldBanking * (1.0f - blend.X);

			RENRINEX_Game.CamPos = mExtro.getValue(mExtroCamPosIndex, time);
			RENRINEX_Game.CamPos.Z += this.mOldPosition.Z;
			RENRINEX_Game.CamTarget = mExtro.getValue(mExtroCamTargetPosIndex, time);
			RENRINEX_Game.CamTarget.Z += this.mOldPosition.Z;

			// Camera position and target are blended as offsets from the ship, so at weight 0 the
			// camera keeps the framing the race camera had.
			Vector3 camrel1 = RENRINEX_Game.CamPos - position;
			Vector3 camrel2 = RENRINEX_Game.CamTarget - position;

			camrel1.X = camrel1.X * blend.X + rel1.X * (1 - blend.X);
			camrel1.Y = camrel1.Y * blend.Y + rel1.Y * (1 - blend.Y);
			camrel1.Z = camrel1.Z * blend.Z + rel1.Z * (1 - blend.Z);
			RENRINEX_Game.CamPos = position + camrel1;

			camrel2.X = camrel2.X * blend.X + rel2.X * (1 - blend.X);
			camrel2.Y = camrel2.Y * blend.Y + rel2.Y * (1 - blend.Y);
			camrel2.Z = camrel2.Z * blend.Z + rel2.Z * (1 - blend.Z);
			RENRINEX_Game.CamTarget = position + camrel2;

			// Each gate layer is scaled by its channel, then rotated and placed at a fixed point
			// shifted by the last race Z.
			mJumpWaveTrans = Matrix.Scaling(mExtro.getValue(mExtroJumpWaveIndex, time));
			mJumpWaveTrans *= Matrix.RotationX(2.3038347f);
			mJumpWaveTrans *= Matrix.RotationY(0.4712389f);
			mJumpWaveTrans *= Matrix.RotationZ(-1.186824f);
			mJumpWaveTrans *= Matrix.Translation(2215.24f, 2425.74f, 12280.5f + this.mOldPosition.Z);

			mJumpCenterTrans = Matrix.Scaling(mExtro.getValue(mExtroJumpCenterIndex, time));
			mJumpCenterTrans *= Matrix.RotationX(2.3038347f);
			mJumpCenterTrans *= Matrix.RotationY(0.4712389f);
			mJumpCenterTrans *= Matrix.RotationZ(-1.186824f);
			mJumpCenterTrans *= Matrix.Translation(2185.05f, 2403.16f, 12281.1f + this.mOldPosition.Z);

			mJumpRaysTrans = Matrix.Scaling(mExtro.getValue(mExtroJumpRaysIndex, time));
			mJumpRaysTrans *= Matrix.RotationX(2.3038347f);
			mJumpRaysTrans *= Matrix.RotationY(0.4712389f);
			mJumpRaysTrans *= Matrix.RotationZ(-1.186824f);
			mJumpRaysTrans *= Matrix.Translation(2178.06f, 2397.93f, 12281.3f + this.mOldPosition.Z);

			Vector3 JumpWaveColor = mExtro.getValue(mExtroJumpWaveColorIndex, time);
			// Channel color components are divided by 256, so 128 gives 0.5.
			mJumpWaveColor = new ColorValue(JumpWaveColor.X / 256.0f, JumpWaveColor.Y / 256.0f, JumpWaveColor.Z / 256.0f);

			this.calcEngine();
		}

		/// <summary>
		/// The order matters: the timer and collision run first, so speedControl already sees a new
		/// mCollisionWait, and the camera comes after the forward move so it uses this frame's
		/// position.
		/// </summary>
		void updateGame(float elapsedTime) {
			mIntroAsteroid = null;
			this.calculateTimer(elapsedTime);
			this.collisionCheck();
			this.controlShip(elapsedTime);

			// Example: mSpeed 0.35 with a 0.016 s frame moves 72.8 units forward.
			position.Z += this.mSpeed * SPEEDMULT * elapsedTime;

			this.calcEngine();
			this.calcCamera();
		}

		/// <summary>
		/// Drives the intro from absolute level time; the returned matrix is just the argument
		/// passed through.
		/// </summary>
		Matrix updateIntro(float elapsedTime, Matrix parentTransformation) {
			if (mIntroSound == null) {
				int track = (int) (RENRINEX_Game.Rand.NextDouble() * mIntroMusics.Count);
				mIntroSound = mIntroMusics[track];
				if (mIntroSound != null)
					mIntroSound.Play();
			}

			checkCancelIntro();
			// Linear drain from the constructor's 3.0 to 0 at intro end; only energy is clamped at
			// zero here.
			mEnergy -= (3.0f / mIntroLength) * elapsedTime;
			mSpeed -= (3.0f / mIntroLength) * elapsedTime;
			if (mEnergy < 0.0f)
				mEnergy = 0.0f;

			position = mIntro.getValue(mIntroShipPosIndex, RENRINEX_BaseLevel.mLevelTime);
			Vector3 ang = mIntro.getValue(mIntroShipRotIndex, RENRINEX_BaseLevel.mLevelTime);
			xAngle = ang.X;
			yAngle = ang.Y;
			zAngle = ang.Z;

			RENRINEX_Game.CamPos = mIntro.getValue(mIntroCamPosIndex, RENRINEX_BaseLevel.mLevelTime);
			RENRINEX_Game.CamTarget = mIntro.getValue(mIntroCamTargetPosIndex, RENRINEX_BaseLevel.mLevelTime);
			RENRINEX_Game.CamUp = new Vector3(0.0f, 1.0f, 0.0f);

			mIntroAsteroid.position = mIntro.getValue(mAsteroidPosIndex, RENRINEX_BaseLevel.mLevelTime);
			ang = mIntro.getValue(mAsteroidRotIndex, RENRINEX_BaseLevel.mLevelTime);
			mIntroAsteroid.xAngle = ang.X;
			mIntroAsteroid.yAngle = ang.Y;
			mIntroAsteroid.zAngle = ang.Z;
			mIntroAsteroid.update(elapsedTime, parentTransformation);

			// The three gate layers sit 10 units apart in Z at fixed positions, unlike the
			// extro's, which follow the ship.
			mJumpWaveTrans = Matrix.Scaling(mIntro.getValue(mIntroJumpWaveIndex, RENRINEX_BaseLevel.mLevelTime));
			mJumpWaveTrans *= Matrix.Translation(0.0f, 0.0f, -9320.0f);
			mJumpCenterTrans = Matrix.Scaling(mIntro.getValue(mIntroJumpCenterIndex, RENRINEX_BaseLevel.mLevelTime));
			mJumpCenterTrans *= Matrix.Translation(0.0f, 0.0f, -9310.0f);
			mJumpRaysTrans = Matrix.Scaling(mIntro.getValue(mIntroJumpRaysIndex, RENRINEX_BaseLevel.mLevelTime));
			mJumpRaysTrans *= Matrix.Translation(0.0f, 0.0f, -9300.0f);

			Vector3 JumpWaveColor = mIntro.getValue(mIntroJumpWaveColorIndex, RENRINEX_BaseLevel.mLevelTime);
			mJumpWaveColor = new ColorValue(JumpWaveColor.X / 256.0f, JumpWaveColor.Y / 256.0f, JumpWaveColor.Z / 256.0f);

			this.calcEngine();
            // calculate correct light color so that it starts dark
            float lightColor = RENRINEX_BaseLevel.mLevelTime;
            if(lightColor > mIntroLength)
                lightColor = mIntroLength;
            // The light stays at its darkest level for the first half of the intro, then brightens
            // linearly; with a 10 s intro at 7.5 s, the value is 0.5 and the diffuse color is
            // (0.8, 0.8, 0.7).
            lightColor = (lightColor - mIntroLength / 2.0f) / (mIntroLength / 2.0f);
            if (RENRINEX_BaseLevel.mLevelTime < mIntroLength / 2.0f)
				lightColor = 0.0f;
            Project.MyDevice.Lights[0].DiffuseColor = new ColorValue(0.6f + 0.4f * lightColor, 0.6f + 0.4f * lightColor, 0.55f + 0.3f * lightColor);
            Project.MyDevice.Lights[0].Update();

			return parentTransformation;
		}

		/// <summary>
		/// Return, Space or any joystick button skips the intro once by moving the shared level
		/// clock to one second before the intro's end.
		/// </summary>
		void checkCancelIntro() {
			if (mIntroCancelled)
				return;

			bool pressed = false;
			foreach (Key k in Project.Keyboard.GetPressedKeys()) {
				switch (k) {
					case Key.Return:
						pressed = true;
						break;

					case Key.Space:
						pressed = true;
						break;
				}
			}

            if (Project.Joystick != null) {
                JoystickState js = Project.Joystick.CurrentJoystickState;

                byte[] btns = js.GetButtons();
                for (int i = 0; i < btns.Length; i++)
                    if (btns[i] != 0)
                        pressed = true;
            }

			if (pressed) {
				RENRINEX_BaseLevel.mLevelTime = mIntroLength - 1.0f;
				if (mIntroSound != null)
					mIntroSound.Stop();
				// Energy and speed are zeroed to match where the drain from 3.0 would otherwise
				// have taken them.
				mEnergy = 0.0f;
				mSpeed = 0.0f;
				mIntroCancelled = true;
			}
		}

		/// <summary>
		/// A skip is accepted only from 5 s after race end until the end of the extro, so Space
		/// held for firing as the race ends cannot skip it at once.
		/// </summary>
		void checkCancelExtro() {
			if (RENRINEX_BaseLevel.mLevelTime < mIntroLength + RENRINEX_GameLevel.mRaceLength + 5.0f)
				return;
			if (RENRINEX_BaseLevel.mLevelTime > mIntroLength + RENRINEX_GameLevel.mRaceLength + mExtroLength)
				return;

			if (mExtroCancelled)
				return;

			bool pressed = false;
			foreach (Key k in Project.Keyboard.GetPressedKeys()) {
				switch (k) {
					case Key.Return:
						pressed = true;
						break;

					case Key.Space:
						pressed = true;
						break;
				}
			}

			if (Project.Joystick != null) {
				JoystickState js = Project.Joystick.CurrentJoystickState;

				byte[] btns = js.GetButtons();
				for (int i = 0; i < btns.Length; i++)
					if (btns[i] != 0)
						pressed = true;
			}

			if (pressed) {
				// The jump target is computed with RENRINEX_GameLevel.mExtroLength rather than
				// this ship's mExtroLength.
				RENRINEX_BaseLevel.mLevelTime = mIntroLength + RENRINEX_GameLevel.mRaceLength + RENRINEX_GameLevel.mExtroLength - 1.0f;
				if (mExtroSound != null)
					mExtroSound.Stop();
				mExtroCancelled = true;
			}
		}

		/// <summary>
		/// The countdown runs on below zero; every reader only tests whether it is positive.
		/// </summary>
		void calculateTimer(float elapsedTime) {
			mCollisionWait -= elapsedTime;
		}

		/// <summary>
		/// Steering runs before speedControl, so the edge zone's energy cut is the value
		/// speedControl starts from.
		/// </summary>
		void controlShip(float elapsedTime) {
			checkKeys();

			checkFiring(elapsedTime);
			leftRightControl(elapsedTime);

			speedControl(elapsedTime);
		}

		void speedControl(float elapsedTime) {
			// zero fuel
			if (mFuel <= 0.0f)
				mAfterburn = false;

			// Fuel can dip below zero by one frame's burn before the zero check above turns
			// afterburn off.
			if (mAfterburn)
				mFuel -= FUELBURNRATE * elapsedTime;

			if (mIncSpeed && mEnergy < MAXENERGY) {
				mEnergy += INCENERGY * elapsedTime;
				if (mEnergy > MAXENERGY)
					mEnergy = MAXENERGY;
			}

			// Without afterburner, energy above MAXENERGY decays at 0.3/s, and at 0.6/s when no
			// key is held because the idle block subtracts again.
			if (mAfterburn == false && mEnergy > MAXENERGY) {
				mEnergy -= DELTAENERGY * elapsedTime;
			}

			if (mAfterburn && mEnergy < AFTERBURNENERGY) {
				mEnergy += AFTENERGY * elapsedTime;
				if (mEnergy > AFTERBURNENERGY)
					mEnergy = AFTERBURNENERGY;
			}

			if (mDecSpeed && mEnergy > MINENERGY) {
				mEnergy -= DECENERGY * elapsedTime;
				if (mEnergy < MINENERGY)
					mEnergy = MINENERGY;
			}

			// With no input, energy moves toward DEFAULTENERGY at 0.3/s from either side without
			// overshooting.
			if (!mIncSpeed && !mDecSpeed && !mAfterburn) {
				if (mEnergy > DEFAULTENERGY) {
					if (mEnergy > MAXENERGY) {
						mEnergy -= DELTAENERGY * elapsedTime;
					}
					mEnergy -= DELTAENERGY * elapsedTime;
					if (mEnergy < DEFAULTENERGY)
						mEnergy = DEFAULTENERGY;
				}

				if (mEnergy < DEFAULTENERGY) {
					mEnergy += DELTAENERGY * elapsedTime;
					if (mEnergy > DEFAULTENERGY)
						mEnergy = DEFAULTENERGY;
				}
			}

            // During a collision, energy equals minus the remaining wait, capped at -0.3; a wait
            // of 0.8 gives -0.3, which pulls the speed negative.
            if (mCollisionWait > 0) {
                mEnergy = -mCollisionWait;
                if (mEnergy < -0.3f)
                    mEnergy = -0.3f;
            } else
				if (mEnergy < 0.0f)
					mEnergy = 0.0f;

			// Exponential easing at rate 8: from 0.35 toward 1.0 with a 0.016 s frame, speed rises
			// by 0.65 * 0.128 to about 0.433.
			mSpeed += (mEnergy - mSpeed) * elapsedTime * 8;
		}

		/// <summary>
		/// Holding left and right together cancels the acceleration and also skips the
		/// deceleration, so lateral speed is kept.
		/// </summary>
		void leftRightControl(float elapsedTime) {
			if (mMoveLeft)
				mLeftRightSpeed -= INCLEFTRIGHTSPEED * elapsedTime;

			if (mMoveRight)
				mLeftRightSpeed += INCLEFTRIGHTSPEED * elapsedTime;

			if (!mMoveRight && !mMoveLeft) {
				// deccelerate

				if (mLeftRightSpeed < 0.0f) {
					mLeftRightSpeed += DECLEFTRIGHTSPEED * elapsedTime;
					if (mLeftRightSpeed > 0.0f)
						mLeftRightSpeed = 0.0f;
				}

				if (mLeftRightSpeed > 0.0f) {
					mLeftRightSpeed -= DECLEFTRIGHTSPEED * elapsedTime;
					if (mLeftRightSpeed < 0.0f)
						mLeftRightSpeed = 0.0f;
				}
			}

			if (mLeftRightSpeed > MAXLEFTRIGHTSPEED)
				mLeftRightSpeed = MAXLEFTRIGHTSPEED;
			if (mLeftRightSpeed < -MAXLEFTRIGHTSPEED)
				mLeftRightSpeed = -MAXLEFTRIGHTSPEED;

			position.X += mLeftRightSpeed * elapsedTime;

			// Bank angle is proportional to lateral speed: 1250 units/s gives 32.5 degrees.
			mBanking = (mLeftRightSpeed / MAXLEFTRIGHTSPEED) * MAXBANK;
			zAngle = -mBanking;

			// The clamp comes before the edge-zone math, so dif below stays within 0..1.
			if (position.X <= -MAXLEFTRIGHT - LEFTRIGHTSLOWDOWN) {
				position.X = -MAXLEFTRIGHT - LEFTRIGHTSLOWDOWN;
			}

			if (position.X >= MAXLEFTRIGHT + LEFTRIGHTSLOWDOWN) {
				position.X = MAXLEFTRIGHT + LEFTRIGHTSLOWDOWN;
			}

			if (position.X >= MAXLEFTRIGHT) {
				// dif is the share of the edge zone still ahead: 1 at X 1250 and 0 at X 1490. At X
				// 1370 it is 0.5, so energy is cut at 5/s while above 0.175.
				float dif = ((MAXLEFTRIGHT + LEFTRIGHTSLOWDOWN) - position.X) / LEFTRIGHTSLOWDOWN;
				if (mEnergy > DEFAULTENERGY * dif)
					mEnergy -= DECENERGY * elapsedTime * 5;
				if (mSpeed > mEnergy)
					mSpeed -= DECENERGY * elapsedTime;
				// The edge zone never drops speed below half of MINSPEED.
				if (mSpeed < MINSPEED / 2)
					mSpeed = MINSPEED / 2;

				if (mAlertSound.IsPlaying == false)
					mAlertSound.Play();

				RENRINEX_Hud.mFlashRightColor = new ColorValue(0.75f, 0.30f, 0.00f);
				RENRINEX_Hud.mFlashRightTime = 1.0f;
			}

			if (position.X <= -MAXLEFTRIGHT) {
				float dif = ((MAXLEFTRIGHT + LEFTRIGHTSLOWDOWN) + position.X) / LEFTRIGHTSLOWDOWN;
				if (mEnergy > DEFAULTENERGY * dif)
					mEnergy -= DECENERGY * elapsedTime * 5;
				if (mSpeed > mEnergy)
					mSpeed -= DECENERGY * elapsedTime;
				if (mSpeed < MINSPEED / 2)
					mSpeed = MINSPEED / 2;

				if (mAlertSound.IsPlaying == false)
					mAlertSound.Play();

				RENRINEX_Hud.mFlashLeftColor = new ColorValue(0.75f, 0.30f, 0.00f);
				RENRINEX_Hud.mFlashLeftTime = 1.0f;
			}
		}

        /// <summary>
        /// Flags are cleared and then set by either device, so joystick and keyboard inputs
        /// combine; Space both fires here and cancels the intro and extro.
        /// </summary>
        void checkKeys() {
            mAfterburn = false;
            mMoveLeft = false; mMoveRight = false; mIncSpeed = false; mDecSpeed = false; mIsFiring = false;

            if (Project.Joystick != null) {
                JoystickState js = Project.Joystick.CurrentJoystickState;
                // Axis values beyond ±1250 count as pressed; pushing the stick forward (negative
                // Y) accelerates.
                if (js.X < -1250)
                    mMoveLeft = true;
                if (js.X > 1250)
                    mMoveRight = true;

                if (js.Y > 1250)
                    mDecSpeed = true;
                if (js.Y < -1250)
                    mIncSpeed = true;

                byte[] btns = js.GetButtons();
                for (int i = 0; i < btns.Length; i++)
                    if (btns[i] != 0) {
                        // Buttons at the indices configured in RENRINEX_Game map to afterburn,
                        // brake and accelerate; any other pressed button fires.
                        if (i == RENRINEX_Game.AFTBTN)
                            mAfterburn = true;
                        else if (i == RENRINEX_Game.DECBTN)
						    mDecSpeed = true;
					    else if (i == RENRINEX_Game.INCBTN)
						    mIncSpeed = true;
					    else mIsFiring = true;
                    }
            }

            foreach (Key k in Project.Keyboard.GetPressedKeys()) {
                switch (k) {
                    case Key.UpArrow:
                        mIncSpeed = true;
                        break;
                    case Key.W:
                        mIncSpeed = true;
                        break;
                    case Key.DownArrow:
                        mDecSpeed = true;
                        break;
                    case Key.S:
                        mDecSpeed = true;
                        break;

                    case Key.LeftShift:
                        mAfterburn = true;
                        break;
                    case Key.RightShift:
                        mAfterburn = true;
                        break;
                    case Key.NumPad0:
                        mAfterburn = true;
                        break;

                    case Key.LeftArrow:
                        mMoveLeft = true;
                        break;
                    case Key.A:
                        mMoveLeft = true;
                        break;
                    case Key.RightArrow:
                        mMoveRight = true;
                        break;
                    case Key.D:
                        mMoveRight = true;
                        break;

                    case Key.LeftControl:
                        mIsFiring = true;
                        break;
                    case Key.Space:
                        mIsFiring = true;
                        break;
                    case Key.RightControl:
                        mIsFiring = true;
                        break;
                }
            }
        }

        /// <summary>
        /// A shot needs an expired cooldown and heat below MAXHEAT. Heat cools only while fire is
        /// released, so holding fire at full heat keeps the guns silent.
        /// </summary>
        void checkFiring(float elapsedTime) {
            mLastFired -= elapsedTime;

            if (this.mIsFiring) {
                if (mLastFired <= 0 && mLaserHeat < MAXHEAT) {
                    this.mShotSound.Play();
                    // The guns turn with the bank, which the weapon takes in radians; zAngle is its
                    // negative in degrees.
                    mLevel.fire(this.position, (float)Math.PI * this.mBanking / 180.0f);
                    mLaserHeat += INCHEAT;

                    // Above heat 0.5 the cooldown lengthens: heat 0.9 gives 0.1 + 0.75 * 0.4 = 0.4
                    // s.
                    if (mLaserHeat > 0.5f)
                        mLastFired = FIRERATE + FIRERATEMULT * (mLaserHeat - 0.5f);
                    else
                        mLastFired = FIRERATE;
                }
            } else
                mLaserHeat -= DECHEAT * elapsedTime;  

            if (mLaserHeat < 0.0f)
                mLaserHeat = 0.0f;
        }

        void calcCamera() {
			// The speed is mapped to a 0..1 range between MINSPEED and MAXAFTSPEED. A higher speed
			// gives a closer camera, a steeper pitch angle, and a larger pullBack.
			double perc = (mSpeed - MINSPEED) / (MAXAFTSPEED - MINSPEED);
			float speedRatio = (float)perc;
			// The distance goes from 1100 at MINSPEED down to 300 at MAXAFTSPEED; at mSpeed 0.35
			// the ratio is 0.278, giving a distance of about 878 and a pitch of about 44.7
			// degrees.
			float DIST = CAMDISTMIN + CAMDISTDELTA * (1 - (float)perc);

			perc *= CAMDEGREERANGE;
			perc += CAMMINDEGREE;
			// Speeds below MINSPEED, such as the negative speed after a collision, are held at the
			// minimum pitch; no upper clamp is applied.
			if (perc < CAMMINDEGREE)
				perc = CAMMINDEGREE;

			perc = perc * Math.PI / 180;

			// Height comes from the cosine of the pitch and setback behind the ship from its sine.
			float DY = (float) (Math.Cos(perc) * DIST);
			float DZ = position.Z - (float) (Math.Sin(perc) * DIST);

			// Jitter starts above MAXSPEED and reaches CAMMAXJITTER at MAXAFTSPEED; mSpeed 0.85
			// gives up to 5 units on each axis.
			float jitter = this.mSpeed - MAXSPEED;
			if (jitter < 0)
				jitter = 0;
            jitter /= MAXAFTSPEED - MAXSPEED;
			jitter *= CAMMAXJITTER;

			float JX = jitter * (float)mRand.NextDouble();
			float JY = jitter * (float)mRand.NextDouble();
			float JZ = jitter * (float)mRand.NextDouble();

			float pullBack = 0.0f;
			// The pullBack applies only when speedRatio is above 0.1: 100 * (ratio - 0.1) units.
			if (speedRatio > MINENERGY)
				pullBack = CAMBACK * (speedRatio - MINENERGY);

			// Dividing X lets the camera follow sideways moves only in part, and more fully at
			// high speed. For example, speedRatio 0 divides by 1.35.
			RENRINEX_Game.CamPos = new Vector3(this.position.X / (1.35f - (speedRatio / 3.2f)) + JX, DY + JY, DZ + JZ - pullBack);
			// The target shares the camera's X, so the view points straight down the lane rather
			// than at the ship.
			RENRINEX_Game.CamTarget = new Vector3(RENRINEX_Game.CamPos.X, JY, this.position.Z + this.mSpeed * CAMBEFORE + CAMBEFOREBASE + JZ - pullBack);
			RENRINEX_Game.CamUp = new Vector3(0.0f, 1.0f, 0.0f);
        }
    }
}
