/*
 * Turns the pointer touches that TouchReader produces each frame into enter, over, exit, down, up,
 * click and drag notifications on registered EventDispatcher objects. For each touch, GetForemost
 * picks a single target. GUILayer hit tests on GUITexture objects come first. Failing those, a ray
 * from each eligible camera is tested against each target's 3D collider and that camera's 2D hit,
 * keeping the nearest hit or one from a camera with greater depth. Update then visits every cached
 * target, using per-target lists of finger ids that pressed or hover inside and a map of drags to
 * choose notifications, and finally sets the cursor type.
 */
using System.Collections.Generic;
using QuateVia;
using QuateVia.input;
using UnityEngine;
using UnityEngine.EventSystems;
using Touch = QuateVia.input.Touch;

/// <summary>
/// This class implements event handling for objects with EventDispatcher component.
/// It is intended to be used similarly as Unity UI handles its events without any
/// UI objects or requiring any 3rd party solutions.
/// 
/// Main benefit is that collision masking and depth layering work with events, 
/// so it is possible to place UI objects on top of each other and events will
/// only work for the objects that are on top making it possible to click/tap
/// and drag through UI when the UI object beneath doesn't need event handling.
/// 
/// This should work both with 2D and 3D objects.
/// 
/// Note that this class attach TouchReader to PersistentObject, so script execution
/// order can matter if other scripts also rely on TouchReader. Must not be null.
/// </summary>
public class TouchHandler : Singleton<TouchHandler>
{
    private bool modalMouseDown = false;
    
    /// <summary>
    /// The actual re-Init()ialization is handled in Awake()
    /// </summary>
    private void Awake()
    {
        // An existing cache is kept, so targets already registered survive a repeated Awake;
        // Register needs this list to exist.
        if (m_instances == null)
        {
            m_instances = new List<EventCache>(INITIAL_EVENT_CACHE_SIZE);
        }
        
        // TouchReader supplies the touches read in Update, and it lives on the persistent object
        // rather than on this one.
        Game.PersistentObject.AddComponent<TouchReader>();
    }

    private List<EventCache> m_instances;
    /// <summary>
    /// Capacity passed to each drag's circular buffer of recent positions.
    /// </summary>
    private const int MAX_TOUCH_DRAGS_TO_SAVE = 4;
    /// <summary>
    /// Initial capacity for the per-target id lists and drag map; the mouse-driven TouchReader
    /// yields at most two touches per frame.
    /// </summary>
    private const int MAX_CONCURRENT_FINGER_TOUCHES = 2;

    /// <summary>
    /// A screen position stamped with Time.time; IsValid is true when the position or the time
    /// differs from Invalid, which is zero in both.
    /// </summary>
    public struct TouchDragPosition
    {
        public Vector3 position;
        public float time;

        public static TouchDragPosition Invalid = new TouchDragPosition(Vector3.zero, 0f);

        public TouchDragPosition(Vector3 position, float time)
        {
            this.position = position;
            this.time = time;
        }

        public bool IsValid()
        {
            return (Invalid.position != this.position || Invalid.time != this.time);
        }
    }
    
    /// <summary>
    /// Tracks one finger's drag on one target: the press sample, recent samples, and whether
    /// movement has passed the target's threshold. Update queues samples only after the threshold
    /// is passed, so IsDragged decides whether a release still counts as a click.
    /// </summary>
    public class TouchDrag
    {
        public int touchId;
        public TouchDragPosition startedTouchDrag;
        public CircularBuffer<TouchDragPosition> lastTouchDrags;
        public bool isThresholdPassed;

        public TouchDrag(int touchId, TouchDragPosition startedDrag)
        {
            this.touchId = touchId;
            this.startedTouchDrag = startedDrag;
            this.lastTouchDrags = new CircularBuffer<TouchDragPosition>(MAX_TOUCH_DRAGS_TO_SAVE);
            this.isThresholdPassed = false;
        }

