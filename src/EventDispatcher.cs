/*
 * TouchHandler calls the Notify methods. Each one builds a fresh event object only when the
 * matching C# event has subscribers, stamps it with this GameObject as sender, the camera used and
 * the pointer position, then invokes the listeners. Press, click and hover events take their data
 * from a single Touch. Drag events summarize a TouchDrag instead: its start, its newest buffered
 * position and, for updates, a speed over the buffered window.
 */
using System;
using QuateVia.game;
using UnityEngine;
using Touch = QuateVia.input.Touch;

/// <summary>
/// Pointer events for a world object with a Collider or Collider2D: TouchHandler notifies it, and it raises
/// the events to its listeners. It registers itself with TouchHandler when it starts and unregisters when destroyed.
/// </summary>
public class EventDispatcher : MonoBehaviour
{
    public bool clickable = true;
    public bool draggingEnabled = false;

    /// <summary>
    /// Serialized so it can be set per object; other code reads it only through the read-only
    /// DragThresholdDistance.
    /// </summary>
    [SerializeField]
    private float dragThresholdDistance = 10f;

    public event Action<MouseDownEvent> MouseDown;
    public event Action<MouseUpEvent> MouseUp;
    public event Action<MouseClickedEvent> MouseClicked;
    public event Action<MouseEnterEvent> MouseEnter;
    public event Action<MouseExitEvent> MouseExit;
    public event Action<MouseStayEvent> MouseOver;
    public event Action<MouseDragStartedEvent> DragStarted;
    public event Action<MouseDragUpdateEvent> DragMoved;
    public event Action<MouseDragEndedEvent> DragEnded;

    public float DragThresholdDistance
    {
        get { return dragThresholdDistance; }
    }

    public bool IsClickable()
    {
        return clickable;
    }

    public bool IsDraggingEnabled()
    {
        return draggingEnabled;
    }

    private void Start()
    {
        TouchHandler.Instance.Register(this);
    }

    private void OnDestroy()
    {
        TouchHandler.Unregister(this);
    }

    /// <summary>
    /// startingPress becomes isStartingPress: true for down, up and click, and the startedInside
    /// flag for enter, exit and over.
    /// </summary>
    private T MouseEvent<T>(Touch touch, Camera usedCamera, bool startingPress) where T : MouseEvent, new()
    {
        T e = new T();
        e.sender = gameObject;
        e.camera = usedCamera;
        e.position = touch.position;
        e.isPressed = touch.mousePressed;
        e.isStartingPress = startingPress;
        return e;
    }

    private T DragEvent<T>(TouchHandler.TouchDrag drag, Camera usedCamera) where T : MouseDragEvent, new()
    {
        CircularBuffer<TouchHandler.TouchDragPosition> positions = drag.lastTouchDrags;
        // The newest entry sits at Count - 1, so the drag's buffer must hold at least one
        // position.
        TouchHandler.TouchDragPosition last = positions[positions.Count - 1];
        // With only one buffered position, the speed is measured from the drag's start rather than
        // from that same sample.
        TouchHandler.TouchDragPosition first = positions.Count > 1 ? positions[0] : drag.startedTouchDrag;

        T e = new T();
        e.sender = gameObject;
        e.camera = usedCamera;
        e.position = last.position;
        // Only the ended event reports the pointer as released, and every drag event counts as a
        // starting press.
        e.isPressed = !(e is MouseDragEndedEvent);
        e.isStartingPress = true;
        e.dragStartPosition = drag.startedTouchDrag.position;
        e.dragStartTime = drag.startedTouchDrag.time;
        e.dragCurrentTime = last.time;

        MouseDragUpdateEvent update = e as MouseDragUpdateEvent;
        // Set only for update events (or their subtypes) and only when time has passed, which
        // avoids dividing by zero; otherwise dragSpeed keeps its default. Example: an oldest
        // sample at x=0 and 0.10 s and a newest at x=30 and 0.20 s give a speed of 300 along x per
        // second.
        if (update != null && last.time > first.time)
        {
            update.dragSpeed = (last.position - first.position) / (last.time - first.time);
        }
        return e;
    }

    public void NotifyMouseDown(Touch touch, Camera usedCamera)
    {
        // The event object is built only when a listener is attached.
        if (MouseDown != null) MouseDown(MouseEvent<MouseDownEvent>(touch, usedCamera, true));
    }

    public void NotifyMouseUp(Touch touch, Camera usedCamera)
    {
        if (MouseUp != null) MouseUp(MouseEvent<MouseUpEvent>(touch, usedCamera, true));
    }

    public void NotifyMouseClicked(Touch touch, Camera usedCamera)
    {
        if (MouseClicked != null) MouseClicked(MouseEvent<MouseClickedEvent>(touch, usedCamera, true));
    }

    public void NotifyMouseEnter(Touch touch, bool startedInside, Camera usedCamera)
    {
        if (MouseEnter != null) MouseEnter(MouseEvent<MouseEnterEvent>(touch, usedCamera, startedInside));
    }

    public void NotifyMouseExit(Touch touch, bool startedInside, Camera usedCamera)
    {
        if (MouseExit != null) MouseExit(MouseEvent<MouseExitEvent>(touch, usedCamera, startedInside));
    }

    public void NotifyMouseOver(Touch touch, bool startedInside, Camera usedCamera)
    {
        if (MouseOver != null) MouseOver(MouseEvent<MouseStayEvent>(touch, usedCamera, startedInside));
    }

    public void NotifyDragStarted(TouchHandler.TouchDrag drag, Camera usedCamera)
    {
        if (DragStarted != null) DragStarted(DragEvent<MouseDragStartedEvent>(drag, usedCamera));
    }

    public void NotifyDragMove(TouchHandler.TouchDrag drag, Camera usedCamera)
    {
        if (DragMoved != null) DragMoved(DragEvent<MouseDragUpdateEvent>(drag, usedCamera));
    }

    public void NotifyDragEnded(TouchHandler.TouchDrag drag, Camera usedCamera)
    {
        if (DragEnded != null) DragEnded(DragEvent<MouseDragEndedEvent>(drag, usedCamera));
    }
}
