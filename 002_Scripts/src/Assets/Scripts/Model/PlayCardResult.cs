/*
 * Collects everything that results from playing one card: the target, attack and effect results, a
 * damage tracker per affected character, discard and draw requests, a card selection request,
 * triggered events and narrative lines. The constructor sets neutral defaults and prepares damage
 * trackers from the card's targeting, and later steps fill the lists and flags in.
 */
using System.Collections.Generic;
using System.Text;
using MINELIX.Tragic.Model.Events;

namespace MINELIX.Tragic.Model
{
    public class PlayCardResult
    {
        public Character Target { get; set; }
        public PlayerCard Card { get; set; }

        /// <summary>
        /// Keyed by character; the constructor fills it with one entry per enemy for cards that hit
        /// all opponents, with the single target otherwise, and leaves it empty when the card is
        /// null and there is no target.
        /// </summary>
        public Dictionary<Character, AttackResultDamage> DamageTrackers { get; private set; }
        public AttackResult AttackResult { get; set; }
        public EffectResult EffectResult { get; set; }

        public bool IsEffectAppliedToEnemy { get; set; }
        public bool IsEffectAppliedToPlayer { get; set; }

        public int DiscardsRequested { get; set; }
        public bool IsDiscardsRequestedFromDraw { get; set; }
        public bool IsCharacterSheetUpdateRequired { get; set; }

        public List<Card> DiscardsSelected { get; set; }
        public List<Card> CardsDrawn { get; set; }

        public bool IsCardSelectionRequested { get; set; }
        public string CardSelectionTitle { get; set; }
        public int MinimumCardsToChoose { get; set; }
        public int MaximumCardsToChoose { get; set; }
        public List<PlayerCard> CardsToChoose { get; set; }
        public List<PlayerCard> CardsChosen { get; set; }

        public TriggeredEventCollection TriggeredEvents { get; set; }

        public List<string> Narratives { get; private set; }

        /// <summary>
        /// Joins the narratives with line breaks and no trailing break; for example "A" and "B"
        /// give "A", a new line and "B", and no narratives give an empty string.
        /// </summary>
        public string NarrativeDescription {
            get
            {
                var narratives = new StringBuilder();
                foreach (var narrative in this.Narratives)
                {
                    if (narratives.Length > 0)
                    {
                        narratives.AppendLine();
                    }

                    narratives.Append(narrative);
                }

                return narratives.ToString();
            }
        }

        public PlayCardResult(EnemyEncounter encounter, PlayerCard card, Character target)
        {
            this.Card = card;
            this.Target = target;
            this.DiscardsRequested = 0;
            this.IsDiscardsRequestedFromDraw = false;
            this.IsCharacterSheetUpdateRequired = false;
            this.IsCardSelectionRequested = false;
            this.MinimumCardsToChoose = 0;
            // By default a selection, when one is requested, allows choosing between zero and one
            // card.
            this.MaximumCardsToChoose = 1;
            this.CardSelectionTitle = "Choose a Card";

            // All cards can have an attack result (even without relevant targeting attack).
            // Example: Berserker Thrall "Limited Attack"
            this.AttackResult = new AttackResult(card);

            // All cards can have an effect result (even without a relevant targeted effect).
            // Example: Berserker Thrall "Limited Attack"
            this.EffectResult = new EffectResult(card);
            this.DamageTrackers = new Dictionary<Character, AttackResultDamage>();
            this.Narratives = new List<string>();
            this.DiscardsSelected = new List<Card>();
            this.CardsDrawn = new List<Card>();
            this.TriggeredEvents = new TriggeredEventCollection();
            this.CardsToChoose = new List<PlayerCard>();
            this.CardsChosen = new List<PlayerCard>();

            // Set up damage tracking for each character that may receive damage.
            if ((card != null) && (card.Targets == TargetType.AllOpponents))
            {
                // Reads encounter.Enemies, so encounter must be non-null for cards that target all
                // opponents; the target argument is not tracked separately in this branch.
                foreach (var enemy in encounter.Enemies)
                {
                    this.DamageTrackers[enemy] = new AttackResultDamage(enemy);
                }
            }
            else if (target != null)
            {
                // Single-target cards, or a null card with a target, track only that character.
                this.DamageTrackers[target] = new AttackResultDamage(target);
            }
        }

        /// <summary>
        /// Lines are kept in the order added and show up in that order in NarrativeDescription.
        /// </summary>
        public void AddNarrative(string narrativeDescription)
        {
            this.Narratives.Add(narrativeDescription);
        }
    }
}
