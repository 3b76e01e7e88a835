/*
 * Snapshots a Character into serializable form and rebuilds it later. CharacterSave copies the
 * scalar stats and wraps each effect in a CharacterEffectSave, which keeps only the effect's ID
 * name and ApplicationCount. On restore, each effect is stamped again from its template in
 * data.CharacterEffectPool and given the saved count. CopyFieldsFromSave is protected and kept
 * apart from the virtual CreateFromSave, so an override can build a different Character and still
 * reuse the copy step.
 */
using System.Collections.Generic;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Effect;

namespace MINELIX.Tragic.IO.Save
{
    /// <summary>
    /// A tripple nest! Saving CharacterEffect!
    /// </summary>
    public class CharacterEffectSave
    {
        public CharacterEffectSave() 
        { 
        }

        public CharacterEffectSave(CharacterEffect effect) 
        {
            // Only the effect's name is stored. CreateFromSave turns it back into a
            // CharacterEffectID with Lookup, so that name must still resolve when the save is
            // loaded.
            this.ID = effect.ID.Name;
            this.ApplicationCount = effect.ApplicationCount;
        }

        public CharacterEffect CreateFromSave(GameData data) 
        {
            CharacterEffectID lookupID = CharacterEffectID.Lookup(ID);
            // The pool must hold this effect ID. The template supplies every other field, so only
            // ApplicationCount comes from the save. For example, a saved effect with count 3
            // becomes a fresh template copy whose ApplicationCount is set to 3.
            CharacterEffect retval = data.CharacterEffectPool[lookupID].CreateFromTemplate();
            retval.ApplicationCount = this.ApplicationCount;
            return retval;
        }

        // For serialization
        public string ID { get; set; }
        public int ApplicationCount { get; set; }
    }

    /// <summary>
    /// Describe a Characters for saving. Create is responsible for restoring
    /// </summary>
    public class CharacterSave
    {
        // Constructors
        public CharacterSave()
        { 
            // The list starts empty so that the copying constructor, which chains to this one, can
            // append effects straight away.
            Effects = new List<CharacterEffectSave>();
        } 

        public CharacterSave(Character character) : this()
        {
            this.ID = character.ID;
            this.Name = character.Name;
            this.NarrativeDescription = character.NarrativeDescription;
            this.HitPoints = character.HitPoints;
            this.MaxHitPoints = character.MaxHitPoints;
            this.PhysicalDefense = character.PhysicalDefense;
            this.ArcaneDefense = character.ArcaneDefense;
            this.IsTemplate = character.IsTemplate;

            // Clone the Effects too
            foreach (CharacterEffect effect in character.Effects.Values) 
            {
                Effects.Add(new CharacterEffectSave(effect));
            }
        }

        // Construction methods
        public virtual Character CreateFromSave(GameData data) 
        {
            Character retval = new Character();

            // Finish deserialization
            CopyFieldsFromSave(retval, data);

            return retval;
        }

        // Copy methods
        protected void CopyFieldsFromSave(Character character, GameData data) 
        {
            character.ID = ID;
            character.Name = Name;
            character.NarrativeDescription = NarrativeDescription;
            character.HitPoints = HitPoints;
            character.MaxHitPoints = MaxHitPoints;
            character.PhysicalDefense = PhysicalDefense;
            character.ArcaneDefense = ArcaneDefense;
            character.IsTemplate = IsTemplate;

            // -------------------- Create runtime (non-serializable) fields --------------------

            // Deserialize the effects
            character.Effects.Clear();
            // Because the effects dictionary was cleared just above, anything the Character
            // already held is dropped. The restored effects are exactly the saved ones, each keyed
            // by its own ID.
            foreach (CharacterEffectSave savedEffect in Effects) 
            {
                CharacterEffect effect = savedEffect.CreateFromSave(data);
                character.Effects[effect.ID] = effect;
            }
        }

        // For serialization
        public string ID { get; set; }
        public string Name { get; set; }
        public string NarrativeDescription { get; set; }
        public int HitPoints { get; set; }
        public int MaxHitPoints { get; set; }
        public int PhysicalDefense { get; set; }
        public int ArcaneDefense { get; set; }
        public bool IsTemplate { get; set; }        // True if this character is a template, needs to be stamped to be actually used
        public List<CharacterEffectSave> Effects { get; set; }

    }
}