        public bool PassesThreshold(Vector3 position, float threshold)
        {
            // Each axis distance is truncated to an int and tested separately, not diagonally:
            // with threshold 10, a move of (9.8, 9.8) gives 9 and 9 and fails, while (10.2, 0)
            // gives 10 and passes.
            int diffX = (int) Mathf.Abs(position.x - startedTouchDrag.position.x);
            int diffY = (int) Mathf.Abs(position.y - startedTouchDrag.position.y);
            
            return diffX >= threshold || diffY >= threshold;
        }

        public bool IsDragged()
        {
            return lastTouchDrags.Count > 0;
        }
    }
    
	/// <summary>
	/// Per-target state: the dispatcher, its hit components looked up once, finger ids that pressed
	/// or hover on it, active drags by finger id, the cameras rendering it, and the camera of its
	/// last foremost hit. It is a struct, but the lists and dictionary are shared references, so
	/// only lastUsedCamera must be written back after changing a copy.
	/// </summary>
	private struct EventCache
	{
		public EventDispatcher	dispatcher;
		public Collider			collider;
        public Collider2D       collider2D;
        public GUITexture       guiTexture;
        public List<int>        touchIdsWhichStartedInsideGameObject;
		public List<int>        touchIdsWhichHoverInsideGameObject;
        public Dictionary<int, TouchDrag> touchDrags; 
		public Camera[]         renderingCameras;
        public Camera           lastUsedCamera;
		
		public EventCache(EventDispatcher ed)
		{
            touchIdsWhichStartedInsideGameObject = new List<int>(MAX_CONCURRENT_FINGER_TOUCHES);
            touchIdsWhichHoverInsideGameObject = new List<int>(MAX_CONCURRENT_FINGER_TOUCHES);
            touchDrags = new Dictionary<int, TouchDrag>(MAX_CONCURRENT_FINGER_TOUCHES);
		    lastUsedCamera = null;
            dispatcher = ed;
		    guiTexture = ed.GetComponent<GUITexture>();
            collider = ed.GetComponent<Collider>();
            collider2D = ed.GetComponent<Collider2D>();

		    // Captured once at registration; GetForemost tests the target only against cameras in
		    // this array.
		    renderingCameras = ed.gameObject.RenderingCameras(true).ToArray();
		}
	}

    public static bool IsPointerOverGameObject
    {
        get
        {
            // Without a UGUI event system the pointer never counts as over a UGUI object.
            if (EventSystem.current == null) return false;
            return EventSystem.current.IsPointerOverGameObject();
        }
    }
    
    const int INITIAL_EVENT_CACHE_SIZE = 50;

    public bool enableInputs = true;
    bool IgnoreEvents() {	
        return !enableInputs;
    }

	/// <summary>
	/// GUILayer components of the current cameras, rebuilt by LoadCameras.
	/// </summary>
	List<GUILayer>  guiLayers = new List<GUILayer>();
    
	/// <summary>
	/// Reused camera array; only the first allCamerasCount entries are current.
	/// </summary>
	Camera[]        allCameras;
    int             allCamerasCount = 0;
    /// <summary>
    /// Scratch buffer holding the frustum planes of the camera being tested.
    /// </summary>
    Plane[] cameraFrustumPlanes = new Plane[6];
	
