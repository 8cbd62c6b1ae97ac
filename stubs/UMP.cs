// Stand-in for the Universal Media Player (UMP) video plug-in: it plays nothing, it records what plays.
using UnityEngine;

namespace UMP
{
    public class UniversalMediaPlayer : MonoBehaviour
    {
        public string Path;
        public bool IsPlaying { get; private set; }

        public void Play() => IsPlaying = true;
        public void Stop() => IsPlaying = false;
    }

    public class AudioOutput : MonoBehaviour { }

    public enum AudioChannels { Both, Left, Right }
}
