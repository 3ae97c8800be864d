using QuateVia.input;
using UnityEngine;
using Touch = QuateVia.input.Touch;

/// <summary>
/// TouchReader queries touch inputs from the platform as fake mouse touches.
/// </summary>
public class TouchReader : MonoBehaviour
{
    public delegate void TouchUpdateHandler(Touch[] touches);
    
    static internal Touch[] touches;
    static internal Touch lastTouch;
    /// <summary>
    /// Running GetTouches again in the same frame skips the mouse read and reuses this frame's
    /// result.
    /// </summary>
    static internal int lastHandledFrame;
    static internal Touch[] lastHandledFrameTouches;
    
    public static bool touched { get; private set; }
    public static int touchCount { get; private set; }
    
    public static event TouchUpdateHandler TouchChangeObservers;

    void Awake()
    {
        lastTouch = new Touch(0, TouchPhase.Stationary, Vector2.zero, false);
        // Only the first touchCount entries are valid for a frame. When touchCount is 1,
        // touches[1] still holds stale data.
        touches = new Touch[2]; // we never need more than two fake touches (one for press other for release)
    }

    void Update()
    {
        GetTouches();
    }
    
    void GetTouches()
    {
        if (lastHandledFrame != Time.frameCount)
        {
            touchCount = 0;
            touched = false;
            lastHandledFrame = Time.frameCount;

            Vector2 mousePosition = GInput.mousePosition;
            // Any of the three mouse buttons counts as a press.
            bool mousePressed = GInput.GetMouseButton(0) || GInput.GetMouseButton(1) || GInput.GetMouseButton(2);

            // positive id for presses, zero for hovering
            // Mouse presses need [Press:Moved:Stationary:...:Release] phase handling, that's why two Touches are returned
            // when the mouse gets pressed or released. The first one closes the previous touch, the latter starts the new one
            // with the up-to-date mouse position.
            if (mousePressed)
            {
                touched = true;
                
                // press
                if (lastTouch.fingerId == 0)
                {
                    Touch pressTouch = new Touch(lastHandledFrame, TouchPhase.Began, mousePosition, mousePressed);
                    // The previous hover touch comes first, so observers close it before the new
                    // press begins.
                    touches[0] = lastTouch;
                    touches[1] = pressTouch;
                    lastTouch = pressTouch;
                    touchCount = 2;
                } else
                {
                    // lastTouch is a struct, so it is updated in place and then copied into the
                    // array.
                    lastTouch.phase = ComparePosition(lastTouch.position, mousePosition) ? TouchPhase.Moved : TouchPhase.Stationary;
                    lastTouch.position = mousePosition;
                    touches[0] = lastTouch;
                    touchCount = 1;
                }
            } else
            {
                if (lastTouch.fingerId != 0)
                {
                    touched = true;
                    // release
                    lastTouch.phase = TouchPhase.Ended;
                    lastTouch.position = mousePosition;
                    
                    Touch hoverTouch = new Touch(0, TouchPhase.Moved, mousePosition, mousePressed);
                    touches[0] = lastTouch;
                    touches[1] = hoverTouch;
                    lastTouch = hoverTouch;
                    touchCount = 2;
                }
                else
                {
                    lastTouch.phase = ComparePosition(lastTouch.position, mousePosition) ? TouchPhase.Moved : TouchPhase.Stationary;
                    // A hover that does not move reports touched as false, yet observers still
                    // receive the stationary touch.
                    touched = lastTouch.phase != TouchPhase.Stationary;
                    lastTouch.position = mousePosition;
                    touches[0] = lastTouch;
                    touchCount = 1;
                }
            }

            // This assigns the same array, not a copy. Observers get an array that the next frame
            // overwrites.
            lastHandledFrameTouches = touches;
            
            if (TouchChangeObservers != null)
            {
                TouchChangeObservers(touches);
            }
        }
        else
        {
            // Next reads just return the same touch info
            touches = lastHandledFrameTouches;
        }
    }

    /// <summary>
    /// Returns true when the positions differ. The threshold applies to squared distance, so a move
    /// of (0.05, 0) gives 0.0025 and counts as Moved.
    /// </summary>
    bool ComparePosition(Vector2 v1, Vector2 v2)
    {
        // Mouse position doesn't differentiate much in terms of distance..
        // Perhaps only 1/1000 or so distance should be accepted as variation
        return (v1 - v2).sqrMagnitude > 0.001f;
    }
}
