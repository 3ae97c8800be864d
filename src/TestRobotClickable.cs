using UnityEngine;

/// <summary>
/// Marks an object the test robot may click, with the chance it picks this one.
/// </summary>
public class TestRobotClickable : MonoBehaviour
{
    /// <summary>
    /// Defaults to 1; as a public field Unity serializes it, so the inspector value overrides this.
    /// </summary>
    public float ClickProbability = 1f;
}
