// Stand-in for the proximity voice chat package: recorder, networker and emitter whose state follows recording, with no audio headless.
using System.Collections.Generic;
using UnityEngine;

namespace ProximityChat
{
    public class VoiceRecorder : MonoBehaviour
    {
        int recordDriver;

        public bool IsRecording { get; internal set; }
        public void SetRecordDriver(int driver) => recordDriver = driver;
    }

    // Plays the voice it receives. Nothing is sampled headless, so a voice being received plays at one speaking level.
    public class StudioVoiceEmitter : MonoBehaviour
    {
        const float SpeakingRMS = 0.4f;
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        internal bool receiving;

        public void SetParameter(string name, float value) => parameters[name] = value;
        public float GetRMS() => isActiveAndEnabled && receiving ? SpeakingRMS : 0f;
    }

    // Records through the object's recorder; the voice is played by the object's emitters while recording goes on.
    public class VoiceNetworker : MonoBehaviour
    {
        public void StartRecording() => SetRecording(true);
        public void StopRecording() => SetRecording(false);

        void SetRecording(bool on)
        {
            foreach (var recorder in GetComponents<VoiceRecorder>()) recorder.IsRecording = on;
            foreach (var emitter in GetComponents<StudioVoiceEmitter>()) emitter.receiving = on;
        }

        void OnDisable() => StopRecording();
    }
}
