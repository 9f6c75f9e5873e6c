// Stand-in for the sound engine's core API: output and input drivers come from a setting, nothing is heard.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE, ERR_INVALID_PARAM }
    public enum SPEAKERMODE { DEFAULT, MONO, STEREO }
    [Flags] public enum DRIVER_STATE { CONNECTED = 1, DEFAULT = 2 }

    public struct VECTOR { public float x, y, z; }
    public struct ATTRIBUTES_3D { public VECTOR position, velocity, forward, up; }

    // The one core system. Settings: AUDIO_OUTPUT_DEVICES and AUDIO_INPUT_DEVICES, device names separated by ';',
    // read on each use (a device can be plugged in or out); the first device of each list is the default one.
    public struct System
    {
        /// <summary>
        /// The selected driver is shared by all System values; FMOD keeps one per system object.
        /// </summary>
        static int driver;
        static string[] Outputs => Read("AUDIO_OUTPUT_DEVICES", "Default Output");
        static string[] Inputs => Read("AUDIO_INPUT_DEVICES", "Default Microphone");

        static string[] Read(string variable, string fallback) =>
            (Environment.GetEnvironmentVariable(variable) ?? fallback).Split(';').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();

        static RESULT Info(string[] list, bool record, int id, int namelen, out string name, out Guid guid, out int systemrate,
                           out SPEAKERMODE speakermode, out int speakermodechannels, out DRIVER_STATE state)
        {
            bool ok = id >= 0 && id < list.Length;
            name = ok ? list[id].Substring(0, Math.Min(list[id].Length, Math.Max(0, namelen - 1))) : "";
            guid = ok ? new Guid(MD5.HashData(Encoding.UTF8.GetBytes((record ? "input:" : "output:") + list[id]))) : Guid.Empty;
            // Every device reports 48000 Hz, inputs mono and outputs stereo; FMOD reports each
            // device's own rate and speaker mode.
            systemrate = ok ? 48000 : 0;
            speakermode = !ok ? SPEAKERMODE.DEFAULT : record ? SPEAKERMODE.MONO : SPEAKERMODE.STEREO;
            speakermodechannels = !ok ? 0 : record ? 1 : 2;
            state = !ok ? 0 : id == 0 ? DRIVER_STATE.CONNECTED | DRIVER_STATE.DEFAULT : DRIVER_STATE.CONNECTED;
            return ok ? RESULT.OK : RESULT.ERR_INVALID_PARAM;
        }

        public RESULT getNumDrivers(out int numdrivers) { numdrivers = Outputs.Length; return RESULT.OK; }

        public RESULT getDriverInfo(int id, out string name, int namelen, out Guid guid, out int systemrate, out SPEAKERMODE speakermode, out int speakermodechannels)
            => Info(Outputs, false, id, namelen, out name, out guid, out systemrate, out speakermode, out speakermodechannels, out _);

        public RESULT setDriver(int id)
        {
            if (id < 0 || id >= Outputs.Length) return RESULT.ERR_INVALID_PARAM;
            driver = id;
            return RESULT.OK;
        }

        public RESULT getDriver(out int id) { id = driver; return RESULT.OK; }

        public RESULT getRecordNumDrivers(out int numdrivers, out int numconnected)
        {
            // Every listed input counts as connected; FMOD also lists unplugged inputs, which
            // numconnected leaves out.
            numdrivers = numconnected = Inputs.Length;
            return RESULT.OK;
        }

        public RESULT getRecordDriverInfo(int id, out string name, int namelen, out Guid guid, out int systemrate, out SPEAKERMODE speakermode, out int speakermodechannels, out DRIVER_STATE state)
            => Info(Inputs, true, id, namelen, out name, out guid, out systemrate, out speakermode, out speakermodechannels, out state);
    }
}
