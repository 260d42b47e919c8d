/*
 * Plays a music track through the AudioVideoPlayback Audio class, loading it from the sound folder
 * relative to the working directory without starting it. Callers keep looping music going by
 * calling Update regularly, which stops and replays the track once its position reaches the end.
 * IsPlaying applies the same end check, so a finished track reports as not playing. A failed load
 * shows a warning and leaves the player null; every member then does nothing and the track
 * reports as neither playing nor paused.
 */
using System;
using System.Windows.Forms;

namespace IxveNix
{
    public class Music : IDisposable
    {
        public Music(string fileName)
        {
            try
            {
                // The false argument loads the file without starting it, so Play must be called
                // explicitly.
                MyAudio = new Microsoft.DirectX.AudioVideoPlayback.Audio("sound\\"+fileName, false);
            }// End Try
            catch (Exception)
            {
                MessageBox.Show("could not load music file " + fileName, "musicfile missing.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }// End Function

        public virtual void Dispose()
        {
            if (MyAudio != null)
            {
                MyAudio.Stop();
                MyAudio.Dispose();
                MyAudio = null;
            }

            m_Disposed = true;
        }// End Function

        public bool Disposed
        {
            get
            {
                return m_Disposed;
            }
        }// End Function

        public void Play()
        {
            if (MyAudio != null)
                MyAudio.Play();
        }// End Function

        public void Stop()
        {
            if (MyAudio != null)
                MyAudio.Stop();
        }// End Function

        public void Pause()
        {
            if (MyAudio != null)
                MyAudio.Pause();
        }// End Function

        public bool IsPaused
        {
            get
            {
                return MyAudio != null && MyAudio.Paused;
            }
        }// End Function

        public bool IsPlaying
        {
            get
            {
                // A track whose position has reached its duration is stopped here, so the result
                // is false instead of a stale playing state.
                if (MyAudio == null)
                    return false;
                if (MyAudio.CurrentPosition >= MyAudio.Duration)
                    MyAudio.Stop();
                return MyAudio.Playing;
            }// End Get
        }// End Function

        public void Update()
        {
            // Only acts once the position has reached the duration, so calling this every frame
            // costs just a position check until the track ends.
            if (MyAudio != null && MyAudio.CurrentPosition >= MyAudio.Duration)
            {
                MyAudio.Stop();
                MyAudio.Play();
            }// End If
        }// End Function

        private Microsoft.DirectX.AudioVideoPlayback.Audio MyAudio;
        private bool m_Disposed;
    }// End Class
}
