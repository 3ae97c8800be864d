using UnityEngine;

/// <summary>
/// Puts the renderers of its object on a sorting layer.
/// </summary>
public class SortingLayerOverride : MonoBehaviour
{
    /// <summary>
    /// Inside this class the name hides UnityEngine.SortingLayer.
    /// </summary>
    public enum SortingLayer
    {
        Default,
        Background,
        Foreground
    }
}
