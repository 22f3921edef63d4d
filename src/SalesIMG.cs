/*
 * Tells taps apart on a UI image. A press within half a second of the previous one counts as a
 * double tap, and holding for 60 frames without moving counts as a long press. A double tap, when
 * HTTPManager.salesState is false, copies this image's sprite into SalesBox and swaps which sale
 * buttons are shown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SalesIMG : MonoBehaviour,IPointerDownHandler,IPointerUpHandler,IPointerMoveHandler
{
    bool pressKey;
    bool lastPress;
    int pressCount;
    public void OnPointerDown(PointerEventData eventData)
    {
        pressKey = true;
        // Either branch leaves one CheckPressDown pending 0.5 s from now, so lastPress stays true
        // only within half a second of the latest press. Example: presses at 0 s and 0.3 s make a
        // double tap, while 0 s and 0.7 s do not.
        if (!IsInvoking("CheckPressDown"))
        {
            Invoke("CheckPressDown", 0.5f);
        }
        else
        {
            CancelInvoke("CheckPressDown");
            Invoke("CheckPressDown", 0.5f);
        }

        if (lastPress)
        {
            Debug.Log("双击");
            if (!HTTPManager.salesState)
            {
                HTTPManager.SalesImgName = gameObject.name;
                GameObject.Find("SalesBox").GetComponent<Image>().sprite = GetComponent<Image>().sprite;
                // Buttons are shown and hidden by scale: 2.4 shows them and zero hides them.
                GameObject.Find("QueRenShouMaiBtn").transform.localScale = new Vector3(2.4f, 2.4f, 2.4f);
                GameObject.Find("QuXiaoShouMaiBtn").transform.localScale = new Vector3(2.4f, 2.4f, 2.4f);
                GameObject.Find("XiaJiaBtn").transform.localScale = Vector3.zero;
            }
        }
        lastPress = true;
    }

    public void OnPointerMove(PointerEventData eventData)
    {
        pressKey = false;
        pressCount = 0;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        pressKey = false;
    }

    void CheckPressDown()
    {
        lastPress = false;
    }

    void Start()
    {
    }
    void Update()
    {
        if (pressKey)
        {
            pressCount++;
            // The hold is counted in frames, so its length in seconds depends on frame rate.
            // Moving resets the count, while lifting the pointer only stops it.
            if (pressCount == 60)//大概延续60帧
            {
                pressCount = 0;
                pressKey = false;
                print("长按 ");
            }
        }
    }
}
