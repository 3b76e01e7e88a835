/*
 * Drives timed UI animations as Unity coroutines: scaling, fading, moving, resizing layout
 * heights, pulsing panels, filling health bars and popping effect icons over character panels.
 * Each animation tracks elapsed `Time.time` against an end time, interpolates once per frame, then
 * snaps to the exact target. A single busy flag, set by StartAnimation and cleared by
 * EndAnimation, lets only one marked animation run at a time; a second start throws. Batch methods
 * mark the flag once, start their per-element coroutines with marking turned off, and wait on each
 * coroutine in turn, so the flag is held until the slowest element finishes.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using MINELIX.Tragic.Model;
using MINELIX.Tragic.Scripts;

namespace MINELIX.Tragic.Controller
{
    /*** <summary>
    * Animation manager for the main game window.
    * </summary>
    */
    public class AnimationControllerScript : MonoBehaviour
    {
        // Constructor
        public AnimationControllerScript()
        {
            // The controller starts idle, so the first marked animation can begin without tripping
            // the busy check in StartAnimation.
            this.IsAnimationBlocking = false;
        }

        /// <summary>
        /// Cache for the GameController property, filled on first access rather than at
        /// construction.
        /// </summary>
        private GameControllerScript gameController;

        // References to animation element sprites
        public Sprite shieldSprite;
        public Sprite splatSprite;

        // To see what colors these are, go to Window > General > Colors
        public Color physicalColor;
        public Color arcaneColor;
        public Color bothColor;

        public Color physicalAttackColor;
        public Color arcaneAttackColor;
        public Color bothAttackColor;

        // Public Properties
        public GameControllerScript GameController
        {
            get
            {
                // Looks up the shared instance only while the cache is null, so later reads reuse
                // the stored reference.
                if (this.gameController == null)
                {
                    this.gameController = GameControllerScript.GetInstance();
                }

                return this.gameController;
            }
        }
        /// <summary>
        /// True from StartAnimation until the matching EndAnimation; RunningAnimation holds the ID
        /// passed to StartAnimation, or an empty string once it ends.
        /// </summary>
        public bool IsAnimationBlocking { get; private set; }
        public string RunningAnimation { get; private set; }

        // Animation Coroutines
        #region Single Element
        /*** <summary>
        * Shrinks the rect down to nothing, over the course of {seconds} seconds.
        * </summary>
        */
        public IEnumerator ShrinkToNothing(RectTransform rect, float seconds)
        {
            // Marks the busy flag, so it throws if another marked animation is still running.
            yield return this.StartCoroutine(
                this.Rescale(rect, seconds, Vector3.zero, true));
        }

        /// <summary>
        /// With markAnimationStart false, the shrink can run inside a batch that already holds the
        /// busy flag.
        /// </summary>
        public IEnumerator ShrinkToNothing(RectTransform rect, float seconds, bool markAnimationStart)
        {
            yield return this.StartCoroutine(
                this.Rescale(rect, seconds, Vector3.zero, markAnimationStart));
        }

        /// <summary>
        /// Delegates to the batch Rescale, which marks once for the whole list rather than once per
        /// rect.
        /// </summary>
        public IEnumerator ShrinkToNothing(List<RectTransform> rects, float seconds)
        {
            yield return this.StartCoroutine(
                this.Rescale(rects, seconds, Vector3.zero));
        }
        #endregion

        #region Batch Processing of Multiple Elements
        /*** <summary>
        * Scales the rects to targetScale over the course of {seconds} seconds.
        * </summary>
        */
        public IEnumerator Rescale(List<RectTransform> rects, float seconds, Vector3 targetScale)
        {
            // Marks once here, so each per-rect Rescale below is started with marking off;
            // otherwise the second rect would throw in StartAnimation.
            this.StartAnimation("Rescale_Batch");

            List<Coroutine> processes = new List<Coroutine>();
            foreach (RectTransform rect in rects)
            {
                // Start coroutine
                processes.Add(
                    this.StartCoroutine(
                        this.Rescale(rect, seconds, targetScale, false)));
            }

            // All rescales are already running side by side; yielding each in turn just waits
            // until every one has finished, so total time is about `seconds`. An empty list ends
            // at once.
            foreach (Coroutine process in processes)
            {
                // Wait for coroutine to complete
                yield return process;
            }
            this.EndAnimation();
        }
        #endregion

        #region Element Mutation
        /*** <summary>
        * Scales the rect to targetScale over the course of {seconds} seconds.
        * </summary>
        */
        public IEnumerator Rescale(RectTransform rect, float seconds, Vector3 targetScale)
        {
            // Yields the inner iterator directly instead of through StartCoroutine; Unity still
            // runs it to completion before this one resumes.
            yield return this.Rescale(rect, seconds, targetScale, true);
        }

        /// <summary>
        /// Shared worker for the scaling methods; callers that already hold the busy flag pass
        /// false so it neither marks nor clears it.
        /// </summary>
        public IEnumerator Rescale(RectTransform rect, float seconds, Vector3 targetScale, bool markAnimationStart)
        {
            // Start animation
            if (markAnimationStart)
            {
                this.StartAnimation("Rescale");
            }

            // Setup
            float startTime = Time.time;
            float endTime = startTime + seconds;
            // The start scale is captured once, so the lerp always runs from the value the rect
            // had when the animation began.
            Vector3 originalScale = rect.localScale;

            // If seconds is zero or less, the loop never runs and the rect jumps straight to the
            // target, so the division below never sees zero.
            while (Time.time < endTime)
            {
                // Perform rescaling
                float lerpFactor = (Time.time - startTime) / seconds;
                // Example: seconds 2 and 0.5 s elapsed gives factor 0.25, so a scale of 1
                // shrinking to 0 becomes 0.75. Vector3.Lerp clamps the factor to the 0 to 1 range.
                Vector3 lerpedScale = Vector3.Lerp(originalScale, targetScale, lerpFactor);
                rect.localScale = lerpedScale;
                yield return null;
            }

            // Reset scale to target
            rect.localScale = targetScale;

            // End animation
            if (markAnimationStart)
            {
                // Cleared only if this call set the flag, so a batch caller keeps ownership of it.
                this.EndAnimation();
            }
        }

        /// <summary>
        /// Changes only the alpha channel toward targetTransparency, keeping RGB; passing 0 fades
        /// to fully transparent.
        /// </summary>
        public IEnumerator Fade(Image image, float seconds, float targetTransparency, bool markAnimationStart)
        {
            // Start animation
            if (markAnimationStart)
            {
                this.StartAnimation("Fade");
            }
            
            // Setup
            float startTime = Time.time;
            float endTime = startTime + seconds;
            Color originalColor = image.color;
            // The target copies the starting RGB, so the lerp moves alpha alone.
            Color targetColor = new Color(
                originalColor.r, originalColor.g, originalColor.b, targetTransparency);

            while (Time.time < endTime)
            {
                // Perform color transformation
                float lerpFactor = (Time.time - startTime) / seconds;
                // Example: alpha 1 to 0 over 1 s, 0.3 s elapsed gives alpha 0.7.
                Color lerpedColor = Color.Lerp(originalColor, targetColor, lerpFactor);
                image.color = lerpedColor;
                yield return null;
            }

            // set color again to make sure rounding errors don't happen
            image.color = targetColor;
            
            // End animation
            if (markAnimationStart)
            {
                this.EndAnimation();
            }
        }

        /// <summary>
        /// Animates a LayoutElement's preferredHeight, so the layout group reflows each frame as
        /// the height changes.
        /// </summary>
        public IEnumerator ResizePreferredHeight(LayoutElement element, float endHeight, float seconds)
        {
            // Start animation
            this.StartAnimation("ResizePreferredHeight");

            // Setup
            float startTime = Time.time;
            float endTime = startTime + seconds;
            float startHeight = element.preferredHeight;
            // Interpolates by hand from start plus factor times delta; the loop condition keeps
            // the factor below 1, and the final assignment snaps to endHeight. Example: 100 to 200
            // over 1 s, 0.4 s elapsed gives 140.
            float delta = endHeight - startHeight;
            
            while (Time.time < endTime)
            {
                // Perform rescaling
                float lerpFactor = (Time.time - startTime) / seconds;
                // A negative delta shrinks the element with the same formula.
                element.preferredHeight = startHeight + lerpFactor*delta;
                yield return null;
            }

            // Reset height to target
            element.preferredHeight = endHeight;

            // End animation
            this.EndAnimation();
		}

        /// <summary>
        /// Same scheme as ResizePreferredHeight, but on minHeight, which sets a floor the layout
        /// cannot compress below.
        /// </summary>
        public IEnumerator ResizeMinHeight(LayoutElement element, float endHeight, float seconds)
        {
            // Start animation
            this.StartAnimation("ResizeMinHeight");

            // Setup
            float startTime = Time.time;
            float endTime = startTime + seconds;
            float startHeight = element.minHeight;
            float delta = endHeight - startHeight;
            
            while (Time.time < endTime)
            {
                // Perform rescaling
                float lerpFactor = (Time.time - startTime) / seconds;
                // Example: 0 to 80 over 2 s, 0.5 s elapsed gives 20.
                element.minHeight = startHeight + lerpFactor*delta;
                yield return null;
            }

            // Reset height to target
            element.minHeight = endHeight;

            // End animation
            this.EndAnimation();
		}

        /// <summary>
        /// Runs the pulses one after another, each through the marking Pulse, so every pulse takes
        /// and releases the busy flag on its own.
        /// </summary>
        public IEnumerator Pulse(RectTransform rect, float seconds, int pulseCount)
        {
            // Example: 1.5 s with 3 pulses gives 0.5 s per pulse. With pulseCount zero the loop
            // below runs no pulses.
            float interval = seconds/pulseCount;    // Total time per pulse (both scale up and down)
            for (int i = 0; i < pulseCount; i++)
            {
                yield return this.StartCoroutine(
                    this.Pulse(rect, interval)
                );
            }
        }

        /// <summary>
        /// One pulse that grows to 1.2 times the starting scale during the first half of seconds
        /// and returns during the second half.
        /// </summary>
        public IEnumerator Pulse(RectTransform rect, float seconds)
        {
            // Start animation
            this.StartAnimation("Pulse");

            // Setup
            float startTime = Time.time;
            float endTime = startTime + seconds;
            Vector3 originalScale = rect.localScale;
            // All three axes are multiplied, including z.
            float scale_factor = 1.2f;
            Vector3 largeScale = new Vector3(
                originalScale.x*scale_factor,
                originalScale.y*scale_factor,
                originalScale.z*scale_factor
            );
            while (Time.time < endTime)
            {
                float lerpFactor = (Time.time - startTime) / seconds;
                // Example with seconds 1: at 0.25 s the factor is 0.25, doubled to 0.5, giving
                // 1.1x; at 0.75 s, (0.75 - 0.5) * 2 = 0.5 on the way back, also 1.1x.
                if (lerpFactor < 0.5)
                {  // pulse out
                    Vector3 lerpedScale = Vector3.Lerp(originalScale, largeScale, lerpFactor*2);
                    rect.localScale = lerpedScale;
                }
                else
                {  // pulse in
                    // Subtracting 0.5 and doubling maps the second half of the time onto a full 0
                    // to 1 range for the shrink.
                    Vector3 lerpedScale = Vector3.Lerp(largeScale, originalScale, (lerpFactor-0.5f)*2);
                    rect.localScale = lerpedScale;    
                }
                yield return null;
            }
            
            // Reset scale to target
            rect.localScale = originalScale;

            // End animation
            this.EndAnimation();
        }

        /*  Moves the rect's anchoredPosition to targetPosition over 
         *  the course of {seconds} seconds.
        */
        public IEnumerator MoveAnchoredPosition(RectTransform rect, Vector2 targetPosition, float seconds)
        {
            // Start animation
            this.StartAnimation("MoveAnchoredPosition");

            // Setup
            float startTime = Time.time;
            float endTime = startTime + seconds;
            // Copies the starting position so later frames interpolate from a fixed origin rather
            // than the moving current value.
            Vector2 startPosition = new Vector2(rect.anchoredPosition.x, rect.anchoredPosition.y);
            while (Time.time < endTime)
            {
                // Perform linear interpolation from start position to target position
                float lerpFactor = (Time.time - startTime) / seconds;
                // Example: (0,0) to (100,50) over 1 s, 0.2 s elapsed gives (20,10).
                rect.anchoredPosition = Vector2.Lerp(startPosition, targetPosition, lerpFactor);
                yield return null;
            }

            // Reset position to target
            rect.anchoredPosition = targetPosition;

            // End animation
            this.EndAnimation();
        }

        /// <summary>
        /// Marking wrapper; throws if another marked animation is running, unless the bar needs no
        /// change and the inner call exits first.
        /// </summary>
        public IEnumerator UpdateHealthBar(CharacterPanelScript panelScript, Character character, float seconds)
        {
            yield return this.StartCoroutine(
                this.UpdateHealthBar(panelScript, character, seconds, true)
            );
        }

        /// <summary>
        /// Moves a panel's health bar fill from its current fillAmount to the character's hit-point
        /// fraction.
        /// </summary>
        public IEnumerator UpdateHealthBar(
            CharacterPanelScript panelScript, Character character, float seconds, bool markAnimationStart)
        {
            // Grab health bar
            Transform healthBarTransform = panelScript.GetComponent<Transform>().
                GetChild(1).GetChild(0).GetChild(0);
            // The bar is found by a fixed child path under the panel (child 1, then 0, then 0), so
            // the panel prefab hierarchy must keep that shape.
            Image healthImage = healthBarTransform.GetComponent<Image>();
            // Determine how to transition health bar values
            float initialValue = healthImage.fillAmount;
            // The cast forces floating-point division. Example: 30 of 40 hit points gives 0.75.
            float targetValue = (float) character.HitPoints / character.MaxHitPoints;
            float deltaValue = targetValue - initialValue;
            // Changes under 1% exit before StartAnimation, so such a call never touches the busy
            // flag and takes no frames.
            if (Math.Abs(deltaValue) < 0.01f)
            {
                yield break;
            }

            // Start animation
            if (markAnimationStart)
            {
                this.StartAnimation("UpdateHealthBar");
            }

            // Setup
            float startTime = Time.time;
            float endTime = startTime + seconds;
            while (Time.time < endTime)
            {

                // Perform resizing
                float lerpFactor = (Time.time - startTime) / seconds;
                // Example: fill 0.5 to 0.75 over 1 s, 0.4 s elapsed gives 0.6.
                float newHealthFactor = initialValue + deltaValue*lerpFactor;
                healthImage.fillAmount = newHealthFactor;
                yield return null;
            }

            // Reset fill to target
            healthImage.fillAmount = targetValue;

            // End animation
            if (markAnimationStart)
            {
                this.EndAnimation();
            }
        }

        /// <summary>
        /// Updates every mapped enemy's bar at once under one busy mark; each Transform must carry
        /// a CharacterPanelScript.
        /// </summary>
        public IEnumerator UpdateHealthBars(Dictionary<Enemy, Transform> panelMap, float seconds)
        {
            // Start animation
            this.StartAnimation("UpdateHealthBars");

            // Process all health bar updates simultaneously 
            List<Coroutine> healthProcesses = new List<Coroutine>();
            // Each bar is started with marking off, since this method already holds the flag.
            foreach (Enemy enemy in panelMap.Keys)
            {
                healthProcesses.Add(
                    this.StartCoroutine(
                        this.UpdateHealthBar(
                            panelMap[enemy].GetComponent<CharacterPanelScript>(), enemy, seconds, false
                        )
                    )
                );
            }

            // Bars with no visible change finish at once, so the wait lasts only as long as the
            // bars that move.
            foreach (Coroutine hp in healthProcesses)
            {
                yield return hp;
            }

            // End animation
            this.EndAnimation();
        }

        /// <summary>
        /// Shows effect icons for several characters at once. Characters that are not Enemy go to
        /// the main player panel; enemies are looked up in enemyPanels.
        /// </summary>
        public IEnumerator CharacterActionEffectsAnimation(RectTransform mainPlayerPanel,
            Dictionary<Enemy, Transform> enemyPanels,
            Dictionary<Character,List<Tuple<Sprite,Color,int>>> animations,
            float seconds)
        {
            // Start animation
            this.StartAnimation("CharacterActionEffects");

            // Process all effect animations simultaneously 
            List<Coroutine> processes = new List<Coroutine>();
            foreach (Character character in animations.Keys)
            {
                // The `as` cast yields null for non-Enemy characters, and that is what sends them
                // to the player panel.
                Enemy enemy = character as Enemy;
                if (enemy == null)
                {   // player's character
                    processes.Add(
                        this.StartCoroutine(
                            this.CharacterActionEffectsAnimation(mainPlayerPanel, animations[character], seconds, false)
                        )
                    );
                }
                else
                {   // enemy character
                    // The indexer throws KeyNotFoundException if an enemy in animations has no
                    // entry in enemyPanels.
                    processes.Add(
                        this.StartCoroutine(
                            this.CharacterActionEffectsAnimation(
                                enemyPanels[enemy].GetComponent<RectTransform>(),
                                animations[character], seconds, false
                            )
                        )
                    );
                }
            }

            // Total time is about twice seconds, because each icon grows and then fades, and each
            // of those steps takes seconds.
            foreach (Coroutine process in processes)
            {
                yield return process;
            }

            // End animation
            this.EndAnimation();
        }

        /// <summary>
        /// Lays out up to three effects on one panel's animation slots, found at child indexes 3, 4
        /// and 5.
        /// </summary>
        private IEnumerator CharacterActionEffectsAnimation(RectTransform characterPanel, 
            List<Tuple<Sprite,Color,int>> animations, 
            float seconds,
            bool markAnimation)
        {
            // Start animation
            if (markAnimation)
            {
                this.StartAnimation("CharacterActionEffects");
            }

            // No effects means no slots are touched.
            if (animations.Count == 0)
            {   // nothing to do
                yield break;
            }

            // A null panel is skipped without animating.
            if (characterPanel == null)
            {   // character is dead, can't animate
                yield break;
            }

            // set up some variables
            RectTransform animationLeftPanel = characterPanel.GetChild(3).GetComponent<RectTransform>();
            RectTransform animationCenterPanel = characterPanel.GetChild(4).GetComponent<RectTransform>();
            RectTransform animationRightPanel = characterPanel.GetChild(5).GetComponent<RectTransform>();

            List<Coroutine> processes = new List<Coroutine>();
            // One effect uses the center slot, two use left and right, and three or more use left,
            // center and right. Entries past the third are not shown.
            if (animations.Count == 1)
            {
                processes.Add(this.StartCoroutine(
                    CharacterActionEffectsAnimation(animationCenterPanel, animations[0], seconds)
                ));
            }
            else if (animations.Count == 2)
            {
                processes.Add(this.StartCoroutine(
                    CharacterActionEffectsAnimation(animationLeftPanel, animations[0], seconds)
                ));
                processes.Add(this.StartCoroutine(
                    CharacterActionEffectsAnimation(animationRightPanel, animations[1], seconds)
                ));
            }
            else
            {
                processes.Add(this.StartCoroutine(
                    CharacterActionEffectsAnimation(animationLeftPanel, animations[0], seconds)
                ));
                processes.Add(this.StartCoroutine(
                    CharacterActionEffectsAnimation(animationCenterPanel, animations[1], seconds)
                ));
                processes.Add(this.StartCoroutine(
                    CharacterActionEffectsAnimation(animationRightPanel, animations[2], seconds)
                ));
            }

            foreach (Coroutine process in processes)
            {
                yield return process;
            }

            // End animation
            if (markAnimation)
            {
                this.EndAnimation();
            }
        }

        /// <summary>
        /// Shows one effect: a sprite tinted with the given color, plus its integer printed in the
        /// slot's first child text, which grows and then fades out.
        /// </summary>
        private IEnumerator CharacterActionEffectsAnimation(RectTransform animationPanel, 
            Tuple<Sprite,Color,int> animation, 
            float seconds)
        {
            // Grab image
            Image image = animationPanel.GetComponent<Image>();
            // Set text
            animationPanel.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = animation.Item3.ToString();
            // The sprite and tint are set before the panel is shown, so it never appears with
            // stale content.
            image.sprite = animation.Item1;
            image.color = animation.Item2;
            // Sets rect to square
            animationPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 50);
            // The slot is forced to 50 by 50 and starts at zero scale, so activating it shows
            // nothing until the grow begins; it then reaches (2,2,1) over seconds, fades alpha to
            // 0 over another seconds, and is hidden.
            animationPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 50);

            // Start with 0 scale, fade displays later
            animationPanel.localScale = Vector3.zero;

            // Display animation panel
            animationPanel.gameObject.SetActive(true);

            // Start growing
            yield return this.StartCoroutine(
                this.Rescale(animationPanel, seconds, new Vector3(2,2,1), false));
            // Start fading out
            yield return this.StartCoroutine(
                this.Fade(image, seconds, 0, false));

            // reset the alpha
            Color color = image.color;
            color.a = 1f;

            // Hide display
            animationPanel.gameObject.SetActive(false); 
        }

        /** <summary>
         * Pulses a character panel larger to highlight that character's turn
         * </summary>
         */
        public IEnumerator PulseCharacterPanel(CharacterPanelScript panel)
        {
            // Yields the marking version directly, so it throws if another marked animation is
            // running.
            yield return this.PulseCharacterPanel(panel, true);
        }

        /** <summary>
         * Pulses a character panel larger to highlight that character's turn
         * </summary>
         */
        public IEnumerator PulseCharacterPanel(CharacterPanelScript panel, bool markAnimationStart)
        {
            // Start animation
            if (markAnimationStart)
            {
                // In this method the timing is fixed and does not depend on a parameter: 2 pulses
                // over 0.5 s total.
                this.StartAnimation("PulseCharacterPanel");
            }

            // Configure pulse animation
            float largerScale = 1.1f;
            // Changing pulseCount or duration changes how long each pulse takes.
            int pulseCount = 2;
            float duration = 0.5f;

            // Calculate times
            Transform transform = panel.GetComponent<RectTransform>();
            // Example: 0.5 s over 2 pulses gives 0.25 s per pulse.
            float singlePulseInterval = duration / pulseCount;   // Total time per pulse (both scale up and down)
            // Growing and shrinking each get half a pulse, 0.125 s with the current numbers.
            float halfInterval = singlePulseInterval / 2;
            Vector3 startScale = transform.localScale;
            // Only x and y grow to 1.1 times; z keeps its start value.
            Vector3 pulseScale = new Vector3(
                startScale.x*largerScale,
                startScale.y*largerScale,
                startScale.z);

            // Pulse the panel as many times as needed
            for (int pulse = 0; pulse < pulseCount; pulse++)
            {
                // Store start time
                float startTime = Time.time;

                // Enlarge
                while (Time.time < startTime + halfInterval)
                {
                    // Perform linear interpolation to adjust the scale
                    float timeFactor = (Time.time - startTime) / halfInterval;
                    // Example: 0.0625 s into a pulse gives factor 0.5, which is 1.05x.
                    transform.localScale = Vector3.Lerp(startScale, pulseScale, timeFactor);
                    yield return null;
                }
                
                // Shrink back
                while (Time.time < startTime + singlePulseInterval)
                {
                    // Perform linear interpolation to adjust the scale
                    float timeFactor = (Time.time - startTime - halfInterval) / halfInterval;
                    // Subtracting halfInterval restarts the factor at 0 for the shrink. The first
                    // loop has already passed that point, so the factor is never negative.
                    transform.localScale = Vector3.Lerp(pulseScale, startScale, timeFactor);
                    yield return null;
                }
            }

            // Reset scale
            transform.localScale = startScale;

            // End animation
            if (markAnimationStart)
            {
                this.EndAnimation();
            }
        }

        /// <summary>
        /// Pulses every listed panel at the same time under one busy mark; each finishes after
        /// about 0.5 s.
        /// </summary>
        public IEnumerator PulseCharacterPanels(List<CharacterPanelScript> panels)
        {
            // Start animation
            this.StartAnimation("PulseCharacterPanels");

            // Process all updates simultaneously
            List<Coroutine> processes = new List<Coroutine>();
            foreach (CharacterPanelScript panel in panels)
            {
                // Marking is off, because a second StartAnimation while this one holds the flag
                // would throw.
                processes.Add(this.StartCoroutine(this.PulseCharacterPanel(panel, false)));
            }

            foreach (Coroutine process in processes)
            {
                yield return process;
            }

            // End animation
            this.EndAnimation();
        }
        #endregion

        // Animation Management Methods
        private void StartAnimation(string animationID)
        {
            // This guard keeps marked animations from overlapping. The exception names both the
            // new ID and the one still running.
            if (this.IsAnimationBlocking)
            {
                throw new Exception(String.Format(
                    "Attempted to run {0} while {1} was still running.",
                    animationID, this.RunningAnimation));
            }
            // Only the ID is stored, not a count, so the flag stays set until the next
            // EndAnimation no matter how many coroutines are using it.
            this.IsAnimationBlocking = true;
            this.RunningAnimation = animationID;
        }

        private void EndAnimation()
        {
            // Clearing both values is what lets the next StartAnimation succeed.
            this.RunningAnimation = String.Empty;
            this.IsAnimationBlocking = false;
        }

        void Start()
        {
        }

        void Update()
        {
        }
    }
}
