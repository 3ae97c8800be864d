/*
 * Wraps Unity's Input so that every key, mouse, axis and text query returns a neutral value
 * (false, zero, an empty string, or the last recorded mouse position) while the static
 * inputEnabled flag is off. It also keeps an ordered list of escape handlers. Registration appends
 * a handler without duplicates, and SendEscapeHandlerToTop moves a handler to the end. When Escape
 * is pressed this frame, UpdateEscapeHandlers calls the handlers from the end backwards until one
 * returns true. Escape dispatch reads Input directly, so it ignores inputEnabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GInput
{
    /// <summary>
    /// Last mouse position read while input was enabled; mousePosition keeps returning it while
    /// input is disabled, so the pointer stays where it was instead of jumping to zero.
    /// </summary>
    private static Vector3 mousePositionInternal;

    private static List<EscapeHandler> escapeHandlers = new List<EscapeHandler>();

    /// <summary>
    /// Scratch list that UpdateEscapeHandlers fills with a snapshot, so handlers that subscribe,
    /// unsubscribe or reorder during a callback do not alter the list being walked; it is cleared
    /// after each dispatch.
    /// </summary>
    private static List<EscapeHandler> copyEscapeHandlers = new List<EscapeHandler>();

    public static event EscapeHandler OnEscapePressedEvent
    {
        add
        {
            // Duplicate subscriptions are ignored, so a handler appears at most once and a single
            // remove takes it out.
            if (!escapeHandlers.Contains(value)) escapeHandlers.Add(value);
        }
        remove
        {
            escapeHandlers.Remove(value);
        }
    }

    private static bool _inputEnabled = true;
    
    public static bool inputEnabled
    {
        get
        {
            return _inputEnabled;
        } set
        {
            _inputEnabled = value;
        }
    }
    
    public static void SendEscapeHandlerToTop(EscapeHandler handler)
    {
        // The end of the list is the top; a handler already last is left alone, and an
        // unregistered one only causes a warning.
        if (escapeHandlers.Contains(handler))
        {
            if (escapeHandlers[escapeHandlers.Count - 1] != handler)
            {
                escapeHandlers.Remove(handler);
                escapeHandlers.Add(handler);
            }
        }
        else
        {
            Debug.LogWarning("Cannot send escape handler " + handler.Target + " to top, it isn't registered!");
        }
    }

    /// <summary>
    /// Check escape handlers and trigger top most try to handle escape.
    /// Returns true if escape was processed.
    /// </summary>
    public static bool UpdateEscapeHandlers()
    {
        // Returns false without calling anything when no handler is registered or Escape was not
        // pressed this frame.
        if (escapeHandlers.Count > 0 && Input.GetKeyDown(KeyCode.Escape))
        {
            bool processed = false;
            copyEscapeHandlers.AddRange(escapeHandlers);
            // Walks from the top down and stops at the first handler returning true; with [A, B,
            // C] where C returns false and B returns true, C then B run and A is never called.
            for (int i = copyEscapeHandlers.Count - 1; i >= 0; i--)
            {
                EscapeHandler handler = copyEscapeHandlers[i];
                // A null entry is skipped rather than invoked.
                if (handler != null)
                {
                    if (handler())
                    {
                        processed = true;
                        break;
                    }
                }
            }
            copyEscapeHandlers.Clear();
            return processed;
        }

        return false;
    }
    
    public static void ClearEscapeHandlers()
    {
        escapeHandlers.Clear();
    }

    /// <summary>
    /// Calls to this method are removed from builds where UNITY_EDITOR is not defined.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public static void PrintEscapeHandlers()
    {
    }

    public static bool GetKey(KeyCode keyCode)
    {
        // Each query from here on returns false, zero or empty while inputEnabled is false, and
        // otherwise passes straight through to Input.
        if (inputEnabled == false) return false;
        return Input.GetKey(keyCode);
    }

    public static bool GetKeyDown(KeyCode keyCode)
    {
        if (inputEnabled == false) return false;
        return Input.GetKeyDown(keyCode);
    }

    public static bool GetKeyUp(KeyCode keyCode)
    {
        if (inputEnabled == false) return false;
        return Input.GetKeyUp(keyCode);
    }
    
    public static Vector3 mousePosition
    {
        get
        {
            // The cache is refreshed only while input is enabled.
            if (inputEnabled)
            {
                mousePositionInternal = Input.mousePosition;
            }

            return mousePositionInternal;
        }
    }

    public static string inputString
    {
        get
        {
            if(inputEnabled) return Input.inputString;
            return string.Empty;
        }
    }

    public static bool GetMouseButton(int button)
    {
        if (inputEnabled == false) return false;
        return Input.GetMouseButton(button);
    }

    public static float GetAxis(string axisName)
    {
        if (inputEnabled == false) return 0f;
        return Input.GetAxis(axisName);
    }

    public static bool anyKey
    {
        get
        {
            if (inputEnabled == false) return false;
            return Input.anyKey;
        }
    }
}
