// A stand-in for the Unity engine: the EventSystem, pointer events and the UI raycast (UnityEngine.EventSystems).
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        /// <summary>
        /// Always null in this stub. In Unity it is the camera of the raycast that hit the pressed
        /// object, which is null only for an overlay canvas.
        /// </summary>
        public Camera pressEventCamera { get { return null; } }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        void OnEnable() { current = this; }

        void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }

        /// <summary>The active UI objects whose Graphic is a raycast target and whose screen rect holds the pointer,
        /// topmost (last drawn, i.e. last in hierarchy order) first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            List<GameObject> hits = new List<GameObject>();
            foreach (GameObject go in SceneRunner.Objects)
            {
                if (go.transform.parent == null)
                {
                    Collect(go, eventData.position, hits);
                }
            }
            // The order here is just the hierarchy order reversed. There is no sort by canvas
            // sorting order or graphic depth, and no CanvasGroup or mask check, unlike Unity's
            // raycasters.
            hits.Reverse();
            foreach (GameObject go in hits)
            {
                raycastResults.Add(new RaycastResult { gameObject = go });
            }
        }

        static void Collect(GameObject go, Vector2 position, List<GameObject> hits)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            Graphic graphic = go.GetComponent<Graphic>();
            if (graphic != null && graphic.enabled && graphic.raycastTarget && go.transform is RectTransform rt && rt.ScreenRect().Contains(position))
            {
                hits.Add(go);
            }
            foreach (Transform child in go.transform)
            {
                Collect(child.gameObject, position, hits);
            }
        }
    }
}
