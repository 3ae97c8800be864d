/*
 * Swaps the hardware cursor between four hand textures loaded from Resources, driven by the static
 * cursorType that other code may set at any time. Init must run first: it loads the textures,
 * resets the applied type and adds one instance to the persistent object. The LateUpdate of that
 * instance applies cursorType only when it differs from the last applied value.
 */
using QuateVia;
using UnityEngine;

[DisallowMultipleComponent]
public class MouseCursorManager : MonoBehaviour
{
    public enum CursorType
    {
        NONE,
        DEFAULT,
        HIGHLIGHT,
        DEFAULT_CLICK,
        HIGHLIGHT_CLICK
    }
    
    private static Texture2D defaultCursor;
    private static Texture2D highlightCursor;
    private static Texture2D defaultClickCursor;
    private static Texture2D highlightClickCursor;

    public static CursorType cursorType { get; set; }
    private static CursorType currentCursor;

    public static void Init()
    {
        // Starting from NONE while cursorType becomes DEFAULT makes the first LateUpdate apply a
        // cursor.
        currentCursor = CursorType.NONE;
        defaultCursor = Resources.Load<Texture2D>("cursors/cursor_hand");
        highlightCursor = Resources.Load<Texture2D>("cursors/cursor_hand_lit");
        defaultClickCursor = Resources.Load<Texture2D>("cursors/cursor_hand_click");
        highlightClickCursor = Resources.Load<Texture2D>("cursors/cursor_hand_click_lit");
        cursorType = CursorType.DEFAULT;
        Game.PersistentObject.AddComponent<MouseCursorManager>();
    }
    
    private void LateUpdate()
    {
        // Cursor.SetCursor is called only when the requested type changes, not every frame.
        if (currentCursor == cursorType) return;
        
        currentCursor = cursorType;

        switch(currentCursor)
        {
            case CursorType.NONE:
                // A null texture restores the system cursor.
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                break;
            case CursorType.HIGHLIGHT:
                // The hotspot is the texture pixel that acts as the click point; all four hand
                // textures use the same one.
                Cursor.SetCursor(highlightCursor, new Vector2(9, 1), CursorMode.Auto);
                break;
            case CursorType.DEFAULT_CLICK:
                Cursor.SetCursor(defaultClickCursor, new Vector2(9, 1), CursorMode.Auto);
                break;
            case CursorType.HIGHLIGHT_CLICK:
                Cursor.SetCursor(highlightClickCursor, new Vector2(9, 1), CursorMode.Auto);
                break;
            // DEFAULT and any unlisted value fall through to the plain hand.
            default:
                Cursor.SetCursor(defaultCursor, new Vector2(9, 1), CursorMode.Auto);
                break;
        }
    }
}
