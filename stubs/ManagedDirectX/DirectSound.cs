// Stand-in for the DirectSound part of Managed DirectX 1.1, written for this project.
// A secondary buffer reads a WAV file's header to learn its length and then keeps only the
// play state and play position, computed from a clock when asked. It outputs no sound and
// ignores the buffer flags, the priority and the cooperative level.
using System;
using System.Diagnostics;
using System.IO;
using NAudio.Wave;

namespace Microsoft.DirectX.DirectSound
{
    public enum CooperativeLevel
    {
        Normal = 1,
        Priority = 2,
    }

    [Flags]
    public enum BufferDescriptionFlags
    {
        None = 0,
        ControlFrequency = 0x20,
        ControlPan = 0x40,
        ControlVolume = 0x80,
    }

    [Flags]
    public enum BufferPlayFlags
    {
        Default = 0,
        Looping = 1,
    }

    public class BufferDescription
    {
        public BufferDescriptionFlags Flags { get; set; }
    }

    public struct BufferStatus
    {
        private readonly bool playing;

        internal BufferStatus(bool playing)
        {
            this.playing = playing;
        }

        public bool Playing { get { return playing; } }
    }

    public class Device
    {
        /// <summary>Accepted and ignored: nothing is played, so there is nothing to share.</summary>
        public void SetCooperativeLevel(IntPtr owner, CooperativeLevel level)
        {
        }
    }

    public class SecondaryBuffer : IDisposable
    {
        private readonly TimeSpan length;
        private readonly int bytesPerSecond;
        private readonly Stopwatch clock = new Stopwatch();
        private TimeSpan startPosition;
        private bool playing;
        private bool looping;

        /// <summary>
        /// Reads the WAV header of the file; a missing file or one that is not a WAV file throws.
        /// </summary>
        public SecondaryBuffer(string fileName, BufferDescription description, Device parent)
        {
            // A FileStream rather than a path-taking reader, so Mono's IO path mapping applies.
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (WaveFileReader reader = new WaveFileReader(stream))
            {
                length = reader.TotalTime;
                bytesPerSecond = reader.WaveFormat.AverageBytesPerSecond;
            }
        }

        /// <summary>Playing is true from Play until Stop, or until a one-shot play reaches the end.</summary>
        public BufferStatus Status
        {
            get
            {
                UpdatePosition();
                return new BufferStatus(playing);
            }
        }

        /// <summary>Starts playing from the current position, once or over and over.</summary>
        public void Play(int priority, BufferPlayFlags flags)
        {
            startPosition = UpdatePosition();
            looping = (flags & BufferPlayFlags.Looping) != 0;
            playing = true;
            clock.Restart();
        }

        /// <summary>Stops where the play position is; Play carries on from there.</summary>
        public void Stop()
        {
            startPosition = UpdatePosition();
            playing = false;
            clock.Reset();
        }

        /// <summary>Moves the play position to the given byte offset; 0 is the start.</summary>
        public void SetCurrentPosition(int newPosition)
        {
            TimeSpan position = bytesPerSecond > 0
                ? TimeSpan.FromSeconds((double)newPosition / bytesPerSecond)
                : TimeSpan.Zero;
            if (position < TimeSpan.Zero)
                position = TimeSpan.Zero;
            if (position > length)
                position = length;

            startPosition = position;
            if (playing)
                clock.Restart();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Works out where playback is now. A one-shot play that has reached the end stops and
        /// goes back to the start, so the next Play begins from the top again.
        /// </summary>
        private TimeSpan UpdatePosition()
        {
            if (!playing)
                return startPosition;

            TimeSpan position = startPosition + clock.Elapsed;
            if (looping)
                return length > TimeSpan.Zero ? TimeSpan.FromTicks(position.Ticks % length.Ticks) : TimeSpan.Zero;

            if (position < length)
                return position;

            playing = false;
            clock.Reset();
            startPosition = TimeSpan.Zero;
            return startPosition;
        }
    }
}
