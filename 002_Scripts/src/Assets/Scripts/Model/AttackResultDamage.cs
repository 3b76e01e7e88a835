/*
 * Accumulates blocked and taken damage for one target, split into physical and arcane, plus
 * healing and added attacks, and derives the totals from the four damage counters. Narratives
 * collects the lines told about the target; FinalizeNarrativeResponse keeps one summary line in
 * that list, updating it in place after each hit. Add merges another tracker's counters, and
 * TargetID keeps the target identifiable in JSON since Target itself is not serialized.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MINELIX.Tragic.Model
{
    /// <summary>
    /// Tracks the damage dealt to one character: what its defense blocked and what it took.
    /// </summary>
    public class AttackResultDamage
    {
        // The summary line last written by FinalizeNarrativeResponse.
        private string summary;

        [JsonIgnore]
        public Character Target { get; set; }
        /// <summary>
        /// Taken from the target when built with one; null for a null target.
        /// </summary>
        public string TargetID { get; set; }
        public int PhysicalDamageBlocked { get; set; }
        public int PhysicalDamageTaken { get; set; }
        public int ArcaneDamageBlocked { get; set; }
        public int ArcaneDamageTaken { get; set; }
        public int AttacksAdded { get; set; }
        public int TotalHealed { get; set; }
        public bool IsFatal { get; set; }
        public List<string> Narratives { get; private set; }

        public int TotalPhysicalDamage { get { return PhysicalDamageBlocked + PhysicalDamageTaken; } }
        public int TotalArcaneDamage { get { return ArcaneDamageBlocked + ArcaneDamageTaken; } }
        public int TotalBlocked { get { return PhysicalDamageBlocked + ArcaneDamageBlocked; } }
        public int TotalDamageTaken { get { return PhysicalDamageTaken + ArcaneDamageTaken; } }
        /// <summary>
        /// Example: 3 physical blocked, 5 physical taken and 2 arcane taken give TotalBlocked 3,
        /// TotalDamageTaken 7 and TotalDamage 10.
        /// </summary>
        public int TotalDamage { get { return TotalBlocked + TotalDamageTaken; } }

        public AttackResultDamage()
        {
            Narratives = new List<string>();
        }

        public AttackResultDamage(Character target)
            : this()
        {
            Target = target;
            TargetID = target?.ID;
        }

        public void AddNarrative(string narrative)
        {
            Narratives.Add(narrative);
        }

        /// <summary>
        /// Writes the line telling the damage so far, replacing the one written after the previous hit.
        /// </summary>
        public void FinalizeNarrativeResponse()
        {
            string text;
            if (Target is PlayerCharacter)
            {
                // Example for the player: 4 blocked and 6 taken reads "You take 6 damage, your
                // defense blocking 4."; 4 blocked and none taken reads "Your defense blocks all 4
                // damage."
                text = TotalDamageTaken == 0
                    ? $"Your defense blocks all {TotalBlocked} damage."
                    : $"You take {TotalDamageTaken} damage{(TotalBlocked > 0 ? $", your defense blocking {TotalBlocked}" : string.Empty)}.";
            }
            else
            {
                text = $"You deal {TotalDamageTaken} damage to the {Target?.Name}"
                    + (TotalBlocked > 0 ? $", its defense blocking {TotalBlocked}" : string.Empty)
                    + (IsFatal ? ", killing it." : ".");
            }

            // The previous summary is found by its text; if that line is no longer in the list,
            // the new one is appended instead.
            int index = summary == null ? -1 : Narratives.IndexOf(summary);
            if (index >= 0)
            {
                Narratives[index] = text;
            }
            else
            {
                Narratives.Add(text);
            }

            summary = text;
        }

        /// <summary>
        /// Adds the amounts of another tracker into this one.
        /// </summary>
        public void Add(AttackResultDamage other)
        {
            PhysicalDamageBlocked += other.PhysicalDamageBlocked;
            PhysicalDamageTaken += other.PhysicalDamageTaken;
            ArcaneDamageBlocked += other.ArcaneDamageBlocked;
            ArcaneDamageTaken += other.ArcaneDamageTaken;
            AttacksAdded += other.AttacksAdded;
            TotalHealed += other.TotalHealed;
            // The merged tracker is fatal once either tracker is.
            IsFatal |= other.IsFatal;
        }
    }
}
