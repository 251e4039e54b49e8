// Stand-in for SlimDX's DirectSound and Multimedia (DirectX is not on these machines), with only
// the members TalbeRia calls. A sound buffer is a ring whose play cursor moves at the format's
// byte rate while it plays; where SLIMDX_SOUND_FILE names a file, the bytes the cursor passes are
// appended to it as raw PCM.
using System;
using System.Diagnostics;
using System.IO;

namespace SlimDX.Multimedia
{
    public enum WaveFormatTag : short { Pcm = 1 }

    public class WaveFormat
    {
        public WaveFormatTag FormatTag { get; set; }
        public int SamplesPerSecond { get; set; }
        public short BitsPerSample { get; set; }
        public short Channels { get; set; }
        public short BlockAlignment { get; set; }
        public int AverageBytesPerSecond { get; set; }
    }
}

namespace SlimDX.DirectSound
{
    using SlimDX.Multimedia;

    public enum CooperativeLevel { Normal = 1, Priority = 2 }

    [Flags]
    public enum BufferFlags { ControlVolume = 0x80, GlobalFocus = 0x8000 }

    [Flags]
    public enum PlayFlags { None = 0, Looping = 1 }

    [Flags]
    public enum LockFlags { None = 0, EntireBuffer = 2 }

    public class DirectSound : IDisposable
    {
        /// <summary>
        /// Empty here, whereas SlimDX passes the level for the window to DirectSound.
        /// </summary>
        public void SetCooperativeLevel(IntPtr windowHandle, CooperativeLevel cooperativeLevel) { }

        public void Dispose() { }
    }

    public class SoundBufferDescription
    {
        public WaveFormat Format { get; set; }
        public BufferFlags Flags { get; set; }
        public int SizeInBytes { get; set; }
    }

    public class SecondarySoundBuffer : IDisposable
    {
        private readonly byte[] ring;
        private readonly WaveFormat format;
        private readonly Stopwatch clock = new Stopwatch();
        private readonly string soundFile = Environment.GetEnvironmentVariable("SLIMDX_SOUND_FILE");
        private int position;
        private long bytesPlayed;

        public SecondarySoundBuffer(DirectSound directSound, SoundBufferDescription description)
        {
            ring = new byte[description.SizeInBytes];
            format = description.Format;
        }

        /// <summary>
        /// Only stored: the bytes written out are never attenuated, unlike SlimDX, where Volume
        /// lowers the buffer's output.
        /// </summary>
        public int Volume { get; set; }

        public bool Disposed { get; private set; }

        /// <summary>
        /// Moves the play cursor by the time played since the last move, whole samples at a time.
        /// </summary>
        private void Advance()
        {
            if (!clock.IsRunning)
                return;
            long played = (long)(clock.Elapsed.TotalSeconds * format.AverageBytesPerSecond);
            played -= played % format.BlockAlignment;
            long count = played - bytesPlayed;
            bytesPlayed = played;
            FileStream output = soundFile == null ? null : new FileStream(soundFile, FileMode.Append);
            while (count > 0)
            {
                int chunk = (int)Math.Min(count, ring.Length - position);
                if (output != null)
                    output.Write(ring, position, chunk);
                position = (position + chunk) % ring.Length;
                count -= chunk;
            }
            if (output != null)
                output.Dispose();
        }

        public int CurrentPlayPosition
        {
            get
            {
                Advance();
                return position;
            }
            set
            {
                Advance();
                position = value;
            }
        }

        /// <summary>
        /// priority and flags are ignored, so the cursor keeps wrapping round the ring even without
        /// Looping, whereas SlimDX stops a buffer without Looping at its end.
        /// </summary>
        public void Play(int priority, PlayFlags flags)
        {
            if (!clock.IsRunning)
            {
                bytesPlayed = 0;
                clock.Restart();
            }
        }

        public void Stop()
        {
            Advance();
            clock.Reset();
        }

        public void Write(byte[] data, int bufferOffset, LockFlags flags)
        {
            Advance();
            if ((flags & LockFlags.EntireBuffer) != 0)
                bufferOffset = 0;
            Array.Copy(data, 0, ring, bufferOffset, Math.Min(data.Length, ring.Length - bufferOffset));
        }

        public void Dispose()
        {
            Stop();
            Disposed = true;
        }
    }
}
