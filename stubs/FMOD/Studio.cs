// Stand-in for the sound engine's Studio API: event instances keep their state, nothing is heard.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    // Shared state behind the instance handles. STARTING becomes PLAYING, and STOPPING becomes STOPPED, at the end of the frame;
    // an event with a length stops at its end.
    sealed class Playback
    {
        static readonly List<Playback> changing = new List<Playback>();
        static Playback() { Engine.AfterFrame += Advance; }
        internal static readonly List<Playback> all = new List<Playback>();

        public string path;
        public int length;
        public PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        public bool released;
        public float volume = 1f, startedAt, stoppedAt;
        public ATTRIBUTES_3D attributes;
        public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public static float Now => Time.unscaledTime;
        public bool Valid => !(released && state == PLAYBACK_STATE.STOPPED);

        public void Change(PLAYBACK_STATE to)
        {
            state = to;
            if (to == PLAYBACK_STATE.STOPPED) stoppedAt = Now;
            else if (!changing.Contains(this)) changing.Add(this);
        }

        static void Advance()
        {
            var due = changing.ToArray();
            changing.Clear();
            foreach (var p in due)
                if (p.state == PLAYBACK_STATE.STARTING) p.state = PLAYBACK_STATE.PLAYING;
                else if (p.state == PLAYBACK_STATE.STOPPING) p.Change(PLAYBACK_STATE.STOPPED);
            all.RemoveAll(p => !p.Valid);
            foreach (var p in all)
                if (p.length > 0 && p.state == PLAYBACK_STATE.PLAYING && (Now - p.startedAt) * 1000f >= p.length) p.Change(PLAYBACK_STATE.STOPPED);
        }
    }

    public struct EventInstance
    {
        Playback p;

        internal static EventInstance Create(string path, int length)
        {
            var p = new Playback { path = path, length = length };
            Playback.all.Add(p);
            return new EventInstance { p = p };
        }

        // Not the engine's: the paths of the events playing now, for the host to show.
        public static IEnumerable<string> Playing() => Playback.all.Where(p => p.state == PLAYBACK_STATE.PLAYING).Select(p => p.path);

        public bool isValid() => p != null && p.Valid;
        public void clearHandle() => p = null;

        RESULT Do(Action<Playback> action)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            action(p);
            return RESULT.OK;
        }

        public RESULT start() => Do(p => { p.startedAt = Playback.Now; p.Change(PLAYBACK_STATE.STARTING); });

        public RESULT stop(STOP_MODE mode) => Do(p =>
        {
            if (p.state == PLAYBACK_STATE.STOPPED) return;
            p.Change(mode == STOP_MODE.IMMEDIATE ? PLAYBACK_STATE.STOPPED : PLAYBACK_STATE.STOPPING);
        });

        public RESULT release() => Do(p => p.released = true);

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = isValid() ? p.state : default;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setVolume(float volume) => !(volume >= 0f) ? RESULT.ERR_INVALID_PARAM : Do(p => p.volume = volume);

        public RESULT getVolume(out float volume, out float finalvolume)
        {
            // Here finalvolume equals the set volume, while in FMOD it is the final combined
            // volume after automation and modulation.
            volume = finalvolume = isValid() ? p.volume : 0f;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        /// <summary>
        /// Any name is taken and the value is kept as given, while FMOD returns an error for a name
        /// the event lacks and clamps the value to the parameter's range.
        /// </summary>
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) => Do(p => p.parameters[name] = value);

        public RESULT getParameterByName(string name, out float value)
        {
            // An unknown name gives 0 and OK here, where FMOD returns an error.
            value = isValid() ? p.parameters.GetValueOrDefault(name) : 0f;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getDescription(out EventDescription description)
        {
            description = new EventDescription(isValid(), isValid() ? p.length : 0);
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        // Milliseconds played since start(), frozen once stopped.
        public RESULT getTimelinePosition(out int position)
        {
            var end = isValid() && p.state == PLAYBACK_STATE.STOPPED ? p.stoppedAt : Playback.Now;
            position = isValid() ? Math.Max(0, (int)((end - p.startedAt) * 1000f)) : 0;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) => Do(p => p.attributes = attributes);
    }

    // Without banks an event has the length given in RuntimeManager.EventLengths, else none (0): its instances play until stopped.
    public struct EventDescription
    {
        readonly bool valid;
        readonly int length;
        internal EventDescription(bool valid, int length = 0) { this.valid = valid; this.length = length; }

        public bool isValid() => valid;
        RESULT Result => valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        public RESULT getLength(out int length) { length = valid ? this.length : 0; return Result; }
        /// <summary>
        /// Loads nothing and succeeds at once, while FMOD starts an asynchronous load whose
        /// progress getSampleLoadingState reports.
        /// </summary>
        public RESULT loadSampleData() => Result;
        public RESULT unloadSampleData() => Result;
    }

    sealed class Level { public float volume = 1f; }

    public struct VCA
    {
        Level level;
        internal static VCA Create() => new VCA { level = new Level() };

        public RESULT setVolume(float volume)
        {
            if (level == null) return RESULT.ERR_INVALID_HANDLE;
            if (!(volume >= 0f)) return RESULT.ERR_INVALID_PARAM;
            level.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = level?.volume ?? 0f;
            return level == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }
}
