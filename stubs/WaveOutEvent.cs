// Stand-in for NAudio's WaveOutEvent, the Windows sound output device, which plays through
// winmm.dll and so only runs on Windows. This one "plays" by reading the provider at playback
// pace on a background thread and writing the samples to waveout.wav in the working directory.
using System;
using System.Diagnostics;
using System.Threading;

namespace NAudio.Wave
{
    public class WaveOutEvent : IDisposable
    {
        private IWaveProvider? provider;
        private WaveFileWriter? writer;
        private Thread? playbackThread;
        private volatile bool playing;

        public void Init(IWaveProvider waveProvider)
        {
            provider = waveProvider;
        }

        public void Play()
        {
            if (provider == null || playing) return;
            writer = new WaveFileWriter("waveout.wav", provider.WaveFormat);
            playing = true;
            playbackThread = new Thread(PlaybackLoop) { IsBackground = true };
            playbackThread.Start();
        }

        private void PlaybackLoop()
        {
            // A tenth of a second of samples every tenth of a second, timed from the start so the
            // pace does not drift.
            byte[] buffer = new byte[provider!.WaveFormat.AverageBytesPerSecond / 10];
            Stopwatch clock = Stopwatch.StartNew();
            long chunks = 0;
            while (playing)
            {
                int read = provider.Read(buffer, 0, buffer.Length);
                writer!.Write(buffer, 0, read);
                chunks++;
                long wait = chunks * 100 - clock.ElapsedMilliseconds;
                if (wait > 0) Thread.Sleep((int)wait);
            }
        }

        public void Stop()
        {
            playing = false;
            playbackThread?.Join();
            playbackThread = null;
            writer?.Dispose();
            writer = null;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