	EventDispatcher GetForemost(Vector2 mousePosition, out Camera usedCamera)
	{
		EventDispatcher foremost = null;
		Camera usedCam = null;

		Vector3 actualMousePosition = new Vector3(mousePosition.x, mousePosition.y);
	    
		int cacheCount = m_instances.Count;
		
		// Check all GUILayers first
		for(int i = 0; i < cacheCount; i++)
		{
			EventCache ev = m_instances[i];
		    if (ev.dispatcher.gameObject.activeSelf == false) continue;

		    // A GUITexture hit wins over every collider, because the raycast phase runs only when
		    // none is found. Among several GUITexture hits the smaller z wins, and on equal z the
		    // first found is kept.
		    if (ev.guiTexture != null) {
				for(int j = 0; j < guiLayers.Count; j++)
				{
					GUILayer layer = guiLayers[j];

					if(layer.HitTest(actualMousePosition) == ev.guiTexture)
					{
						if(foremost != null)
						{
							if(foremost.transform.position.z <= ev.dispatcher.transform.position.z)
							{
								continue;
							}
						}
					
						foremost = ev.dispatcher;
						usedCam = null; // let it be checked later
					}
				}
			}
		}
		
		if(foremost == null) 
		{
            // Refreshes the camera array on each call that reaches the raycast phase.
            UpdateCameras();
            
            // Exclude GUI layer from 2D raycasts if paused
		    int guiLayerMask = 1 << LayerMask.NameToLayer("GUI");
		    
			// Ray distance of the current best hit; starting at infinity lets the first hit be
			// accepted.
			float usedDistance = float.PositiveInfinity;

		    for (int cameraIndex = 0; cameraIndex < allCamerasCount; cameraIndex++)
		    {
		        Camera cam = allCameras[cameraIndex];

                // Need to do this, since game cameras may be destructed sometimes
		        if (cam == null)
		        {
                    UnityEngine.Debug.LogWarning("Need to get cameras again");
                    // The reload refreshes cameras and GUILayers; the loop then carries on from
                    // the next index of the refreshed array.
                    LoadCameras();
                    continue;
                }

                // Ignore texture cameras, probably for depth or reflection purposes
		        if(cam.targetTexture != null) continue;
                
                // when the game is paused, we shouldn't ray cast for the paused menu (the user can't even see it, just red indicator bars). This fixes noticing red bars while dragging paused menu with a box swipe.
		        if (Game.Paused && (cam.cullingMask & guiLayerMask) != 0) continue;

                Ray ray = cam.ScreenPointToRay(actualMousePosition);
		        // One 2D intersection per camera, filtered by its culling mask, is shared by all
		        // targets, and its distance is used only when the hit collider belongs to the
		        // target being tested.
		        RaycastHit2D raycastHit2D = Physics2D.GetRayIntersection(ray, Mathf.Infinity, cam.cullingMask);
		        float distance2D = Vector3.Distance(ray.origin, raycastHit2D.point);

                // get the camera frustum for this camera, so later we can check if object is viewable or not
                CameraFrustumPlanes.CalculateFrustumPlanes(cam, ref cameraFrustumPlanes, false);

		        for (int i = 0; i < cacheCount; i++)
		        {
                    EventCache ev = m_instances[i];
		            if (ev.dispatcher.gameObject.activeSelf == false) continue;

                    bool renders = false;
		            // A target is tested only against cameras that render it.
		            for (int j = 0; j < ev.renderingCameras.Length; j++)
		            {
		                if (ev.renderingCameras[j] == cam)
		                {
		                    renders = true;
		                    break;
		                }
		            }

                    if (renders)
                    {
                        RaycastHit raycastHit3D;
                        if (ev.collider != null && ev.collider.Raycast(ray, out raycastHit3D, cam.farClipPlane))
                        {
                            // A hit replaces the best when there is none, when it is nearer, or
                            // when this camera's depth exceeds that of the best hit's camera,
                            // provided the point lies inside the frustum. Best at distance 5 from
                            // a depth 0 camera, new hit at 8 from a depth 1 camera: the new one
                            // wins.
                            if (foremost == null || usedDistance > raycastHit3D.distance ||
                                cam.depth > usedCam.depth)
                            {
                                if (CameraFrustumPlanes.IsInsideFrustum(raycastHit3D.point, cameraFrustumPlanes))
                                {
                                    usedDistance = raycastHit3D.distance;

                                    foremost = ev.dispatcher;
                                    usedCam = cam;
                                }
                            }
                        }

                        if (ev.collider2D != null &&
                            raycastHit2D.collider != null &&
                            raycastHit2D.collider == ev.collider2D)
                        {
                            if (foremost == null || usedDistance > distance2D ||
                                cam.depth > usedCam.depth)
                            {
                                Vector3 point = raycastHit2D.point;
                                // The 2D hit point has no z, so the target's own z is used for the
                                // frustum test.
                                point.z = ev.dispatcher.transform.position.z;

                                if (CameraFrustumPlanes.IsInsideFrustum(point, cameraFrustumPlanes))
                                {
                                    usedDistance = distance2D;
                                    foremost = ev.dispatcher;
                                    usedCam = cam;
                                }
                            }
                        }
                    }
                }
            }
		}
		
		// Null when nothing is hit or when a GUITexture wins.
		usedCamera = usedCam;
		return foremost;
	}

