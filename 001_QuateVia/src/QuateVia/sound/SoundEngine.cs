using UnityEngine;

namespace QuateVia.sound
{
    public class SoundEngine : MonoBehaviour
    {
    }

    public class PlayingSound
    {
    }

    public class SoundSet
    {
    }
}
