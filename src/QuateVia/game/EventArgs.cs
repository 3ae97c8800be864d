/*
 * Declares plain data classes for game events. Each one carries the sending object and a camera;
 * mouse events add a screen position and press flags, and drag events add a start position and
 * timing. Most subclasses add no fields and differ only by type. The drag-ended type derives from
 * the drag-update type, so it also carries dragSpeed.
 */
using UnityEngine;

namespace QuateVia.game 
{
	public class BaseEvent
	{
		public GameObject sender = null;

		public Camera camera = null;
	}

	public class UGUIButtonPressedEvent : BaseEvent
	{
		
	}

	public class MouseEvent : BaseEvent
	{
		public Vector2 position;

		public bool isPressed;
		public bool isStartingPress;
	}

	public class MouseDownEvent : MouseEvent
	{
		
	}

	public class MouseUpEvent : MouseEvent
	{
		
	}

	public class MouseClickedEvent : MouseEvent
	{
		
	}

	public class MouseDragEvent : MouseEvent
	{
		public Vector2 dragStartPosition;
		public float dragStartTime;
		public float dragCurrentTime;
	}

	public class MouseDragStartedEvent : MouseDragEvent
	{
		
	}

	public class MouseDragEndedEvent : MouseDragUpdateEvent
	{
	}

	public class MouseDragUpdateEvent : MouseDragEvent
	{
		public Vector2 dragSpeed;
	}

	public class MouseEnterEvent : MouseEvent
	{
		
	}

	public class MouseExitEvent : MouseEvent
	{
		
	}

	public class MouseStayEvent : MouseEvent
	{
		
	}

	public class SetClickableEvent : BaseEvent
	{
	}

	public class ItemEvent : BaseEvent
	{
	}

	public class ItemAppearEvent : ItemEvent
	{
		
	}

	public class TimedEvent : BaseEvent 
	{
		
	}

	public class NeverEvent : BaseEvent
	{
		
	}

}
