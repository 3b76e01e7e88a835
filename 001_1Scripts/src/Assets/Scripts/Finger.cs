/*
 * Moves a sphere to the point under the mouse on the plane y = 0 and uses it as a fingertip.
 * Holding the left button lets it touch the table. Pressing the middle button turns it into a
 * trigger that picks up the loose cards it meets, and while the button is held GatherCards keeps
 * them stacked face down under the cursor. On release, each gathered card glides to its nearest
 * table position and is marked loose again. The IsLoose flag on CardFlip is what keeps a card that
 * is already gathered from being collected a second time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Finger : MonoBehaviour
{
    Plane fingerPlane = new Plane(Vector3.up, new Vector3(0, 0, 0));
    LayerMask rayIgnoreLayer = 1;

    float fingerDistance;

    SphereCollider sphereCollider;

    RaycastHit[] raycastHits;
    List<GameObject> cardGatherList;
    Vector3 holdPositionTop;
    bool isTriggered;

    void Awake()
    {
        sphereCollider = gameObject.GetComponent<SphereCollider>();
        // Starts off, so the sphere does not push cards around while the cursor merely moves.
        sphereCollider.enabled = false;

        cardGatherList = new List<GameObject>();
    }

    void Update()
    {
        //Fire1 = Left Click
        if(Input.GetMouseButton(0) && !GameManager.IsPointerOverUIObject())
        {
            // Disabled first every frame, so it is on only in frames where the cursor ray hits an
            // object tagged Table.
            sphereCollider.enabled = false;

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);


            if (fingerPlane.Raycast(ray, out fingerDistance))
            {
                transform.position = ray.GetPoint(fingerDistance);
            }

            //Turn sphere collider on when over table, this collider will interact with triggers
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit) && hit.collider.gameObject.tag == "Table")
            {
                sphereCollider.enabled = true;
            }
        }

        if (Input.GetButtonDown("Fire3") && !GameManager.IsPointerOverUIObject()) //Middle Mouse Button, gather cards
        {
            // As a trigger, the sphere passes through cards and reports them to OnTriggerEnter
            // instead of pushing them.
            sphereCollider.enabled = true;
            sphereCollider.isTrigger = true;
        }

        if(Input.GetButton("Fire3") && !GameManager.IsPointerOverUIObject())
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);


            if (fingerPlane.Raycast(ray, out fingerDistance))
            {
                transform.position = ray.GetPoint(fingerDistance);
                GatherCards();
            }
        }

        if (Input.GetButtonUp("Fire3") && !GameManager.IsPointerOverUIObject())
        {
            sphereCollider.enabled = false;
            sphereCollider.isTrigger = false;

            // Each card goes to its own nearest slot, offset downward by its index: i = 0 lands
            // 0.08 above the slot and i = 3 lands 0.074 above, so later cards sit lower.
            for (int i = 0; i < cardGatherList.Count; i++) //set all loose lists in cardgather list to true
            {
                // Cards are moved only while the sphere overlaps a trigger, but IsLoose is reset
                // for every card either way.
                if (isTriggered)
                {
                    Transform target = cardGatherList[i].GetComponent<CardFlip>().GetClosestPosition(GameManager.Positions);
                    Debug.Log("target transform is: " + target);
                    Vector3 targetPos = target.position;
                    targetPos.y = targetPos.y + 0.08f - (i*0.002f);
                    cardGatherList[i].GetComponent<CardFlip>().StartCoroutine(cardGatherList[i].GetComponent<CardFlip>().MoveToPosition(cardGatherList[i].gameObject.transform, targetPos, 0.6f));
                }
                    cardGatherList[i].GetComponent<CardFlip>().IsLoose = true;
            }

            // Clearing the list lets the same cards be gathered again on the next press.
            cardGatherList.Clear();
            Debug.Log("Card Gather List has been cleared from Input.GetButtonUp(Fire3)");
        }
    }

    void GatherCards()
    {
        Debug.Log("should be dragging with middle click");
        //move cards in cardGatherList above deck
        //rotate them in the same way that is done when dragging a card
        Plane deckCenterPlanePoint = new Plane(Vector3.up, new Vector3(0, 0.2f, 0));
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        float distance;

        // The stack starts at height 0.2 under the cursor and each card sits 0.003 lower, so the
        // fourth card is at 0.191.
        if (deckCenterPlanePoint.Raycast(ray, out distance))
        {
            holdPositionTop = ray.GetPoint(distance);

            for (int i = 0; i < cardGatherList.Count; i++)
            {
                cardGatherList[i].transform.rotation = Quaternion.Euler(new Vector3(0, 0, 180));
                cardGatherList[i].transform.position = holdPositionTop;
                holdPositionTop.y = holdPositionTop.y - 0.003f;
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Card" && other.gameObject.GetComponent<CardFlip>().IsLoose) //checks if cards are loose before checking if there is a card trigger, adding to the gather list
        {
            isTriggered = true;

            // Casts from the camera through the touched card's screen point, so every card lying
            // under it along that line is collected too.
            Ray ray = Camera.main.ScreenPointToRay(Camera.main.WorldToScreenPoint(other.gameObject.transform.position));
            raycastHits = Physics.RaycastAll(ray);
            Debug.DrawRay(ray.origin, ray.direction * 10f);

            // Nearest hits come first, so the card closest to the camera is added first and placed
            // at the top of the stack.
            System.Array.Sort(raycastHits, ((x, y) => x.distance.CompareTo(y.distance)));

            Debug.Log(raycastHits[raycastHits.Length - 1].collider.gameObject.name);

            foreach (RaycastHit hit in raycastHits)
            {
                // Non-card hits are skipped and Contains prevents duplicates. Marking each card as
                // not loose stops its own trigger from starting the gather again.
                if (hit.collider.gameObject.tag == "Card" && !cardGatherList.Contains(hit.collider.gameObject))
                {
                    hit.collider.gameObject.GetComponent<CardFlip>().IsLoose = false;
                    cardGatherList.Add(hit.collider.gameObject);
                    Debug.Log("card found, gather list count =  " + cardGatherList.Count + "...top card = " + cardGatherList[0].name);
                }
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // isTriggered tracks whether the sphere overlaps a trigger collider; OnTriggerStay sets it
        // again on every physics step.
        if(other.isTrigger) 
        {
            isTriggered = false;
        }

        if (!Input.GetButton("Fire3")) //if middle button is not pushed it is safe to disable the sphere collider and trigger
        {
            sphereCollider.enabled = false;
            sphereCollider.isTrigger = false;
        }

        // A card the sphere leaves becomes loose again, even if it is still in cardGatherList.
        if (other.gameObject.tag == "Card" && !other.gameObject.GetComponent<CardFlip>().IsLoose)
        {
            other.gameObject.GetComponent<CardFlip>().IsLoose = true;
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (other.isTrigger)
        {
            isTriggered = true;
        }
    }
}
