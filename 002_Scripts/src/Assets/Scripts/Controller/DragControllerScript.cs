using MINELIX.Tragic.Scripts;
using UnityEngine;
using UnityEngine.UI;

namespace MINELIX.Tragic.Controller
{
    public class DragControllerScript : MonoBehaviour
    {
        public Canvas dragCanvas;
        public DragTriangleScript dragTriangle;
        public Transform CurrentDragItem { get; private set; } = null;
        /// <summary>
        /// World position taken once in StartDrag and kept as the triangle's fixed end.
        /// </summary>
        private Vector3 DragOrigin { get; set; }

        public bool IsDragOccurring => CurrentDragItem != null;

        /// <summary>
        /// dragItem must carry a RectTransform, because its position is read without a check.
        /// </summary>
        public void StartDrag(Transform dragItem)
        {
            CurrentDragItem = dragItem; // Store reference to currently dragged item
            // Disable raycastTarget to prevent blocking the drop target
            Image imageComponent = dragItem.GetComponent<Image>();
            if (imageComponent != null) {
                imageComponent.raycastTarget = false;
            }
            // Get RectTransform of the dragged item
            RectTransform itemRectTransform = dragItem.GetComponent<RectTransform>();
            // Get starting position of the dragged item
            DragOrigin = itemRectTransform.position;
            // Show the Drag Triangle if it is hidden
            dragTriangle.gameObject.SetActive(true);
        }

        /// <summary>
        /// Call only between StartDrag and EndDrag, since the triangle runs from DragOrigin to the
        /// item's current position.
        /// </summary>
        public void OnDrag()
        {
            // Update the position of the triangle between the original position and the current position of the cursor
            dragTriangle.UpdateTriangle(DragOrigin, CurrentDragItem);
        }


        public void EndDrag()
        {
            // EndDrag may be called with no drag in progress; the triangle is still hidden.
            if (CurrentDragItem != null)
            {
                // Enable raycastTarget again
                Image itemImage = CurrentDragItem.GetComponent<Image>();
                if (itemImage != null)
                {
                    itemImage.raycastTarget = true;
                }
                CurrentDragItem = null;
            }

            // Hide the Drag Triangle when the drag ends
            dragTriangle.gameObject.SetActive(false);
        }

        void Start()
        {
        }

        void Update()
        {
        }
    }
}
