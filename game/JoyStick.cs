/*
 * Turns a touch on the left third of the screen into a floating joystick. The touch that begins
 * there places the base, and its moves push the stick within a fixed radius. The normalized offset
 * is smoothed into the static deltaPos. Lifting that finger hides the canvas and returns the input
 * to zero.
 */
using UnityEngine;

public class JoyStick : MonoBehaviour
{
    private Canvas canvas;
    private RectTransform canvasRt;
    public RectTransform baseRt;
    public RectTransform stickRt;

    private Vector2 basePos;
    private Vector2 stickPos;
    private Vector2 rawDeltaPos;
    public static Vector2 deltaPos;

    /// <summary>
    /// The width is read once, at Start, so later changes to the resolution do not move the
    /// left-third touch zone.
    /// </summary>
    private int w;

    private int moveFingerId = -1;

    /// <summary>
    /// A fraction of screen width, turned into pixels at Start: 0.15 on a 1920-wide screen gives
    /// 288.
    /// </summary>
    public float stickRange = 0.15f;

    private void Start()
    {
        canvas = GetComponent<Canvas>();
        canvasRt = GetComponent<RectTransform>();
        w = Screen.width;
        stickRange *= Screen.width;
    }

    private void Update()
    {
        for (int i = 0; i < Input.touches.Length; i++)
        {
            Touch _touch = Input.touches[i];
            if (_touch.phase == TouchPhase.Began)
            {
                // This is integer division, so on a 1920-wide screen the zone ends at x 640. Any
                // new touch there takes the stick over from the previous finger.
                if (_touch.position.x < w / 3)
                {
                    canvas.enabled = true;
                    basePos = _touch.position;
                    stickPos = _touch.position;
                    Vector2 localTouchPos;
                    if (RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRt, basePos, null, out localTouchPos))
                    {
                        baseRt.localPosition = localTouchPos;
                    }
                    moveFingerId = _touch.fingerId;
                }
            }
            else if (_touch.phase == TouchPhase.Moved || _touch.phase == TouchPhase.Stationary)
            {
                if (_touch.fingerId == moveFingerId)
                {
                    stickPos = _touch.position;
                    stickPos = basePos + Vector2.ClampMagnitude(_touch.position - basePos, stickRange);
                    // With the base at (100,100), a touch at (500,100) and a range of 288, the
                    // stick sits at (388,100) and the raw delta is (1,0); its length never exceeds
                    // 1.
                    rawDeltaPos = (stickPos - basePos) / stickRange;

                    Vector2 localTouchPos;
                    if (RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRt, stickPos, null, out localTouchPos))
                    {
                        stickRt.localPosition = localTouchPos;
                    }

                }
            }
            else if (_touch.phase == TouchPhase.Ended || _touch.phase == TouchPhase.Canceled)
            {
                if (_touch.fingerId == moveFingerId)
                {
                    canvas.enabled = false;
                    rawDeltaPos = Vector2.zero;
                    moveFingerId = -1;
                }
            }
        }
        // Runs every frame, so deltaPos eases toward zero after release rather than jumping.
        deltaPos = Vector2.Lerp(deltaPos, rawDeltaPos, Time.deltaTime * 18);
    }
}
