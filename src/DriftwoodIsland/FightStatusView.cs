/*
 * Lays out status images evenly on a circle and colours them to show a chance split: images below
 * a border index derived from roll get enemy sprites, the rest get friendly ones, and the image
 * matching targetPosition gets the active variant. AnimateRoll uses DOTween to move targetPosition
 * and the sword's Z rotation together. It calls Refresh on every update so the highlight follows
 * the spin, and raises the sword material's _MultiplyStrenght float to 1 at the end. Starting a
 * new spin kills the running sequence and snaps to that sequence's target first.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    [ExecuteInEditMode]
    public class FightStatusView : BasicView
    {
        [Header("Circle Settings")]
        [SerializeField] 
        private Image template;
        [SerializeField] 
        private RectTransform container;
        [SerializeField] 
        private float radius = 15;
        [SerializeField]
        private int numStatuses;
        /// <summary>
        /// Refresh spaces the images by this list's count but computes indices from numStatuses;
        /// Create makes the two agree.
        /// </summary>
        public List<Image> statuses;
        [SerializeField] 
        private bool flip;

        [Header("Image Color Settings")] 
        [SerializeField] 
        private Sprite friendlyActiveSprite;
        [SerializeField] 
        private Sprite friendlyInactiveSprite;
        [SerializeField] 
        private Sprite enemyActiveSprite;
        [SerializeField] 
        private Sprite enemyInactiveSprite;

        [Header("Chance Ratio Settings")]
        [SerializeField, Range(0, 1)] 
        private float roll = 0.27f;
        public float Roll
        {
            set
            {
                roll = value;
                Refresh();
            }
        }

        [Header("Positions")]
        [SerializeField] 
        private float targetPosition = 0;

        [SerializeField] 
        private int currentPosition = 0;
        [Header("Normalized Positions")] 
        [SerializeField] 
        private int normalizedPosition = 0; 
        [SerializeField]
        private int normalizedBorder;

        [Header("Text")] 
        [SerializeField] 
        private TMPro.TextMeshProUGUI peopleStatsText;
        [SerializeField] 
        private TMPro.TextMeshProUGUI enemyStatsText;

        [Header("Images")] 
        [SerializeField] 
        private Image sword;

        [SerializeField] 
        private Image shine;
        
        private float enemySkill = 0;
        public float EnemySkill
        {
            set {
                enemySkill = value;
                enemyStatsText.text = Mathf.Floor(enemySkill).ToString();
            }
        }
        private float peopleSkill = 0;
        public float PeopleSkill
        {
            set {
                peopleSkill = value;
                peopleStatsText.text = Mathf.Floor(peopleSkill).ToString();
            }
        }
        private float currentRoll;
        /// <summary>
        /// Kill(false) does not run OnComplete, so the sequence stays in the field and the next
        /// AnimateRoll still snaps targetPosition to currentRoll.
        /// </summary>
        public void ResetRoll(float targetRoll)
        {            
            if(sequence != null)
            {
                sequence.Kill(false);
            }
    
            sword.material.SetFloat("_MultiplyStrenght", 0.0f);
        }
        private Sequence sequence = null;
        public void AnimateRoll(float targetRoll, int numOfRotations, float duration)
        {           
            sword.material.SetFloat("_MultiplyStrenght",0.0f);

            // Keeps each target at least 0.1 from roll by pushing it further in its own direction.
            // With roll 0.27, a target of 0.3 becomes 0.4 and a target of 0.2 becomes 0.1; a
            // target equal to roll is pushed down. Clamping can undo this near 0 or 1.
            bool force = (targetRoll > this.roll);
            float diff = Mathf.Abs(this.roll - targetRoll);
            if(diff < 0.1f)
            {
                targetRoll += force ? 0.1f : -0.1f;
                targetRoll = Mathf.Clamp(targetRoll,0.0f,1.0f);   
            }
            
            if(sequence != null)
            {
                sequence.Kill(false);
                sequence = null;
                targetPosition = currentRoll;
                Refresh();
            }
            currentRoll = targetRoll;
            // Keeps only the fractional part, for example 2.35 becomes 0.35, so the spin starts
            // from the current image.
            targetPosition = targetPosition % 1.0f;
            
            float centeredObject = targetRoll + (numOfRotations);
            
            // Uses the same index formula as Refresh, so the sword stops on the image that is
            // highlighted at the end. With 10 statuses, a target of 0.4 and 2 rotations give 2.4,
            // and floor(24 % 10) = 4.
            float objectIndex = Mathf.FloorToInt(centeredObject * numStatuses % numStatuses);
            objectIndex = flip ? (-objectIndex + numStatuses + numStatuses) % numStatuses : objectIndex;
            float normalizedObjectIndex = Mathf.Min(objectIndex, Mathf.Max(0, objectIndex));

            
            float singleRad = (2 * Mathf.PI / statuses.Count);
            float singleAngle = -singleRad * normalizedObjectIndex * Mathf.Rad2Deg;

            // Each extra rotation adds a full negative turn. In that example the angle is -36 × 4
            // - 720 = -864 degrees, and FastBeyond360 travels the whole distance.
            singleAngle = singleAngle - 360 * numOfRotations;

            float remain = 0.1f;
            // The glow starts 0.1 seconds before the end of the spin, or at the start if the spin
            // is shorter than that.
            float targetDuration = Mathf.Max(duration - remain, 0);
            
            sequence = DOTween.Sequence();
            sequence.Insert(0, DOTween.To(()=> targetPosition , x=> targetPosition = x, centeredObject, duration).SetEase(Ease.OutBack));
            sequence.Insert(0, sword.rectTransform.DORotate(new Vector3(0, 0, singleAngle), duration, RotateMode.FastBeyond360).SetEase(Ease.OutBack));
            sequence.Insert(targetDuration, sword.material.DOFloat(1.0f, "_MultiplyStrenght", remain).SetEase(Ease.OutQuad));
            sequence.OnUpdate(Refresh);
            sequence.OnComplete(OnComplete);
        }
        void OnComplete()
        {
            sequence = null;
            sword.material.SetFloat("_MultiplyStrenght", 0.0f);
        }
        void Create()
        {        
            // Adds active clones of template under container, or destroys the last entry, until
            // statuses holds numStatuses images.
            while(statuses.Count != numStatuses)
            {
                if(statuses.Count < numStatuses)
                {
                    GameObject clone = Instantiate(template.gameObject);
                    clone.name = "status" + statuses.Count;
                    clone.SetActive(true);
                    clone.transform.SetParent(container, false);
                    Image cloneImage = clone.GetComponent<Image>();
                    statuses.Add(cloneImage);
                }
                else if(statuses.Count > numStatuses)
                {
                    DestroyImmediate(statuses[statuses.Count-1].gameObject);
                    statuses.RemoveAt(statuses.Count-1);
                }
            }
        }
        public override void Refresh()
        {
            // With roll 0.27 and 10 statuses this is floor(2.699) + 1 = 3, so images 0-2 get enemy
            // sprites and images 3-9 get friendly ones. Subtracting 0.0001 keeps an exact multiple
            // such as 0.3 at 3 rather than 4. The clamp leaves at least one image on each side.
            normalizedBorder = Mathf.Clamp(Mathf.FloorToInt((roll - 0.0001f) * numStatuses) + 1, 1, numStatuses - 1);

            // For example 2.35 × 10 % 10 = 3.5, which floors to 3; flip mirrors that to (-3 + 20)
            // % 10 = 7.
            currentPosition = Mathf.FloorToInt(targetPosition * numStatuses % numStatuses);
            currentPosition = flip ? (-currentPosition + numStatuses + numStatuses) % numStatuses : currentPosition;
            normalizedPosition = Mathf.Min(currentPosition, Mathf.Max(0, currentPosition));
          
            float rad = (2*Mathf.PI / statuses.Count);
            for(int x = 0; x < statuses.Count; x++)
            {
                bool active = normalizedPosition == x;
                bool friendlyBorder = false;
                
                friendlyBorder = normalizedBorder - x <= 0;
                
                statuses[x].overrideSprite = friendlyBorder ? (active ?   friendlyActiveSprite : friendlyInactiveSprite) : (active ?  enemyActiveSprite : enemyInactiveSprite) ;

                DisplayUtil.SetNativeSizeFromSprite(statuses[x], statuses[x].overrideSprite);
                // Index 0 sits straight above the centre and later indices go clockwise, or
                // counter-clockwise with flip; positions are rounded to whole units.
                float angle = rad * x;
                statuses[x].rectTransform.anchoredPosition = new Vector2(Mathf.Round(flip ? -Mathf.Sin(angle) * radius : Mathf.Sin(angle) * radius),
                    Mathf.Round(Mathf.Cos(angle) * radius));
            }
        }
        protected override void Awake()
        {
            base.Awake();
            sword.material.SetFloat("_MultiplyStrenght",0.0f);
        }
    }
}
