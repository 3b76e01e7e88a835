using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ReadingManager : MonoBehaviour     //on the main camera, puts the four positions' readings together
{
    /// <summary>
    /// Sizes both arrays. CardExplorer writes at index position - 1, so positions run from 1 to 4.
    /// </summary>
    const int positionCount = 4;

    [SerializeField]
    TextMeshProUGUI readingText;

    string[] topCardNames = new string[positionCount];
    string[] posStrings = new string[positionCount];

    public string[] TopCardNames
    {
        get { return topCardNames; }
    }

    public string[] PosStrings
    {
        get { return posStrings; }
    }

    //shows the whole reading once every position holds a card's reading, hides it otherwise
    public void CheckPositionsAreFilled()
    {
        for (int i = 0; i < positionCount; i++)
        {
            // Null and empty both count as unfilled.
            if (string.IsNullOrEmpty(posStrings[i]))
            {
                readingText.gameObject.SetActive(false);
                return;
            }
        }

        //bridge0 opens the reading, bridge1..3 join each position to the one before it
        string reading = "";
        for (int i = 0; i < positionCount; i++)
        {
            // For example: bridge0 phrase, position 1 text, bridge1 phrase, position 2 text, and
            // so on. Trim drops the trailing space.
            reading += PickBridge("bridge" + i) + posStrings[i] + " ";
        }

        readingText.text = reading.Trim();
        readingText.gameObject.SetActive(true);
    }

    string PickBridge(string key) //each bridge row holds alternative phrases, one is picked at random
    {
        List<string> phrases = new List<string>();
        foreach (string phrase in CardDataUtility.Bridges[key])
        {
            if (!string.IsNullOrEmpty(phrase))
            {
                phrases.Add(phrase);
            }
        }

        // Random.Range with ints excludes the max, so any index from 0 to Count - 1 can be picked.
        // With no usable phrase, the text follows without a bridge.
        return phrases.Count == 0 ? "" : phrases[Random.Range(0, phrases.Count)] + " ";
    }
}
