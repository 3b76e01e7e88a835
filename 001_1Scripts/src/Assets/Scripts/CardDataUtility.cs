/*
 * Static holder for a single CardData load. Initialize builds it and copies out its three
 * dictionary references, which stay null until Initialize runs; calling it again rereads the file
 * and replaces them.
 */
using System.Collections.Generic;
using UnityEngine;

public static class CardDataUtility
{
    static CardData cardData;

    static Dictionary<CardName, List<string>> cardDescriptions;
    static Dictionary<CardName, List<string>> cardReadDescriptions;
    static Dictionary<string, string[]> bridges;

    public static void Initialize()
    {
        cardData = new CardData();

        // These are the same dictionary objects, not copies, so a change through either reference
        // shows up in both.
        cardDescriptions = cardData.CardDescriptions;
        cardReadDescriptions = cardData.CardReadDescriptions;
        bridges = cardData.Bridges;
    }

    public static Dictionary<CardName, List<string>> CardDescriptions
    {
        get { return cardDescriptions; }
    }

    public static Dictionary<CardName, List<string>> CardReadDescriptions
    {
        get { return cardReadDescriptions; }
    }

    public static Dictionary<string, string[]> Bridges
    {
        get { return bridges; }
    }
}
