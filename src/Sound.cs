/*
 * Wraps one DirectSound secondary buffer per sound effect, loaded from the sound folder under the
 * current working directory. Initialize must run once before any Sound is constructed, because
 * every instance builds its buffer on the shared static device, which is tied to the game window's
 * handle at priority level. Play and PlayLoop both stop and rewind a buffer that is already
 * playing, so a repeated call restarts the sound instead of layering it. If loading fails, a
 * warning box is shown and the instance keeps no buffer: it keeps its FileName, plays nothing and
 * reports as not playing.
 */
using System;
using System.Windows.Forms;
using System.IO;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.Samples.DirectX.UtilityToolkit;

namespace IxveNix
{
    /// <summary>
    /// <para>This class loads and encapsulates a DirectSound file.</para>
    /// <para>This class handles loading, playing, stoping and some basic control
    /// over the sound files.</para>
    /// </summary>
    public class Sound : IDisposable
    {
        public static void Initialize()
        {
            // Every Sound builds its buffer on this one static device, so this must run before the
            // first constructor call.
            SoundDevice = new Microsoft.DirectX.DirectSound.Device();

            //The cooperative level form will need to be passed in for this to be valid.
            SoundDevice.SetCooperativeLevel(Project.GameFramework.Window.Handle,
                Microsoft.DirectX.DirectSound.CooperativeLevel.Priority);
        }// End Function

        public Sound(string AudioFileName)
        {
            // FileName is set before loading, so name lookups in SoundHolder also find a sound whose
            // load failed.
            FileName = AudioFileName;
            //This loads the sound into DirectSound from the file storage.
            try
            {
                Microsoft.DirectX.DirectSound.BufferDescription desc =
                    new Microsoft.DirectX.DirectSound.BufferDescription();

                //This sets up the flags for the sound buffer.
                //Flags state the control options.
                desc.Flags = Microsoft.DirectX.DirectSound.BufferDescriptionFlags.ControlFrequency
                    | Microsoft.DirectX.DirectSound.BufferDescriptionFlags.ControlPan
                    | Microsoft.DirectX.DirectSound.BufferDescriptionFlags.ControlVolume;

                // For example, a name of GateHit.wav resolves to the current directory plus
                // \sound\GateHit.wav, so the path depends on the working directory at load time.
                string currentFile = Directory.GetCurrentDirectory() + "\\sound\\" + AudioFileName;
                MyBuffer = new Microsoft.DirectX.DirectSound.SecondaryBuffer(
                    currentFile,
                    desc, SoundDevice);
            }// End Try
            catch (Exception)
            {
                MessageBox.Show("could not load soundfile " + AudioFileName, "Soundfile missing.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

        }// End Function

        public virtual void Dispose()
        {
            if (MyBuffer != null)
            {
                MyBuffer.Stop();
                MyBuffer.Dispose();
                // Nulling the field after releasing it means any later call on this instance does
                // nothing rather than reach a released buffer.
                MyBuffer = null;
            }

            isDisposed = true;
        }// End Function

        public bool Disposed
        {
            get
            {
                return isDisposed;
            }
        }// End Function


        /// <summary>
        /// This function plays the current sound.  If the current sound
        /// is already playing, it is restarted from the beginning.
        /// </summary>
        public void Play()
        {
            if (IsPlaying)
            {
                Stop();
            }

            if (MyBuffer != null)
                MyBuffer.Play(0, Microsoft.DirectX.DirectSound.BufferPlayFlags.Default);
        }// End Function

        public void PlayLoop()
        {
            if (IsPlaying)
                Stop();

            // Looping repeats until Stop is called, whereas Default in Play plays the buffer once.
            if (MyBuffer != null)
                MyBuffer.Play(0, Microsoft.DirectX.DirectSound.BufferPlayFlags.Looping);
        }// End Function

        public void Stop()
        {
            if (MyBuffer == null)
                return;
            MyBuffer.Stop();
            // Rewinding to position 0 is what makes the next Play start from the beginning, since
            // stopping alone leaves the play cursor where it halted.
            MyBuffer.SetCurrentPosition(0);

        }// End Function
        
        public bool IsPlaying
        {
            get
            {
                // Reads the buffer status on every access rather than caching it.
                return MyBuffer != null && MyBuffer.Status.Playing;
            }
        }// End Function

        private static Microsoft.DirectX.DirectSound.Device SoundDevice;
        private Microsoft.DirectX.DirectSound.SecondaryBuffer MyBuffer;
        private bool isDisposed;
        public string FileName;
    }// End Class
    
}// End NameSpace
