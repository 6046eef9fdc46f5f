/*
 * Runs the onLongPress delegates once when a press is held for PressTime seconds without the
 * pointer moving more than 10 pixels.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIButtonLongPressEvent : MonoBehaviour {    
    private bool pressed = false;
    private float pressedTime = 0f;
    private Vector3 pressedPos = Vector3.zero;
    private const float CANCEL_MOVE_RANGE = 10f;
    public float PressTime = 1f;
    public List<EventDelegate> onLongPress = new List<EventDelegate>();

    /// <summary>
    /// This is the press event: a press starts the timer at the current pointer position, and a
    /// release clears pressed so nothing fires.
    /// </summary>
    private void OnPress(bool isPress)
    {
        pressed = isPress;
        pressedTime = RealTime.time;
        pressedPos = Input.mousePosition;
    }

    void Update()
    {
        if (pressed)
        {
            // Squared distances are compared, so a movement above 10 pixels cancels the press
            // until the next one starts.
            if ((Input.mousePosition - pressedPos).sqrMagnitude > CANCEL_MOVE_RANGE * CANCEL_MOVE_RANGE)
            {
                pressed = false;
                return;
            }
            else if (pressedTime + PressTime <= RealTime.time)
            {
                EventDelegate.Execute(onLongPress);
                // Clearing the flag makes the delegates fire only once per press.
                pressed = false;
            }
        }
    }
}
