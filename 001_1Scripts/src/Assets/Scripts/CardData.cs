/*
 * Loads card text from a CSV file in the streaming assets folder and exposes it as three
 * dictionaries. The constructor reads the first fourteen lines in a fixed order: names, full
 * description, four position texts, four reading texts and four bridge rows. It passes them to
 * three parsers that share one quote-aware splitting regex. Column i of every row belongs to the
 * card named in column i of the first row. Any failure while reading or parsing is logged and
 * swallowed, so the dictionaries may end up empty or only partly filled.
 */
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class CardData
{
    const string cardDataFileName = "CardValues2.csv";

    /// <summary>
    /// For each card, index 0 holds the full description and indices 1 to 4 hold the texts for
    /// table positions 1 to 4.
    /// </summary>
    Dictionary<CardName, List<string>> cardDescriptions = new Dictionary<CardName, List<string>>();
    /// <summary>
    /// For each card, indices 0 to 3 hold the reading texts for positions 1 to 4, so each index is
    /// one lower than in cardDescriptions.
    /// </summary>
    Dictionary<CardName, List<string>> cardReadDescriptions = new Dictionary<CardName, List<string>>();
    /// <summary>
    /// Keys are "bridge0" to "bridge3". Each value keeps every column of its row, including empty
    /// ones.
    /// </summary>
    Dictionary<string, string[]> bridges = new Dictionary<string, string[]>();

    /// <summary>
    /// Splits on a comma only when an even number of double quotes follows it, which means the
    /// comma is outside a quoted field. For example, a,"b,c",d gives a | "b,c" | d.
    /// </summary>
    Regex CSVParser = new Regex(",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");
    public Dictionary<CardName, List<string>> CardDescriptions
    {
        get { return cardDescriptions; }
    }

    public Dictionary<CardName, List<string>> CardReadDescriptions
    {
        get { return cardReadDescriptions; }
    }

    public Dictionary<string, string[]> Bridges
    {
        get { return bridges; }
    }

    public CardData()
    {
        StreamReader sr = null;

        try
        {
            sr = new StreamReader(Path.Combine(Application.streamingAssetsPath, cardDataFileName));

            // The row order is fixed. A missing row comes back as null, and the split below then
            // throws, which the catch logs.
            string nameString = sr.ReadLine();

            string descriptionString = sr.ReadLine();
            string pos1String = sr.ReadLine();
            string pos2String = sr.ReadLine();
            string pos3String = sr.ReadLine();
            string pos4String = sr.ReadLine();

            string pos1ReadString = sr.ReadLine();
            string pos2ReadString = sr.ReadLine();
            string pos3ReadString = sr.ReadLine();
            string pos4ReadString = sr.ReadLine();

            string bridge0String = sr.ReadLine();
            string bridge1String = sr.ReadLine();
            string bridge2String = sr.ReadLine();
            string bridge3String = sr.ReadLine();

            setCardDescriptions(nameString, descriptionString, pos1String, pos2String, pos3String, pos4String);
            setCardReadDescriptions(nameString, pos1ReadString, pos2ReadString, pos3ReadString, pos4ReadString);
            SetBridges(bridge0String, bridge1String, bridge2String, bridge3String);
        }
        catch (System.Exception ex)
        {
            // A missing file, an unknown card name, a row shorter than the name row or a repeated
            // name all end up here. They are only logged and not rethrown.
            Debug.Log(ex);
        }
        finally
        {
           // Closes the file whether or not parsing succeeded.
           if (sr != null) { sr.Close(); }
        }
    }

    void setCardDescriptions(string nameString, string descriptionString, string pos1String, string pos2String, string pos3String, string pos4String)
    {
        cardDescriptions.Clear();

        string[] nameArray = new string[0];
        string[] descriptionArray = new string[0];
        string[] pos1Array = new string[0];
        string[] pos2Array = new string[0];
        string[] pos3Array = new string[0];
        string[] pos4Array = new string[0];

        // The name row is split on every comma, so a card name cannot contain one. The other rows
        // use the quote-aware split.
        nameArray = nameString.Split(',');
        descriptionArray = CSVParser.Split(descriptionString);
        pos1Array = CSVParser.Split(pos1String);
        pos2Array = CSVParser.Split(pos2String);
        pos3Array = CSVParser.Split(pos3String);
        pos4Array = CSVParser.Split(pos4String);

        //clean up data, remove extra " marks
        for (int i = 0; i < nameArray.Length; i++)
        {
            // Empty name columns, such as one left by a trailing comma, are skipped. Every other
            // column needs a field at the same index in each row, or the index access throws.
            if (!string.IsNullOrEmpty(nameArray[i]))
            {
                // Strips the wrapping quotes and turns the CSV escape "" back into a single quote.
                // For example, "a ""b"" c" becomes a "b" c.
                descriptionArray[i] = descriptionArray[i].TrimStart('"').TrimEnd('"').Replace("\"\"", "\"");
                pos1Array[i] = pos1Array[i].TrimStart('"').TrimEnd('"').Replace("\"\"", "\"");
                pos2Array[i] = pos2Array[i].TrimStart('"').TrimEnd('"').Replace("\"\"", "\"");
                pos3Array[i] = pos3Array[i].TrimStart('"').TrimEnd('"').Replace("\"\"", "\"");
                pos4Array[i] = pos4Array[i].TrimStart('"').TrimEnd('"').Replace("\"\"", "\"");

                List<string> stringList = new List<string>();
                stringList.Add(descriptionArray[i]);
                stringList.Add(pos1Array[i]);
                stringList.Add(pos2Array[i]);
                stringList.Add(pos3Array[i]);
                stringList.Add(pos4Array[i]);

                // Enum.Parse throws if the name is not a CardName member, and Add throws on a
                // repeated name. Either one aborts the rest of the load.
                cardDescriptions.Add((CardName)System.Enum.Parse(typeof(CardName), nameArray[i]), stringList);
            }
        }
    }

    void setCardReadDescriptions(string nameString, string pos1ReadString, string pos2ReadString, string pos3ReadString, string pos4ReadString)
    {
        cardReadDescriptions.Clear();

        string[] nameArray = new string[0];
        string[] pos1Array = new string[0];
        string[] pos2Array = new string[0];
        string[] pos3Array = new string[0];
        string[] pos4Array = new string[0];

        nameArray = nameString.Split(',');
        pos1Array = CSVParser.Split(pos1ReadString);
        pos2Array = CSVParser.Split(pos2ReadString);
        pos3Array = CSVParser.Split(pos3ReadString);
        pos4Array = CSVParser.Split(pos4ReadString);

        //clean up data, remove extra " marks
        for (int i = 0; i < nameArray.Length; i++)
        {
            // Uses the same column rules as setCardDescriptions. There is no description row here,
            // so each list has four entries.
            if (!string.IsNullOrEmpty(nameArray[i]))
            {
                pos1Array[i] = pos1Array[i].TrimStart('"').TrimEnd('"').Replace("\"\"", "\"");
                pos2Array[i] = pos2Array[i].TrimStart('"').TrimEnd('"').Replace("\"\"", "\"");
                pos3Array[i] = pos3Array[i].TrimStart('"').TrimEnd('"').Replace("\"\"", "\"");
                pos4Array[i] = pos4Array[i].TrimStart('"').TrimEnd('"').Replace("\"\"", "\"");

                List<string> stringList = new List<string>();
                stringList.Add(pos1Array[i]);
                stringList.Add(pos2Array[i]);
                stringList.Add(pos3Array[i]);
                stringList.Add(pos4Array[i]);

                cardReadDescriptions.Add((CardName)System.Enum.Parse(typeof(CardName), nameArray[i]), stringList);
            }
        }
    }

    void SetBridges(string bridge0String, string bridge1String, string bridge2String, string bridge3String)
    {
        Debug.Log("Settings bridges");
        bridges.Clear();

        string[] bridge0Array = new string[0];
        string[] bridge1Array = new string[0];
        string[] bridge2Array = new string[0];
        string[] bridge3Array = new string[0];

        bridge0Array = CSVParser.Split(bridge0String);
        bridge1Array = CSVParser.Split(bridge1String);
        bridge2Array = CSVParser.Split(bridge2String);
        bridge3Array = CSVParser.Split(bridge3String);

        //clean up data, remove extra " marks
        for (int i = 0; i < bridge0Array.Length; i++)
        {
            // The bridge0 row decides which columns get cleaned. Where bridge0 is empty, that
            // column in the other three rows keeps its raw quotes. Those rows must also be at
            // least as long as bridge0.
            if (!string.IsNullOrEmpty(bridge0Array[i]))
            {
                bridge0Array[i] = bridge0Array[i].TrimStart('"').TrimEnd('"').Replace("\"\"", "\"");
                bridge1Array[i] = bridge1Array[i].TrimStart('"').TrimEnd('"').Replace("\"\"", "\"");
                bridge2Array[i] = bridge2Array[i].TrimStart('"').TrimEnd('"').Replace("\"\"", "\"");
                bridge3Array[i] = bridge3Array[i].TrimStart('"').TrimEnd('"').Replace("\"\"", "\"");
            }
        }

        // These fixed key strings are the names callers use to look rows up.
        bridges.Add("bridge0", bridge0Array);
        bridges.Add("bridge1", bridge1Array);
        bridges.Add("bridge2", bridge2Array);
        bridges.Add("bridge3", bridge3Array);
    }
}
