/*
 * Holds what an event awarded: two currency counts, plus lists of items and cards.
 */
using System.Collections.Generic;

namespace MINELIX.Tragic.Model.Events
{
    public class GameEventRewards
    {
        #region Properties 
        public int CurrencyAwarded { get; set; }
        public int CurrencyReceived { get; set; }
        public List<Item> ItemsAwarded { get; set; }
        public List<PlayerCard> CardsAwarded { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Starts both lists empty so callers can add to them without null checks.
        /// </summary>
        public GameEventRewards()
        {
            this.ItemsAwarded = new List<Item>();
            this.CardsAwarded = new List<PlayerCard>();
        }
        #endregion
    }
}
