/*
 * Streams audio from a pull callback into a looping DirectSound secondary buffer of 8192 four-byte
 * frames. The constructor creates the device and buffer and starts looping playback. Each render
 * call asks the callback for about one video frame's worth of samples, copies them into the local
 * mirror buffer at the write offset, and uploads the whole mirror to DirectSound. render also
 * watches how far the write offset leads the play cursor and writes one extra frame or skips a
 * frame to keep that lead near half the buffer. Pause, Resume and Volume act directly on the
 * DirectSound buffer.
 */
using System;
using SlimDX.DirectSound;
using SlimDX.Multimedia;
using System.Windows.Forms;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace TalbeRia
{
    class Sound
    {
        private DirectSound device;
        private SecondarySoundBuffer dxSoundBuffer;


        const int SoundBufferSampleCount = 8192;
        /// <summary>
        /// Fixed at 8192 × 2 × 2 = 32768 bytes; render also uses the 2 × 2 factor and divides byte
        /// offsets by 4 to count frames.
        /// </summary>
        const int SoundBufferSize = SoundBufferSampleCount * 2 * 2;
        byte[] buffer;
        byte[] tempBuffer;
        /// <summary>
        /// Write offset in bytes into buffer; the constructor and Reset set it to 0, and render
        /// moves it forward and wraps it.
        /// </summary>
        int SoundBufferPosition = SoundBufferSize/2;


        public delegate int PullAudio(byte[] soundBuffer, uint length);
        PullAudio pullAudio;

        /// <summary>
        /// Byte count returned by the last pullAudio call in render.
        /// </summary>
        public int nbBytesToWrite;



        bool isValid = false;
        int frequency;
        int nbChannels;
        int samples;
        int bytesPerSample;
        int framesPerSecond;

        /// <summary>
        /// Gets a value indicationg if the sound system is valid
        /// </summary>
        public bool IsValid
        {
            get { return isValid; }
        }


        Thread thread;
        bool halted = false;


        /// <summary>
        /// 0 when the lead is within bounds, +1 while catching up, -1 while letting playback catch
        /// up; added to the one frame render normally writes.
        /// </summary>
        int SoundBufferCorrectionDirection;
        int samplesPerFrame;



        /// <summary>
        /// Initializes a new instance of the Sound class.
        /// </summary>
        public Sound(Control owner, PullAudio pullAudio, int frequency, int nbChannels, int samples, int bytesPerSample, int framesPerSecond)
        {
            this.pullAudio = pullAudio;


            this.frequency = frequency;
            this.nbChannels = nbChannels;
            this.samples = samples;
            this.bytesPerSample = bytesPerSample;
            this.framesPerSecond = framesPerSecond;

            // Initialize DirectSound
            try
            {
                device = new DirectSound();
                device.SetCooperativeLevel(owner.Handle, CooperativeLevel.Priority);

                // Initialize the secondary buffer
                WaveFormat format = new WaveFormat();
                format.FormatTag = WaveFormatTag.Pcm;
                format.SamplesPerSecond = frequency;
                format.BitsPerSample = (short)(bytesPerSample * 8);
                format.Channels = (short)(nbChannels);
                format.BlockAlignment = (short)((format.Channels * format.BitsPerSample) / 8);
                format.AverageBytesPerSecond = format.SamplesPerSecond * format.BlockAlignment;

                SoundBufferDescription desc = new SoundBufferDescription();
                desc.Format = format;
                desc.Flags = BufferFlags.GlobalFocus | BufferFlags.ControlVolume;                
                desc.SizeInBytes = SoundBufferSize;

                dxSoundBuffer = new SecondarySoundBuffer(device, desc);

                // Samples per video frame by integer division, e.g. 44100 / 60 = 735; a
                // framesPerSecond of 0 throws here, and the empty catch leaves isValid false.
                samplesPerFrame = frequency / framesPerSecond;
                buffer = new byte[SoundBufferSize];
                tempBuffer = new byte[SoundBufferSize];

                SoundBufferPosition = 0;


                dxSoundBuffer.CurrentPlayPosition = 0;
                dxSoundBuffer.Play(0, PlayFlags.Looping);


                isValid = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Disposes of object resources.
        /// </summary>
        public void Dispose()
        {
            if (thread != null)
            {
                thread.Abort();
                thread = null;
            }

            buffer = null;
            tempBuffer = null;

            if (dxSoundBuffer != null)
            {
                dxSoundBuffer.Dispose();
                dxSoundBuffer = null;
            }

            if (device != null)
            {
                device.Dispose();
                device = null;
            }
        }

        /// <summary>
        /// Volume of the Channel
        /// </summary>
        public int Volume
        {
            get
            {
                // Current maximum allowed by XNA is 0dB which translates to a volume of 0-100.
                // On the Directsound side, we have hundredths of dB so -2000 to 0.

                int minimumValue = -2000;
                int maximumValue = 0;
                float range = maximumValue - minimumValue;

                // -10000 is the value the setter uses for volume 0, so it reads back as 0.
                // Example: -1000 gives 100 × 1000 / 2000 = 50.
                if (dxSoundBuffer.Volume == -10000)
                    return 0;

                return (int)(100 * (dxSoundBuffer.Volume - minimumValue) / range);
            }

            set
            {
                if (value < 0)
                    value = 0;
                if (value > 100)
                    value = 100;

                // Current maximum allowed by XNA is 0dB which translates to a volume of 0-100.
                // On the Directsound side, we have hundredths of dB so -2000 to 0.

                int minimumValue = -2000;
                int maximumValue = 0;
                if (value == 0)
                    minimumValue = -10000;
                int range = maximumValue - minimumValue;

                // Example: 50 gives (50 - 100) × 2000 / 100 = -1000; 0 widens the range so it
                // gives -10000.
                dxSoundBuffer.Volume = (value - 100) * range / 100;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether audio playback is currently Playing.
        /// </summary>
        public bool Playing
        {
            get
            {
                return !halted;
            }
            set
            {
                if (value)
                {
                    Resume();
                }
                else
                {
                    Pause();
                }
            }
        }

        /// <summary>
        /// Pauses audio playback.
        /// </summary>
        public void Pause()
        {
            if (halted)
                return;

            halted = true;

            dxSoundBuffer.Stop();
            // Rewinds the play cursor, so Resume restarts looping from offset 0.
            dxSoundBuffer.CurrentPlayPosition = 0;
        }

        /// <summary>
        /// Resumes audio playback.
        /// </summary>
        public void Resume()
        {
            if (!halted)
                return;

            halted = false;

            dxSoundBuffer.Play(0, PlayFlags.Looping);
        }


        public void Reset()
        {
            if (IsValid)
            {
                Array.Clear(buffer, 0, buffer.Length);
                // Uploads the zeroed mirror so DirectSound plays silence until render writes
                // again.
                dxSoundBuffer.Write(buffer, 0, LockFlags.EntireBuffer);
                
                SoundBufferPosition = 0;
            }
        }

        public void render()
        {
            if (Playing)
            {
                if (dxSoundBuffer.Disposed)
                    return;

                int SoundBufferFrameCount = 1;

                // Snaps the write offset down to a whole call's worth of bytes (samplesPerFrame ×
                // 4); with 735 samples, 3000 becomes 2940.
                SoundBufferPosition -= SoundBufferPosition % (samplesPerFrame * 2 * 2);

                int DiffPositions=0;
                lock (dxSoundBuffer)
                {
                    DiffPositions = SoundBufferPosition - dxSoundBuffer.CurrentPlayPosition;
                }
                // Wraps the lead into 0..32767 bytes when the play cursor is ahead of the write
                // offset in buffer order.
                while (DiffPositions < 0)
                {
                    DiffPositions += SoundBufferSize;
                }

                // Hysteresis: correction starts when the lead leaves 2730..5460 frames and stops
                // once it passes halfway in the other direction; with 735 samples per frame,
                // catching up stops above 3361 frames and slowing down stops below 4831.
                if (SoundBufferCorrectionDirection == 0)
                {
                    if (DiffPositions / 4 < (SoundBufferSampleCount/3))
                        SoundBufferCorrectionDirection = 1;
                    if (DiffPositions / 4 > (SoundBufferSampleCount/3)*2)
                        SoundBufferCorrectionDirection = -1;
                }
                else
                {
                    if (SoundBufferCorrectionDirection>0)
                    {
                        if (DiffPositions/4 > (SoundBufferSampleCount/2-samplesPerFrame))
                            SoundBufferCorrectionDirection = 0;
                    }
                    else if (SoundBufferCorrectionDirection<0)
                    {
                        if (DiffPositions/4 < (SoundBufferSampleCount/2+samplesPerFrame))
                            SoundBufferCorrectionDirection = 0;
                    }
                }

                SoundBufferFrameCount +=SoundBufferCorrectionDirection;

                // A count of 0 writes nothing this call, letting the play cursor close the lead.
                if (SoundBufferFrameCount>0)
                {
                    tempBuffer = new byte[samplesPerFrame *2 *SoundBufferFrameCount*2];
             
                    //generate samples
                        //pull model
			        nbBytesToWrite = pullAudio(tempBuffer, (uint)tempBuffer.Length);
                    // A short read is padded by repeating its last two bytes; fewer than two bytes
                    // gives a full block of silence.
                    if (nbBytesToWrite < tempBuffer.Length)
                    {
                        if (nbBytesToWrite >= 2)
                        {
                            for (int ptr = nbBytesToWrite; ptr < tempBuffer.Length; ptr += 2)
                            {
                                tempBuffer[ptr + 0] = tempBuffer[nbBytesToWrite - 2];
                                tempBuffer[ptr + 1] = tempBuffer[nbBytesToWrite - 1];
                            }
                        }
                        else
                            Array.Clear(tempBuffer, 0, tempBuffer.Length); // write silence
                    }




                    //copy sound
                    for (int readPosition = 0; readPosition < tempBuffer.Length; readPosition += samplesPerFrame*2)
                    {

                        // Copies in chunks of samplesPerFrame × 2 bytes, half of one frame's
                        // block, e.g. 1470 bytes of a 2940-byte block.
                        Array.Copy(tempBuffer, readPosition, buffer, SoundBufferPosition, samplesPerFrame*2);

                        SoundBufferPosition += samplesPerFrame*2;

                        //loop
                        if (SoundBufferPosition + samplesPerFrame * 2 >= buffer.Length)
                        {
                            // When the next chunk would not fit, the tail up to the buffer end is
                            // filled with the last written two bytes and writing wraps to 0; with
                            // 1470-byte chunks the wrap happens at 32340, padding 428 bytes.
                            if (SoundBufferPosition >= 2)
                            {
                                for (int ptr = SoundBufferPosition; ptr < buffer.Length; ptr += 2)
                                {
                                    buffer[ptr + 0] = buffer[SoundBufferPosition - 2];
                                    buffer[ptr + 1] = buffer[SoundBufferPosition - 1];
                                }
                            }
                            else
                                Array.Clear(tempBuffer, 0, tempBuffer.Length);
                            SoundBufferPosition = 0;
                        }
                    }

                    //write sound buffer
                    lock (dxSoundBuffer)
                    {
                        // The whole 32768-byte mirror is uploaded on each call, under the same
                        // lock used when reading the play cursor.
                        dxSoundBuffer.Write(buffer, 0, LockFlags.EntireBuffer);
                        
                    }
                }
            }
        }
    }
}
