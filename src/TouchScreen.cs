/*
 * Moves and scales this object from touch input: one finger drags it and two fingers pinch-scale
 * it. The pinch path keeps the touches from the last accepted step in fields and compares each
 * frame against them.
 */
using UnityEngine;
using UnityEngine.UI;

public class TouchScreen : MonoBehaviour
{
    //第一点++++++
    private Touch oldTouch1;

    //第二点++++++
    private Touch oldTouch2;

    //第一点----
    private Touch newTouch1;

    //第二点----
    private Touch newTouch2;


    private void Start()
    {
    }

    private void Update()
    {
        if (Input.touchCount > 0)
        {
            if (Input.touchCount == 1)
            {
                Touch touch = Input.GetTouch(0);
                if (touch.phase == TouchPhase.Moved)
                {
                    // Dragging pauses while HTTPManager.lockImage is set; pinch scaling does not
                    // check it.
                    if (!HTTPManager.lockImage)
                    {
                        // The object moves by 0.6 of the finger's screen-space delta, applied as
                        // world units.
                        Vector2 tempVector = touch.deltaPosition;
                        //平移操作
                        transform.Translate(new Vector3(tempVector.x * 0.6f, tempVector.y * 0.6f, 0), Space.World);
                    }
                }
            }

            // With more than two fingers, only touches 0 and 1 are used.
            if (Input.touchCount >= 2)//手指处于触摸时,增加到了两个，一般用于缩放模型大小的操作.
            {
                //第一个触点,就是当前最新的触点
                newTouch1 = Input.GetTouch(0);
                //第二个触点
                newTouch2 = Input.GetTouch(1);
                //如果第二个点开始触摸,
                if (newTouch2.phase == TouchPhase.Began)
                {
                    // A newly placed second finger resets the baseline to the current pair and
                    // skips scaling for this frame.
                    oldTouch2 = newTouch2;
                    oldTouch1 = newTouch1;
                    return;
                }

                //之前两个触摸点的间隔
                float width = Vector2.Distance(oldTouch1.position, oldTouch2.position);

                //当前间隔比之前间隔的差值，distanceDiff数值大于0时，可以认为两个手指是离开的状态，然后间距是增大的.
                float distanceDiff = Vector2.Distance(newTouch1.position, newTouch2.position) - width;
                // Below 3 pixels of change the baseline is kept, so a slow pinch builds up until
                // it passes the threshold.
                if (Mathf.Abs(distanceDiff) >= 3)
                {
                    Debug.Log(distanceDiff);
                    //缩放
                    float scaleRate = distanceDiff / 500;
                    // Example: spacing grows from 200 to 250, so distanceDiff is 50 and each axis
                    // gains 0.1.
                    var scale = transform.localScale;
                    Vector3 newScale = new Vector3(scale.x + scaleRate, scale.y + scaleRate, scale.z + scaleRate);
                    // Only x is range-checked, and a rejected scale still moves the baseline
                    // forward.
                    if (newScale.x > 0.5f && newScale.x < 3)
                    {
                        transform.localScale = newScale;
                    }

                    oldTouch1 = newTouch1;
                    oldTouch2 = newTouch2;
                }
            }
        }
    }
}