    void UpdateCameras()
    {
        // A new array is fetched only when the current one is missing or too small; otherwise it
        // is refilled in place and may be longer than the count.
        if (allCameras == null || allCameras.Length < Camera.allCamerasCount)
        {
            allCameras = Camera.allCameras;
            allCamerasCount = Camera.allCamerasCount;
        }
        else
        {
            allCamerasCount = Camera.GetAllCameras(allCameras);
        }
    }

    void LoadCameras()
	{
		UpdateCameras();

	    // GUILayers are rebuilt from scratch for the refreshed cameras.
	    guiLayers.Clear();
        for (int i = 0; i < allCamerasCount; i++)
        {
            Camera cam = allCameras[i];

            GUILayer l = cam.GetComponent<GUILayer>();
            if(l != null) guiLayers.Add(l);
        }
	}
	
	/// <summary>
	/// Register the specified target for receiving event messages.
	/// </summary>
	/// <param name='target'>
	/// Target isn't automatically unregistered, call unregister when the underlying instance is destroyed
	/// </param>
	public void			Register(EventDispatcher target)
	{
		// Each registration refreshes cameras and GUILayers before caching the target's
		// components; registering the same target twice adds two entries.
		LoadCameras();
		m_instances.Add(new EventCache(target));
	}

    bool UnregisterInternal(EventDispatcher target)
    {
        if (m_instances != null)
        {
            // Removes the last matching entry found and reports whether removal happened; an
            // unregistered target gives false.
            for (int i = Instance.m_instances.Count - 1; i >= 0; i--)
            {
                EventCache ev = Instance.m_instances[i];
                if (ev.dispatcher == target)
                {
                    return Instance.m_instances.Remove(ev);
                }
            }
        }

        return false;
    }

	public static bool	Unregister(EventDispatcher target)
    {
        // Returns false without searching when there is no instance or the game has exited.
        if(instance != null && !Game.Exited) return instance.UnregisterInternal(target);
		return false;
	}

