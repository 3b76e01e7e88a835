using System.ComponentModel;

public enum CardName      //the cards' GameObject names and the CSV's name row parse to these; the descriptions are the display names
{
    /// <summary>
    /// A new card needs a member here plus its description rows and a Sprites/UI_ sprite.
    /// </summary>
    [Description("The Fool")]
    TheFool,
    [Description("The Magician")]
    TheMagician,
    [Description("The High Priestess")]
    TheHighPriestess,
    [Description("The Empress")]
    TheEmpress,
    [Description("The Emperor")]
    TheEmperor,
    [Description("The Tower")]
    TheTower
}
