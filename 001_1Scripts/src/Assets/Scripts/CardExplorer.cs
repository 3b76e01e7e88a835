/*
 * Sits on a table position with a trigger collider and keeps track of the card objects inside it.
 * Once a second it reports the highest card to the ReadingManager on the main camera. A face-up
 * card that has landed gets this position's text shown and written into the manager's slot;
 * otherwise the slot is cleared and the text faded. The position number comes from the object's
 * place in GameManager.Positions, so GameInitializer must have filled that list first.
 * GoToCardDescription and GoToTable open and close a full-description panel for the current top
 * card.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class CardExplorer : MonoBehaviour
{
    [SerializeField]
    List<GameObject> cardPositions;
    [SerializeField]
    Dictionary<CardName, List<string>> cardDescriptions;
    [SerializeField]
    Dictionary<CardName, List<string>> cardReadDescriptions;
    
    int thisCardPosition;
    
    Timer checkTopCardTimer;
    GameObject topCard;
    string topCardName;

    List<GameObject> collidingCards; //cards currently being colliding with the collider of the parent of this script

    [SerializeField]
    TextMeshProUGUI descriptionText;

    [SerializeField]
    TextMeshProUGUI fullDescriptionText;
    [SerializeField]
    Text fullDescriptionTitleText;
    [SerializeField]
    Image fullDescriptionCardImage;

    UI_Fader fader;

    ReadingManager readingManager;

    private void Awake()
    {
        // Positions returns the static list object itself, so it is filled by Start even if this
        // Awake ran first. The card dictionaries, however, are replaced by Initialize, so Start
        // reads them again.
        cardPositions = GameManager.Positions;
        cardDescriptions = CardDataUtility.CardDescriptions;
        cardReadDescriptions = CardDataUtility.CardReadDescriptions;
        
        collidingCards = new List<GameObject>();

        // Checks once a second instead of every frame; Update restarts the timer after each check.
        checkTopCardTimer = this.gameObject.AddComponent<Timer>();
        checkTopCardTimer.Duration = 1f;
        checkTopCardTimer.Run();

        fader = descriptionText.GetComponentInParent<UI_Fader>();
        readingManager = Camera.main.GetComponent<ReadingManager>();
    }

    private void Start()
    {
        cardDescriptions = CardDataUtility.CardDescriptions;
        cardReadDescriptions = CardDataUtility.CardReadDescriptions;
        
        thisCardPosition = FindThisPosition();
    }

    void Update()
    {
        if(checkTopCardTimer.Finished)
        {
            CheckTopCard();

            checkTopCardTimer.Run();
        }
    }

    void CheckTopCard() //find the highest card in collidingCards 
    {
        if (collidingCards.Count > 0)
        {
            //Based on BoxCollider assigned in inspector returns card with .y in transform.position
            topCard = collidingCards[0];
            // Keeps the first card with the largest world y, so on a tie the card earlier in the
            // list wins.
            for ( int i = 1; i < collidingCards.Count; i ++ )
            {
                if(collidingCards[i].transform.position.y > topCard.transform.position.y)
                {
                    topCard = collidingCards[i];
                }
            }     
        }
        else
        {
            //cleans up, however requires "none" text
            topCard = null;
            // Slots are zero-based, one below the 1-based position number: position 3 writes
            // PosStrings[2].
            readingManager.PosStrings[thisCardPosition - 1] = null;
            readingManager.CheckPositionsAreFilled();

            if (!fader.Faded)
            {
                fader.Fade();
            }
        }

        if (topCard != null)
        {
            // A y below 0.2 is treated as resting on the table. A card that is still falling or
            // being held is handled like a face-down one.
            if (topCard.GetComponent<CardFlip>().FacingUp() && topCard.transform.position.y < 0.2f) //card must be facing up and have landed
            {
                if (fader.Faded)
                {
                    fader.Fade();
                }

                // The object's name must match a CardName member. The title shown is that member's
                // Description attribute text, upper-cased.
                topCardName = ((CardName)(System.Enum.Parse(typeof(CardName), topCard.name))).GetDescription().ToUpper();

                // For position 3, this reads index 3 of the description list (the third position
                // text, after the full description at 0) and index 2 of the reading list.
                string descriptionString = cardDescriptions[(CardName) (System.Enum.Parse(typeof(CardName), topCard.name))][thisCardPosition];
                string readDescriptionString = cardReadDescriptions[(CardName)(System.Enum.Parse(typeof(CardName), topCard.name))][thisCardPosition - 1];

                //Set titles
                descriptionText.text = descriptionString;
                readingManager.TopCardNames[thisCardPosition - 1] = topCardName;
                readingManager.PosStrings[thisCardPosition - 1] = readDescriptionString;
                readingManager.CheckPositionsAreFilled();
            }
            else
            {
                // The slot is cleared only while the text is still showing, so a face-down card
                // does not clear it again every second.
                if (!fader.Faded)
                {
                    fader.Fade();
                    readingManager.PosStrings[thisCardPosition - 1] = null; //cleans up, however requires none text
                    readingManager.CheckPositionsAreFilled();
                }
            }
        }
        
    }

    private void OnTriggerEnter(Collider collision)
    {
        if (collision.gameObject.tag == "Card")
        {
            collidingCards.Add(collision.gameObject);
        }
    }

    private void OnTriggerExit(Collider collision)
    {
        if (collision.gameObject.tag == "Card")
        {
            collidingCards.Remove(collision.gameObject);
        }
    }

    /// <summary>
    /// The signature fits a TextMeshPro link callback, but the link arguments are ignored.
    /// </summary>
    public void LoadFullCardFromTMPLink(string linkID, string linkText, int linkIndex)
    {
        GoToCardDescription();
    }

    /// <summary>
    /// Needs a current top card. Index 0 is the full description, and the image is loaded from
    /// Resources at Sprites/UI_ followed by the card's object name.
    /// </summary>
    public void GoToCardDescription()
    {
        fullDescriptionText.transform.parent.gameObject.SetActive(true);
        fullDescriptionText.text = cardDescriptions[(CardName)(System.Enum.Parse(typeof(CardName), topCard.name))][0];
        fullDescriptionTitleText.text = topCardName;
        fullDescriptionCardImage.sprite = Resources.Load<Sprite>("Sprites/UI_" + topCard.name);
        Debug.Log("GotoCard clicked.");
    }

    public void GoToTable()
    {
        fullDescriptionText.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns 1 for the first entry in the list. A return of 0 means this object is not in the
    /// list, which would make the slot index -1.
    /// </summary>
    int FindThisPosition()
    {
        for(int i = 0; i < cardPositions.Count; i++)
        {
            if(cardPositions[i] == this.gameObject)
            {
                return cardPositions.IndexOf(cardPositions[i]) + 1; //positions count from 1, 0 is none
            }
        }

        return 0;
    }
}