	void Update()
	{
		// Ignore all events if tutorial or something else needs user to finish it
		// before processing any clicks.
		if(!IgnoreEvents())
	    {
	        if (TouchReader.touchCount > 0 && TouchReader.touches != null)
	        {
		        float time = Time.time;
	            int touchCount = TouchReader.touchCount;
	            // Pointer over UGUI is handled by the event system
	            if (IsPointerOverGameObject)
	            {
	                // With the pointer over UGUI no touch is processed, so targets beneath get no
	                // events; their tracked state is kept, not cleared.
	                touchCount = 0;
	            }

	            for (int i = 0; i < touchCount; i++)
	            {
	                Touch touch = TouchReader.touches[i];
	                TouchDragPosition dragPosition = new TouchDragPosition(touch.position, time);
	                Camera usedCamera = null;
	                // The foremost target is resolved once per touch and compared against every
	                // cached target below.
	                EventDispatcher foremost = GetForemost(touch.position, out usedCamera);
	                bool startedInsideForemost = false;

	                int cacheCount = m_instances.Count;
	                for (int j = 0; j < cacheCount; j++)
	                {
	                    EventCache ev = m_instances[j];
	                    bool startedInside = ev.touchIdsWhichStartedInsideGameObject.Contains(touch.fingerId);
	                    bool hoversInside = ev.touchIdsWhichHoverInsideGameObject.Contains(touch.fingerId);
	                    bool isForemost = ev.dispatcher == foremost;
	                    bool clickable = ev.dispatcher.IsClickable();
	                    bool draggable = ev.dispatcher.IsDraggingEnabled();

	                    TouchDrag drag = null;
	                    // Drag state is looked up only for targets with dragging enabled.
	                    if (draggable && ev.touchDrags.ContainsKey(touch.fingerId))
	                    {
	                        drag = ev.touchDrags[touch.fingerId];
	                    }

	                    if (isForemost)
	                    {
	                        startedInsideForemost = startedInside;
	                        ev.lastUsedCamera = usedCamera;
	                        // Written back because ev is a struct copy; the id lists and drag map
	                        // are shared and need no write-back.
	                        m_instances[j] = ev;
	                    }

	                    // On release, the foremost target loses hover. If the press began there,
	                    // it gets an up, then a click unless a drag passed its threshold, then an
	                    // exit. Other clickable targets where the press began get only an up, so
	                    // releasing elsewhere never clicks.
	                    if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
	                    {
	                        if (isForemost)
	                        {
	                            if (hoversInside)
	                            {
	                                ev.touchIdsWhichHoverInsideGameObject.Remove(touch.fingerId);
	                            }

	                            if (startedInside)
	                            {
	                                ev.touchIdsWhichStartedInsideGameObject.Remove(touch.fingerId);
	                                if (clickable)
	                                {
	                                    ev.dispatcher.NotifyMouseUp(touch, ev.lastUsedCamera);
	                                    // Press, move 3 px with threshold 10, release: no sample
	                                    // was queued, IsDragged is false, and the click fires.
	                                    if (drag == null || !drag.IsDragged())
	                                    {
	                                        ev.dispatcher.NotifyMouseClicked(touch, ev.lastUsedCamera);
	                                    }
	                                }
	                            }

	                            // Exit is sent to the foremost target on release whether or not it
	                            // was recorded as hovering.
	                            ev.dispatcher.NotifyMouseExit(touch, startedInside, ev.lastUsedCamera);
	                        }
	                        else if (clickable)
	                        {
	                            if (startedInside)
	                            {
	                                ev.touchIdsWhichStartedInsideGameObject.Remove(touch.fingerId);
	                                ev.dispatcher.NotifyMouseUp(touch, ev.lastUsedCamera);
	                            }
	                        }

	                        // A drag that passed the threshold gets the release sample and a
	                        // drag-ended notification; the drag entry is removed either way.
	                        if (draggable && drag != null)
	                        {
	                            if (drag.isThresholdPassed)
	                            {
	                                drag.lastTouchDrags.Enqueue(dragPosition);
	                                ev.dispatcher.NotifyDragEnded(drag, ev.lastUsedCamera);
	                            }
	                            ev.touchDrags.Remove(touch.fingerId);
	                        }
	                    }
	                    else if (touch.phase != TouchPhase.Stationary)
	                    {
	                        if (isForemost)
	                        {
	                            // Enter is sent only on the first frame the id hovers, over on
	                            // every non-stationary frame.
	                            if (!hoversInside)
	                            {
	                                ev.touchIdsWhichHoverInsideGameObject.Add(touch.fingerId);
	                                ev.dispatcher.NotifyMouseEnter(touch, startedInside, ev.lastUsedCamera);
	                            }

	                            ev.dispatcher.NotifyMouseOver(touch, startedInside, ev.lastUsedCamera);

	                            // The id is recorded even when the target is not clickable; mouse
	                            // down needs clickable, and a new drag record needs dragging
	                            // enabled.
	                            if (touch.phase == TouchPhase.Began && !startedInside)
	                            {
	                                ev.touchIdsWhichStartedInsideGameObject.Add(touch.fingerId);
	                                if (clickable)
	                                {
	                                    ev.dispatcher.NotifyMouseDown(touch, ev.lastUsedCamera);
	                                }

	                                if (draggable && drag == null)
	                                {
	                                    drag = new TouchDrag(touch.fingerId, dragPosition);
	                                    ev.touchDrags.Add(touch.fingerId, drag);
	                                }
	                            }
	                        }
	                        else if (hoversInside)
	                        {
	                            // A touch that moves off a hovered target clears the hover and
	                            // sends exit.
	                            ev.touchIdsWhichHoverInsideGameObject.Remove(touch.fingerId);
	                            ev.dispatcher.NotifyMouseExit(touch, startedInside, ev.lastUsedCamera);
	                        }

	                        // Drag progress runs for any target holding this finger's drag,
	                        // foremost or not, so a drag continues after the pointer leaves the
	                        // object.
	                        if (draggable && drag != null)
	                        {
	                            if (!drag.isThresholdPassed)
	                            {
	                                // No sample is queued until the threshold passes; the first
	                                // passing sample starts the drag and later ones are queued as
	                                // moves.
	                                if (drag.PassesThreshold(dragPosition.position, ev.dispatcher.DragThresholdDistance))
	                                {
	                                    drag.isThresholdPassed = true;
	                                    drag.lastTouchDrags.Enqueue(dragPosition);
	                                    ev.dispatcher.NotifyDragStarted(drag, ev.lastUsedCamera);
	                                }
	                            }
	                            else
	                            {
	                                drag.lastTouchDrags.Enqueue(dragPosition);
	                                ev.dispatcher.NotifyDragMove(drag, ev.lastUsedCamera);
	                            }
	                        }
	                    }
	                }

	                // The cursor is set per touch, so when TouchReader yields two touches in a
	                // frame the last one decides.
	                ChangeCursor(touch, foremost, startedInsideForemost);
	            }
	        }
	        else
	        {
	            // With no touch this frame, every target's press, hover and drag state is reset
	            // without notifications.
	            for (int i = 0; i < m_instances.Count; i++)
	            {
	                EventCache ev = m_instances[i];
	                ev.touchIdsWhichHoverInsideGameObject.Clear();
	                ev.touchIdsWhichStartedInsideGameObject.Clear();
	                ev.touchDrags.Clear();
	            }
	        }
        } else
        {
	        // Disabled inputs switch the cursor to NONE, which restores the system cursor.
	        MouseCursorManager.cursorType = MouseCursorManager.CursorType.NONE;
        }
    }

