using System;
using UnityEngine;

namespace QuateVia
{
    public class CoinCounterNew : MonoBehaviour
    {
    }

    public class MenuManager : MonoBehaviour
    {
    }

    public class ConversationSystem : MonoBehaviour
    {
    }

    public class EventScheduler : MonoBehaviour
    {
        public struct ScheduledEvent
        {
        }
    }

    [Serializable]
    public class SceneField
    {
    }

    public class BitMaskAttribute : Attribute
    {
    }

    public class FollowTransform : MonoBehaviour
    {
    }
}

namespace QuateVia.adventuremap
{
    public class LevelPathState : MonoBehaviour
    {
    }

    public class NavPathMeshes : ScriptableObject
    {
    }

    [Serializable]
    public class MapRandomSpawns
    {
    }

    public class PlaceOnTerrain : MonoBehaviour
    {
    }

    public class SpawnableNode : MonoBehaviour
    {
    }

    public interface IRandomNodeSpawnable
    {
    }
}
