/*
 * Lets the player handle one physics card with the mouse. Right-click flips it with an upward
 * impulse and a spin, dragging carries it flat along a plane above the table, and releasing over
 * the table glides it to the nearest position slot. The trigger callbacks record whether the card
 * is over a trigger zone, which decides whether the glide happens. Finger reuses
 * GetClosestPosition, MoveToPosition and IsLoose for the cards it gathers.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class CardFlip : MonoBehaviour
{
    [SerializeField]
    float exposedParameterFloatTest;

    [SerializeField]
    float flipForce;
    [SerializeField]
    float flipTorque;

    BoxCollider boxCollider;
    [SerializeField]
    Rigidbody rb;
    
    RaycastHit hit;

    bool isInTrigger = true;

    bool isLoose = true;

    public bool IsLoose
    {
        get
        {
            return isLoose;
        }
        set
        {
            isLoose = value;
        }
    }

    void Start()
    {
        boxCollider = gameObject.GetComponent<BoxCollider>();
        rb = GetComponent<Rigidbody>();

        // Start replaces any values set in the Inspector for these fields.
        flipForce = 1.0f;
        flipTorque = 10.0f;
        exposedParameterFloatTest = 20.0f;
    }

    void Update()
    {
    }

    void OnMouseOver()
    {
        if (Input.GetButtonDown("Fire2")) //only if not clicking UI
        {
            if (!GameManager.IsPointerOverUIObject())
            {
                // An upward push with a small +x drift, plus a spin about the card's own z axis,
                // turns the card over.
                rb.AddForce(new Vector3(0.08f, 1, 0) * flipForce, ForceMode.Impulse);
                rb.AddRelativeTorque(0, 0, flipTorque, ForceMode.Impulse);
            }
        }
    }

    void OnMouseDrag()
    {
        // Dragged cards ride at height 0.33, above the 0.2 line CardExplorer uses to decide a card
        // has landed.
        Plane groundPlane = new Plane(Vector3.up, new Vector3(0, 0.33f, 0));
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        float distance;

        if (!GameManager.IsPointerOverUIObject())
        {
            if (groundPlane.Raycast(ray, out distance))
            {
                transform.position = ray.GetPoint(distance);

                if (FacingUp()) //pick up card so it is facing up, works for top and bottom cards
                {
                    // Snapping to 0 or 180 degrees about z keeps whichever face was up. Freezing
                    // rotation stops physics from tilting the card while it is held.
                    transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
                }
                else
                {
                    transform.rotation = Quaternion.Euler(new Vector3(0, 0, 180));
                }

                rb.constraints = RigidbodyConstraints.FreezeRotation;
            }
        }
    }

    private void OnMouseUp()
    {
        if (!GameManager.IsPointerOverUIObject())
        {
            rb.constraints = RigidbodyConstraints.None;

            // isInTrigger is set by the trigger callbacks below. A card released anywhere else
            // just falls under physics.
            if (isInTrigger) //only if cursor was over table when dropped
            {
                //Find closest position on table, move card to it
                Vector3 targetPos = GetClosestPosition(GameManager.Positions).position;
                // The card aims slightly above the slot point so it settles onto it.
                targetPos.y = targetPos.y + 0.03f;

                StartCoroutine(MoveToPosition(gameObject.transform, targetPos, 0.8f));
            }
        }
    }

    public Transform GetClosestPosition(List<GameObject> positions)
    {
        // Returns null for an empty list. On equal distances, the first position wins.
        Transform target = null;
        float closest = Mathf.Infinity;
        Vector3 pos = gameObject.transform.position;
        foreach(GameObject go in positions)
        {
            float distance = Vector3.Distance(pos, go.transform.position);

            if(distance < closest)
            {
                target = go.transform;
                closest = distance;
            }
        }

        return target;
    }

    public IEnumerator MoveToPosition(Transform transform, Vector3 position, float timeToMove)
    {
        Debug.Log("Ienumerator Started");
        // t grows by deltaTime/timeToMove each frame, about 1/48 per frame at 60 fps for 0.8 s.
        // Lerp clamps the overshoot on the last step, so the card ends exactly on the target.
        var currentPos = transform.position;
        var t = 0f;
        while (t < 1)
        {
            t += Time.deltaTime / timeToMove;
            transform.position = Vector3.Lerp(currentPos, position, t);
            yield return null;
        }
    }

    private void OnTriggerStay(Collider other) //Checks if card is on table during OnMouseDrag
    {
        // Any trigger collider counts here, not only the table's.
        if (other.isTrigger)
        {
            isInTrigger = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.isTrigger)
        {
            isInTrigger = false;
        }
    }

    public bool FacingUp()
    {
        // A card standing exactly on its edge (dot product 0) counts as face down.
        if (Vector3.Dot(this.gameObject.transform.up, Vector3.up) > 0) // >0 then this card is facing up, < 0 is down
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
