/*
 * Abstract base for game levels. It holds the static mesh, animation, sound and texture holders
 * and a level timer that levels and their objects share, plus sound and music helpers.
 * Constructing a level zeroes the timer, empties every holder, resets the camera and turns off
 * lighting. Resources the previous level registered are therefore dropped before the new level
 * registers its own, and loadGraphics then loads what has been registered.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxveNix
{
    public abstract class RENRINEX_BaseLevel
    {
        public Music mBackgroundMusic;
        public RENRINEX_Background mLevelBackground;

        /// <summary>
        /// These are static, so objects reach the holders without a level reference; one set exists
        /// for the whole program.
        /// </summary>
        public static RENRINEX_MeshHolder mLevelMeshHolder = new RENRINEX_MeshHolder();
        public static AnimationHolder mLevelAnimationHolder =  new AnimationHolder();
        public static SoundHolder mLevelSoundHolder = new SoundHolder();
        public static RENRINEX_TextureHolder mLevelTexHolder = new RENRINEX_TextureHolder();
        /// <summary>
        /// Static level clock that backgrounds and objects compare with the race and intro lengths.
        /// </summary>
        public static float mLevelTime = 0f;

        public abstract void reset();
        public abstract void update(float elapsedTime);
        public abstract void render();
        public abstract void keyHandler(KeyEventArgs key, bool down);


        protected RENRINEX_BaseLevel()
        {
            mLevelTime = 0f;
            resetEverything(); 
        }

        protected virtual void initializeGraphics()
        {       
        }

        protected virtual void initializeSounds()
        {
        }

        /// <summary>
        /// Meshes load first because each mesh load registers its textures in mLevelTexHolder; the
        /// texture pass that follows then loads them along with the rest.
        /// </summary>
        protected void loadGraphics()
        {
            mLevelMeshHolder.resetGraphics();
            mLevelAnimationHolder.resetGraphics();
            mLevelTexHolder.loadGraphics();
        }
       

        protected void setupMatrices(Matrix currentTransformation)
        {
            Project.MyDevice.Transform.World = currentTransformation;
        }

        protected void resetEverything()
        {
            // Sounds are disposed; the other holders only drop references, and their GPU resources
            // are freed when their wrappers are finalized.
            mLevelMeshHolder.removeAllMeshes();
            mLevelAnimationHolder.removeAllAnimations();
            mLevelSoundHolder.removeAllSounds();
            mLevelTexHolder.removeAll();
            resetCamera();
            Project.MyDevice.RenderState.Lighting = false;
            // Turns off all eight light slots so that no light from a previous level stays
            // enabled.
            for (int i = 0; i < 8; i++)
                Project.MyDevice.Lights[i].Enabled = false;
        }

        protected void resetCamera()
        {
            // Camera at z = -180 looking at the origin with +Y up; ViewMatrix is rebuilt here so
            // that it matches these values.
            RENRINEX_Game.CamPos = new Vector3(0f, 0f, -180f);
            RENRINEX_Game.CamTarget = new Vector3(0f, 0f, 0f);
            RENRINEX_Game.CamUp = new Vector3(0f, 1f, 0f);
            RENRINEX_Game.ViewMatrix = Matrix.LookAtLH(RENRINEX_Game.CamPos, RENRINEX_Game.CamTarget, RENRINEX_Game.CamUp);
        }

        public void playSound(int index)
        {
            mLevelSoundHolder.play(index);
        }

        public void playSound(string filename)
        {
            mLevelSoundHolder.play(filename);
        }

        public void stopSound(int index)
        {
            mLevelSoundHolder.stop(index);
        }

        public void stopSound(string fileName)
        {
            mLevelSoundHolder.stop(fileName);
        }

        public void stopMusic()
        {
            if (mBackgroundMusic != null)
                mBackgroundMusic.Stop();
        }

        public virtual void handleMessages(IntPtr hWnd,
          Microsoft.Samples.DirectX.UtilityToolkit.NativeMethods.WindowMessage msg,
          IntPtr wParam, IntPtr lParam)
        {
        }
    }
}
