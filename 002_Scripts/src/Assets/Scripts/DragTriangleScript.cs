using UnityEngine;

namespace MINELIX.Tragic.Scripts
{
    /// <summary>
    /// The triangle shown while a card is dragged: its base sits on the dragged card's origin, as wide as the card,
    /// and its tip points at the pointer.
    /// </summary>
    public class DragTriangleScript : MonoBehaviour
    {
        public void UpdateTriangle(Vector3 origin, Transform dragItem)
        {
            RectTransform triangle = GetComponent<RectTransform>();
            Vector3 direction = Input.mousePosition - origin;
            float width = dragItem.GetComponent<RectTransform>().rect.width;

            triangle.position = origin;
            // The height is the distance from the origin to the pointer, so the tip lands on the
            // pointer.
            triangle.sizeDelta = new Vector2(width, direction.magnitude);
            // Atan2 measures from the x axis, but the triangle's height runs along its local y
            // axis, hence the -90 degrees.
            triangle.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f);
        }
    }
}
