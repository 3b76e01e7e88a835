/*
 * Attaches a group of hidden components to characters when a card is played or the component is
 * used. The configured ComponentGroup acts as a template, and every target receives its own copy
 * in HiddenComponents. AppliesTo chooses the targets: all enemies, the given target or the main
 * player.
 */
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Model.Events;
using System;

namespace MINELIX.Tragic.Model.Component
{
    public class AddHiddenComponents : ICardPlayable,
        IUseableComponent
    {
        #region Properties
        public ComponentTrigger Trigger { get; set; }
        public TargetType AppliesTo { get; set; }
        /// <summary>
        /// The private setter means the group object cannot be swapped once the component has been
        /// constructed.
        /// </summary>
        public BasicComponentGroup ComponentGroup { get; private set; }
#endregion

#region Constructors
        public AddHiddenComponents()
        {
            ComponentGroup = new BasicComponentGroup();
            Trigger = ComponentTrigger.CardPlay;
            // Unlike the other add components, this one defaults to a single opponent.
            AppliesTo = TargetType.SingleOpponent;
        }

        public AddHiddenComponents(AddHiddenComponents other)
        {
            if(other==null)
            {
                 throw new ArgumentNullException("other");
            }
            // Copies the group through its copy constructor instead of sharing it.
            ComponentGroup = new BasicComponentGroup(other.ComponentGroup);
            Trigger = other.Trigger;
            AppliesTo = other.AppliesTo;
        }
#endregion
#region IComponent
        public IComponent MakeCopy()
        {
            return new AddHiddenComponents(this);
        }
#endregion

#region Methods
        private void CopyComponents(Character target)
        {
            // Makes a new group for each target, so targets never hold the same group instance.
            target.HiddenComponents.Add(new BasicComponentGroup(ComponentGroup));
        }

        public void PlayCard(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result)
        {
            // Any other AppliesTo value adds nothing.
            if(AppliesTo == TargetType.AllOpponents)
            {
                foreach(var enemy in encounter.Enemies)
                {
                    CopyComponents(enemy);
                }
            }
            else if(AppliesTo == TargetType.SingleOpponent)
            {
                CopyComponents(target);
            }
            else if(AppliesTo == TargetType.Self)
            {
                CopyComponents(GameData.GetInstance().MainPlayer);
            }
        }

        public GameEventResult Use(EnemyEncounter encounter, Character target)
        {
            var result = new PlayCardResult(encounter,null, target);
            PlayCard(encounter, null, target,result);
            return new GameEventResult(result);
        }
#endregion
    }
}
