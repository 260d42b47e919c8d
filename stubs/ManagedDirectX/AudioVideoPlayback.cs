// Stand-in for the AudioVideoPlayback part of Managed DirectX 1.1, written for this project.
// Audio reads an MP3 file's length and then keeps only the play state and a position measured
// on a clock. It outputs no sound, and the position does not stop at the end of the track:
// callers compare it with Duration and stop or restart the track themselves.
using System;
using System.Diagnostics;
using System.IO;
using NLayer;

namespace Microsoft.DirectX.AudioVideoPlayback
{
    public class Audio : IDisposable
    {
        private readonly double duration;
        private readonly Stopwatch clock = new Stopwatch();
        private bool paused;

        /// <summary>
        /// Reads the length of the MP3 file; a missing file throws. With autoRun the track
        /// starts at once, otherwise it waits for Play.
        /// </summary>
        public Audio(string fileName, bool autoRun)
        {
            // A FileStream rather than a path-taking reader, so Mono's IO path mapping applies.
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (MpegFile mpeg = new MpegFile(stream))
            {
                duration = mpeg.Duration.TotalSeconds;
            }

            if (autoRun)
                Play();
        }

        /// <summary>Length of the track in seconds.</summary>
        public double Duration { get { return duration; } }

        /// <summary>Seconds played since the start; held while paused, 0 after Stop.</summary>
        public double CurrentPosition { get { return clock.Elapsed.TotalSeconds; } }

        public bool Playing { get { return clock.IsRunning; } }
        public bool Paused { get { return paused; } }

        /// <summary>Starts from the start, or carries on from where Pause held the track.</summary>
        public void Play()
        {
            paused = false;
            clock.Start();
        }

        /// <summary>Holds the track at its current position.</summary>
        public void Pause()
        {
            paused = true;
            clock.Stop();
        }

        /// <summary>Stops and goes back to the start.</summary>
        public void Stop()
        {
            paused = false;
            clock.Reset();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
