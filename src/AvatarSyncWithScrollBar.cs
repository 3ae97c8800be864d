using UnityEngine;

/// <summary>
/// Walks the avatar from minX to maxX as the content scrolls from its start to its end.
/// </summary>
public class AvatarSyncWithScrollBar : MonoBehaviour
{
    [SerializeField] private RectTransform avatar;
    [SerializeField] private RectTransform content;
    [SerializeField] private float minX;
    [SerializeField] private float maxX;

    /// <summary>
    /// A negative value means Init has not run, and LateUpdate leaves the avatar alone until it
    /// does.
    /// </summary>
    private float scrollWidth = -1f;

    /// <summary>
    /// Takes the content's width beyond its viewport, once the content is filled.
    /// </summary>
    public void Init()
    {
        scrollWidth = Mathf.Max(0f, content.rect.width - ((RectTransform)content.parent).rect.width);
        LateUpdate();
    }

    private void LateUpdate()
    {
        if (scrollWidth < 0f)
            return;
        // Content scrolls by moving left, so x runs from 0 to -scrollWidth. For example, width 400
        // at x -100 gives 0.25. Lerp clamps values outside 0..1.
        float scrolled = scrollWidth > 0f ? -content.anchoredPosition.x / scrollWidth : 0f;
        avatar.localPosition = new Vector3(Mathf.Lerp(minX, maxX, scrolled), avatar.localPosition.y, 0f);
    }
}
