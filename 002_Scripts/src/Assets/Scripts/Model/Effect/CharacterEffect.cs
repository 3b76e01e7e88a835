/*
 * Holds the data for a character effect and supports a template pattern. Templates are kept with
 * IsTemplate true, and CreateFromTemplate produces copies with IsTemplate false. The copy
 * constructor copies every field and builds a new LinkedEffects list holding the same IDs.
 */
using System;
using System.Collections.Generic;

using System.Linq;
namespace MINELIX.Tragic.Model.Effect
{
    public class CharacterEffect : ICharacterEffect
    {
        public CharacterEffectID ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public EffectDestructionType DestructionType { get; set; }
        public int ApplicationCount { get; set; }
        public bool IsStackable { get; set; }
        public bool IsHidden { get; set; }
        public bool IsDebuff { get; set; }
        public bool IsTemplate { get; set; }
        public List<CharacterEffectID> LinkedEffects { get; set; }

        /// <summary>
        /// Defaults: one application, removed at end of turn, stackable, visible, counted as a
        /// debuff and marked as a template.
        /// </summary>
        public CharacterEffect()
        {
            Name = "Default";
            ApplicationCount = 1;
            DestructionType = EffectDestructionType.EndOfTurn;            
            IsStackable = true;
            IsHidden = false;
            IsTemplate = true;
            IsDebuff = true;
            LinkedEffects=new List<CharacterEffectID>();
        }
        public CharacterEffect(CharacterEffectID id, string name, string description) : this()
        {
            ID = id;
            Name = name;
            Description = description;
            LinkedEffects = new List<CharacterEffectID>();
        }
        /// <summary>
        /// Calling this() first gives the copy its own empty LinkedEffects list, which the loop
        /// then fills, so adding to one list does not change the other.
        /// </summary>
        public CharacterEffect(CharacterEffect other) : this()
        {
            IsTemplate = other.IsTemplate;
            ID = other.ID;
            Name = other.Name;
            Description = other.Description;
            DestructionType = other.DestructionType;
            ApplicationCount = other.ApplicationCount;
            IsStackable = other.IsStackable;
            IsHidden = other.IsHidden;
            IsDebuff = other.IsDebuff;
            foreach(var linkedEffect in other.LinkedEffects)
                LinkedEffects.Add(linkedEffect);
        }
        public virtual CharacterEffect CreateFromTemplate()
        {
            // Only templates may create instances; calling this on an instance throws.
            if(!IsTemplate) throw new Exception("Tried to create a character effect instance from a non-template effect");
            return new CharacterEffect(this) { IsTemplate = false };
        }

    }
}
