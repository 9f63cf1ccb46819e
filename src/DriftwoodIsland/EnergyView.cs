/*
 * Animates an energy bar from its shown value, currentEnergy, toward targetEnergy. SetEnergy
 * stores the energy, flags a change and sets the target from Energy.Progress(). The next
 * LateUpdate then either snaps the bar or starts StartPull, which lerps currentEnergy over time
 * and updates the text. The optional energyDifImage shows the gap: it jumps ahead when energy
 * rises and trails behind when it falls. SetEnergyTransition sets the bar from before/after Change
 * pairs and blocks SetEnergy and Refresh until a pull finishes or EnergyChanged runs.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using UnityEngine.UI;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
    public class EnergyView : StatView
    {
        private bool forceSnap;
        public float currentEnergy;
        public float targetEnergy;
        /// <summary>
        /// Direction of the running pull: 1 while rising, -1 while falling, 0 when idle.
        /// </summary>
        private int pulling;
        public bool trigger = false;
        public bool snap = false;
        private bool personChanged;
        public bool disableConstantRefresh;
        public bool disableLateUpdate;

        /// <summary>
        /// The target handled by the last LateUpdate that acted; -1 until then.
        /// </summary>
        private float _targetEnergy = -1;
        public float setEnergy = 1;

        protected Data.Energy energy;

        public UnityEngine.Events.UnityEvent OnSnap = new UnityEngine.Events.UnityEvent();

        public Data.Energy Energy
        {
            get { return energy; }
        }
        public override void Init()
        {
            base.Init();
            disableLateUpdate = false;
            disableConstantRefresh = false;
        }

        public void SetOldEnergy(Data.Change before)
        {
            // The previous value is shown at once. Setting disableLateUpdate means later flagged
            // changes are consumed without animating.
            currentEnergy = before.current / before.max;
            SetText(false);
            SetBarProgress(fullImage, currentEnergy);
            disableLateUpdate = true;
            disableConstantRefresh = false;
        }

        public void SetEnergyTransition(Data.Change before, Data.Change after)
        {
            currentEnergy = before.current / before.max;
            // previous value
            SetBarProgress(fullImage, currentEnergy);
            SetText(false);
            forceSnap = false;

            targetEnergy = after.current / after.max;

            // While this flag is set, SetEnergy and both Refresh overloads return early, so the
            // stored after value is not overwritten.
            disableConstantRefresh = true;
            disableLateUpdate = false;
        }


        /// <summary>
        /// used for setting Player Energy Values. 
        /// 
        /// The bar travels to the new value in LateUpdate.
        /// </summary>
        /// <param name="e">new player energy</param>
        /// <param name="forceSnap">
        /// false if transition effects for the slider bar.
        /// true otherwise;
        /// </param>
        public void SetEnergy(Data.Energy e, bool forceSnap = false)
        {
            if (disableConstantRefresh) return;

            energy = e;
            EnergyChanged();
            Refresh(forceSnap);
        }

        public void LateUpdate()
        {
            // prevent other updates from triggering LateUpdate over and over.
            // will only get here if EnergyChanged was called.
            if (!personChanged)
            {
                // When no change is flagged, a target that only differs by float error from the
                // last handled one is reset to that stored value.
                if (Mathf.Approximately(targetEnergy, _targetEnergy))
                {
                    targetEnergy = _targetEnergy;
                }
                return;
            }
            personChanged = false;

            if (disableLateUpdate) return;

            // A snap moves both bars and the text straight to the target; because currentEnergy
            // already equals targetEnergy, the difference bar matches the full bar.
            if (forceSnap)
            {
                currentEnergy = targetEnergy;

                SetBarProgress(fullImage, targetEnergy);
                if (energyDifImage != null)
                {
                    SetBarProgress(energyDifImage, currentEnergy);
                }
                SetText(false);

                forceSnap = false;
            }
            else
            {
                if (targetEnergy > currentEnergy)
                {
                    if (energyDifImage != null)
                    {
                        // When rising, the difference bar jumps to the target and the full bar is
                        // pulled up. The full bar is reset to currentEnergy only if a rising pull
                        // is not already running, so an ongoing rise continues smoothly.
                        if (pulling != 1)
                        {
                            SetBarProgress(fullImage, currentEnergy);
                        }
                        SetBarProgress(energyDifImage, targetEnergy);

                        // Stopping all coroutines ensures only one pull writes currentEnergy at a
                        // time.
                        StopAllCoroutines();
                        StartCoroutine(StartPull(fullImage, 1));
                    }
                    else
                    {
                        SetBarProgress(fullImage, currentEnergy);

                        StopAllCoroutines();
                        StartCoroutine(StartPull(fullImage, 1));
                    }
                }
                else
                {
                    if (energyDifImage != null)
                    {
                        // When falling, the full bar drops to the target at once and the
                        // difference bar drains from the old value. It is reset only if a falling
                        // pull is not already running.
                        if (pulling != -1)
                        {
                            SetBarProgress(energyDifImage, currentEnergy);
                        }

                        SetBarProgress(fullImage, targetEnergy);

                        StopAllCoroutines();
                        StartCoroutine(StartPull(energyDifImage, -1));
                    }
                    else
                    {
                        SetBarProgress(fullImage, currentEnergy);

                        StopAllCoroutines();
                        StartCoroutine(StartPull(fullImage, -1));
                    }

                }
            }

            _targetEnergy = targetEnergy;
        }

        public IEnumerator StartPull(Image pullBar, int direction)
        {
            // A 0.3s pause comes first whenever the direction differs from the current pull,
            // including a start from idle.
            if (pulling != direction)
                yield return new WaitForSeconds(0.3f);

            pulling = direction;
            float startEnergy = currentEnergy;

            float fullSnapTime = GetPixelDiffTime();
            float timerToSnap = fullSnapTime;
            while (timerToSnap > 0)
            {
                timerToSnap -= Time.deltaTime;
                // t runs from 0 to 1 over the pull time. Mathf.Lerp clamps t, so the last frame,
                // where the timer may go below zero, lands exactly on targetEnergy.
                currentEnergy = Mathf.Lerp(startEnergy, targetEnergy, 1 - (timerToSnap / fullSnapTime));
                SetBarProgress(pullBar, currentEnergy);
                SetText(false);
                yield return null;
            }

            // Finishing a pull re-enables SetEnergy and Refresh, then notifies OnSnap listeners.
            pulling = 0;
            disableConstantRefresh = false;

            OnSnap.Invoke();
        }

        public void SetText(bool forceFinal = false)
        {
            if (energy != null)
            {
                // The shown fraction is scaled by the energy maximum and truncated, so 0.456 of 80
                // shows 36. Without energy, a scale of 100 is used.
                statText.text = DisplayUtil.ToString((int)(currentEnergy * energy.Max), energy.Max, true, false, false, true);
            }
            else
            {
                statText.text = DisplayUtil.ToString((int)(currentEnergy * 100), 100, true, false, false, true);
            }
        }

        public override void Refresh(bool forceSnap)
        {
            if (disableConstantRefresh)
                return;

            // Stored for the next LateUpdate, which decides between snapping and pulling.
            this.forceSnap = forceSnap;
            Refresh();
        }

        public override void Refresh()
        {
            if (disableConstantRefresh) return;

            base.Refresh();
            // Reads energy without a null check, so SetEnergy must have supplied it first.
            targetEnergy = energy.Progress();
        }

        private float GetPixelDiffTime()
        {
            // if the diff is only one pixel then make it move a little bit faster
            // else take a appropriate amount of time to go to the target.
            int width = (int)fullImageParent.rect.width;
            // Both values are floored to whole pixels of the bar. For example, at width 200,
            // values 0.50 and 0.53 become 100/200 and 106/200; the difference of 0.03 is below
            // 0.06, so the pull takes 0.5s instead of 1.5s.
            float pixelProgressX = Mathf.Floor(currentEnergy * width) / width;
            float pixelProgressY = Mathf.Floor(targetEnergy * width) / width;
            if (Mathf.Abs(pixelProgressX - pixelProgressY) < 0.06f)
            {
                return 0.5f;
            }
            else
            {
                return 1.5f;
            }
        }

        protected override void SetBarProgress(Image bar, float progress)
        {
            int width = 1;

            switch (bar.type)
            {
                case Image.Type.Filled:
                    if (fullImage != null)
                    {
                        // fullImageParent is re-read from fullImage's parent each time, so the
                        // pixel width follows the current layout.
                        fullImageParent = fullImage.rectTransform.parent as RectTransform;
                    }

                    // snap energy to a pixel
                    width = (int)fullImageParent.rect.width;
                    // Progress is floored to a whole pixel; for example, 0.337 at width 200
                    // becomes 67/200 = 0.335. A zero width gives 0/0 = NaN, and then the fill is
                    // left unchanged.
                    float pixelScaleProgress = Mathf.Floor(progress * width) / width;
                    if (!float.IsNaN(pixelScaleProgress))
                    {
                        bar.fillAmount = pixelScaleProgress;
                    }
                    break;

                case Image.Type.Simple:
                case Image.Type.Sliced:
                    SetPixelPerfectProgress(bar, progress);
                    break;
                default:
                    break;
            }
        }

        private void EnergyChanged()
        {
            // re enable refresh if loading from save data.
            disableConstantRefresh = false;
            disableLateUpdate = false;
            // This marks the change so that the next LateUpdate acts on the new target.
            personChanged = true;
        }

        public override void Clear()
        {
            currentEnergy = 0;
            targetEnergy = 0;
            _targetEnergy = -1;
            EnergyChanged();
        }
    }
}
