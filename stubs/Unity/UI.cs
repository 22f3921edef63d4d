// Stand-in for Unity's UI (UnityEngine.UI), its event system (UnityEngine.EventSystems) and
// UnityEngine.Events. An Image is hit by a raycast inside a 100x100 rectangle, times its scale,
// around its position; later objects are drawn on top.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public float fillAmount = 1;
    }

    public class Text : MonoBehaviour { public string text = ""; }

    public class InputField : MonoBehaviour
    {
        public string text = "";
        public bool interactable = true;
    }

    public class Button : MonoBehaviour { public bool interactable = true; }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult { public GameObject gameObject; }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerMoveHandler { void OnPointerMove(PointerEventData eventData); }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current => FindObjectOfType<EventSystem>();

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            foreach (var g in Player.Scene().Where(g => g.GetComponent<UI.Image>() != null).Reverse())
            {
                Vector3 p = g.transform.position, s = g.transform.lossyScale;
                // Only the object's position and lossy scale count, against a fixed 100x100 box;
                // Unity tests the RectTransform's own rectangle and skips Images whose
                // raycastTarget is off.
                if (System.Math.Abs(eventData.position.x - p.x) < 50 * System.Math.Abs(s.x) && System.Math.Abs(eventData.position.y - p.y) < 50 * System.Math.Abs(s.y))
                    raycastResults.Add(new RaycastResult { gameObject = g });
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        event UnityAction<T0> listeners;
        public void AddListener(UnityAction<T0> call) => listeners += call;
        public void Invoke(T0 arg0) => listeners?.Invoke(arg0);
    }
}
