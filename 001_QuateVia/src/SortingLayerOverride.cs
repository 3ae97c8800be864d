using UnityEngine;

public class SortingLayerOverride : MonoBehaviour
{
    public enum SortingLayer
    {
        Default
    }
}
