/*
 * A value type describing one pointer contact: its id, its Unity touch phase, its screen position
 * and whether a mouse button was held, with a readable ToString for logging.
 */
using UnityEngine;

namespace QuateVia.input
{
    public struct Touch
    {
        public int fingerId;
        public TouchPhase phase;
        public Vector2 position;
        public bool mousePressed;

        public Touch(int id, TouchPhase phase, Vector2 position, bool mousePressed)
        {
            fingerId = id;
            this.phase = phase;
            this.position = position;
            this.mousePressed = mousePressed;
        }

        public override string ToString()
        {
            return "fingerId: " + fingerId.ToString() + ", phase: " + phase.ToString() + ", position: " + position.ToString() + ", mouse pressed: " + mousePressed;
        }
    }
}
