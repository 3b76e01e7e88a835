/*
 * Static registry of table position objects found by the "Pos" tag, plus a check for whether the
 * mouse is over a blocking UI element. Initialize must run once the positions exist in the scene.
 * CardExplorer, CardFlip and Finger all read the list it fills.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems; //Used to check if cursor is over UI elements

public static class GameManager
{
    //CastleWall is always first in the list
    [SerializeField]
    private static List<GameObject> positions = new List<GameObject>();

    public static List<GameObject> Positions 
    {
        get { return positions; }
    }


    public static void Initialize()
    {
        GameObject[] gos = GameObject.FindGameObjectsWithTag("Pos");
        foreach (GameObject go in gos)
        {
            AddPosition(go);
        }

        //alternative method, takes card at tower.z and push to front of list
        for(int i = 0; i < positions.Count; i ++)
        {
            // Each position with z >= 0 is moved to the front. With x-order A, B, C and only B at
            // z >= 0, the list becomes B, A, C.
            if(positions[i].transform.position.z >= 0) //z back or front
            {
                GameObject go = positions[i];
                positions.RemoveAt(i);
                positions.Insert(0, go);
            }
        }
    }

    public static void AddPosition(GameObject go)
    {
        if(positions.Count == 0)
        {
            positions.Insert(0, go);
            return;
        }

        int i = 0;
        // Insertion sort by ascending x. The new object goes before the first entry whose x is not
        // smaller, so on equal x it lands ahead of the existing entries.
        while(i < positions.Count && positions[i].transform.position.x < go.transform.position.x)
        {
            i++;
        }

        positions.Insert(i, go);
    }

    public static bool IsPointerOverUIObject()
    {
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);

        for(int i = 0; i < results.Count; i++)
        {
            // Only hits tagged UIBlocker count; other UI under the cursor does not stop card
            // input.
            if(results[i].gameObject.tag == "UIBlocker")
            {
                return true;
            }
        }
            return false;
    }
}