    static void ChangeCursor(Touch t, EventDispatcher foremostObject, bool startedInsideForemost)
    {
		// While a button is held, the highlighted click cursor needs a clickable foremost target
		// on which the press began. Otherwise the plain click cursor shows. With no button held, a
		// clickable foremost target gives the highlight cursor.
		if (t.mousePressed)
		{
		    if (foremostObject != null &&
		        foremostObject.IsClickable() &&
                startedInsideForemost != false
		    )
			{
				MouseCursorManager.cursorType = MouseCursorManager.CursorType.HIGHLIGHT_CLICK;
			} else
			{
				MouseCursorManager.cursorType = MouseCursorManager.CursorType.DEFAULT_CLICK;
			}
		} else
		{
		    if (foremostObject != null && foremostObject.IsClickable())
			{
				MouseCursorManager.cursorType = MouseCursorManager.CursorType.HIGHLIGHT;
			} else
			{
				MouseCursorManager.cursorType = MouseCursorManager.CursorType.DEFAULT;
			}
        }
    }

	// Instance equals would be also ok, target is ED after all.
	public bool IsPressed(EventDispatcher target)
	{
        // True while any finger id that pressed on the target is still held; the first cache entry
        // for the target decides.
        int cacheCount = m_instances.Count;
		for(int i = 0; i < cacheCount; i++)
		{
		    EventCache ev = m_instances[i];
			if (ev.dispatcher == target)
			{
				return ev.touchIdsWhichStartedInsideGameObject.Count > 0;
			}
		}

		return false;
	}
}
