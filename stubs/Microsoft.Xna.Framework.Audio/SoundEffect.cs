// Stand-ins for XNA Framework 3.1's sound effects: silent placeholders of zero duration whose
// instances keep their state (Play, Pause, Resume, Stop, Dispose) and never throw.
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public enum SoundState { Playing, Paused, Stopped }

    public class SoundEffect
    {
        internal SoundEffect() { }

        public TimeSpan Duration { get { return TimeSpan.Zero; } }

        public SoundEffectInstance CreateInstance() { return new SoundEffectInstance(); }
    }

    public class SoundEffectInstance : IDisposable
    {
        internal SoundEffectInstance() { State = SoundState.Stopped; }

        public bool IsLooped { get; set; }
        public float Volume { get; set; }
        public SoundState State { get; private set; }
        public bool IsDisposed { get; private set; }

        public void Play() { State = SoundState.Playing; }

        public void Pause()
        {
            if (State == SoundState.Playing)
                State = SoundState.Paused;
        }

        public void Resume()
        {
            if (State == SoundState.Paused)
                State = SoundState.Playing;
        }

        public void Stop() { State = SoundState.Stopped; }

        public void Dispose()
        {
            State = SoundState.Stopped;
            IsDisposed = true;
        }
    }
}
