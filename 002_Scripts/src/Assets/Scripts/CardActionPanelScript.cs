/*
 * A drag begins only when no animation blocks and the card is playable, and IsDragging then gates
 * the other two handlers, so a drag refused at the start is ignored to its end. The drop checks
 * animation blocking, playability and the combat manager's target rule again, since these can
 * change while the pointer moves, then starts the card play as a coroutine. Whatever the outcome,
 * the drag visuals and every character highlight are cleared when the drag ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using MINELIX.Tragic.Controller;
using MINELIX.Tragic.Encounter;
using MINELIX.Tragic.Model;

namespace MINELIX.Tragic.Scripts
{
    /// <summary>
    /// Sits on a card panel of the player's hand in an encounter. Dragging the card shows the drag triangle and
    /// highlights the characters the card may target; dropping it on a valid target plays the card.
    /// Self and no-target cards need no enemy under the pointer.
    /// </summary>
    public class CardActionPanelScript : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public PlayerCard Card { get; set; }

        private GameData Data => GameData.GetInstance();
        private GameControllerScript GameController => GameControllerScript.GetInstance();
        private bool IsDragging { get; set; }

        public void OnBeginDrag(PointerEventData eventData)
        {
            GameControllerScript gameController = this.GameController;
            if (gameController.IsAnimationBlocking || !this.IsPlayable(gameController))
            {
                return;
            }

            this.IsDragging = true;
            gameController.dragController.StartDrag(this.transform);
            this.HighlightValidTargets(gameController.encounterController);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (this.IsDragging)
            {
                this.GameController.dragController.OnDrag();
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!this.IsDragging)
            {
                return;
            }
            this.IsDragging = false;

            GameControllerScript gameController = this.GameController;
            EncounterControllerScript encounterController = gameController.encounterController;

            GameObject dropObject = eventData.pointerCurrentRaycast.gameObject;
            // The raycast may hit a child element of the panel, so the panel is looked up through
            // the parents; no hit gives a null panel.
            CharacterPanelScript dropPanel = dropObject == null ? null : dropObject.GetComponentInParent<CharacterPanelScript>();
            Character target = this.ResolveTarget(dropPanel);

            if (!gameController.IsAnimationBlocking && this.IsPlayable(gameController)
                && encounterController.CombatManager.IsValidTargetForCard(this.Card, target))
            {
                // The play is a coroutine owned by the encounter controller, so it does not depend
                // on this panel staying active.
                encounterController.StartCoroutine(encounterController.PlayCardFromHand(this.Card, target));
            }

            // Runs even when the play was refused, so a bad drop just cancels the drag.
            gameController.dragController.EndDrag();
            encounterController.RemoveAllCharacterHighlights();
        }

        /// <summary>
        /// The character a drop on the given panel (null when no character panel is under the pointer) targets:
        /// a no-target card targets nobody, a self card the player, other cards the panel's character.
        /// </summary>
        private Character ResolveTarget(CharacterPanelScript dropPanel)
        {
            // No-target and self cards resolve before the panel is looked at, so dropping them
            // anywhere, even off every panel, still gives their target.
            if (this.Card.Targets == TargetType.NoTarget)
            {
                return null;
            }
            if (this.Card.Targets == TargetType.Self)
            {
                return this.Data.MainPlayer;
            }
            if (dropPanel == null)
            {
                return null;
            }
            // A panel with no Enemy is the main player's panel, so a drop there targets the
            // player; whether that target is allowed is left to IsValidTargetForCard.
            return dropPanel.Enemy != null ? (Character)dropPanel.Enemy : this.Data.MainPlayer;
        }

        private bool IsPlayable(GameControllerScript gameController)
        {
            EnemyEncounter encounter = this.Data.CurrentEnemyEncounter;
            // A card is playable only during the player's turn of a running encounter and when its
            // cost fits: cost 3 with 2 energy left fails.
            if (encounter == null || encounter.CurrentPhase != EnemyEncounterPhase.PlayerTurn || this.Card.EnergyCost > encounter.CurrentEnergy)
            {
                return false;
            }
            // In the tutorial, the tutorial controller can block card actions as well.
            return !(this.Data.GamePhase == MainGamePhase.InTutorial && gameController.tutorialController.IsCardActionBlocked());
        }

        private void HighlightValidTargets(EncounterControllerScript encounterController)
        {
            CombatManager combatManager = encounterController.CombatManager;
            // Attack and Curse cards get their own highlight; every other classification uses
            // Buff.
            HighlightType highlight = this.Card.Classification == CardType.Attack ? HighlightType.Attack
                : this.Card.Classification == CardType.Curse ? HighlightType.Curse
                : HighlightType.Buff;

            if (combatManager.IsValidTargetForCard(this.Card, this.Data.MainPlayer))
            {
                encounterController.HighlightPlayerCharacterUI(highlight);
            }
            // Uses the same target check as the drop, so the highlighted characters are the ones
            // the combat manager accepts as targets for this card.
            foreach (Enemy enemy in this.Data.CurrentEnemyEncounter.Enemies)
            {
                if (combatManager.IsValidTargetForCard(this.Card, enemy))
                {
                    encounterController.HighlightEnemyCharacterUI(enemy, highlight);
                }
            }
        }
    }
}
