// Stand-in for NAudio.Extras (not served here): one WaveOut (NAudio 3's WaveOutEvent) plays a mixer, to which each sound is added.
using System;
using System.Collections.Generic;
using System.Linq;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace NAudio.Extras
{
    public class AudioPlaybackEngine
    {
        private readonly IWavePlayer outputDevice;
        private readonly MixingSampleProvider mixer;

        public AudioPlaybackEngine(int sampleRate, int channelCount)
        {
            mixer = new MixingSampleProvider(WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, channelCount)) { ReadFully = true };
            outputDevice = new WaveOut();
            outputDevice.Init(mixer);
            outputDevice.Play();
        }

        public void PlaySound(CachedSound sound)
        {
            // Adds the sound as it is. The NAudio.Extras engine first turns a mono input into
            // stereo, and the mixer here refuses any input whose WaveFormat differs from its own.
            mixer.AddMixerInput(new CachedSoundSampleProvider(sound));
        }

        private class CachedSoundSampleProvider : ISampleProvider
        {
            private readonly CachedSound sound;
            private long position;

            public CachedSoundSampleProvider(CachedSound sound)
            {
                this.sound = sound;
            }

            public WaveFormat WaveFormat => sound.WaveFormat;

            public int Read(Span<float> buffer)
            {
                var samplesToCopy = (int)Math.Min(sound.AudioData.Length - position, buffer.Length);
                sound.AudioData.AsSpan((int)position, samplesToCopy).CopyTo(buffer);
                position += samplesToCopy;
                return samplesToCopy;
            }
        }
    }

    public class CachedSound
    {
        public float[] AudioData { get; }
        public WaveFormat WaveFormat { get; }

        public CachedSound(string audioFileName)
        {
            using (var reader = new AudioFileReader(audioFileName))
            {
                WaveFormat = reader.WaveFormat;
                var wholeFile = new List<float>();
                var buffer = new float[reader.WaveFormat.SampleRate * reader.WaveFormat.Channels];
                int samplesRead;
                while ((samplesRead = reader.Read(buffer.AsSpan())) > 0)
                {
                    wholeFile.AddRange(buffer.Take(samplesRead));
                }
                AudioData = wholeFile.ToArray();
            }
        }
    }
}
