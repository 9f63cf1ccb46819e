/*
 * Generic base for shop entry views bound to a ShopItem model, each paired with a ShopCostGain
 * that defaults to one built from the model itself. Each instance subscribes to the global buy
 * event in Awake and unsubscribes in Clear. It forwards to the overridable HandleCostGain hook
 * only the purchases whose cost/gain is the one this view holds.
 */
using UnityEngine;
using DriftwoodIsland.Logic;
using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
    public class ShopItemView<T> : ContainerView<T> where T : ShopItem
    {
        [SerializeField] protected ShopCostGain costGain;
        protected bool enableBuying = true;

        #region Properties

        public virtual bool EnableBuying
        {   
            get { return enableBuying; }
            set { enableBuying = value; }
        }

        public override T Model
        {
            get { return base.Model; }
            // Switching to a different model drops the cached cost/gain so the CostGain getter
            // rebuilds it for the new model. Callers must therefore set Model before assigning
            // CostGain.
            set { if ( model != value ) costGain = null; model = value; }
        }

        public ShopCostGain CostGain
        {
            get 
            {
                // Built lazily from the model, used as both cost and gain source, when none has
                // been assigned or the model changed.
                if ( costGain == null )
                    costGain = new ShopCostGain( model, model );

                return costGain;
            }
            set
            {
                costGain = value;
                // Assigning a cost/gain redraws the entry right away.
                Refresh();
            }
        }

        #endregion

        #region Unity

        protected override void Awake()
        {
            base.Awake();

            ShopManager.onBuy.AddListener( HandleCostGainInternal );
        }

        #endregion

        private void HandleCostGainInternal( CostGain costGain )
        {
            // Only the purchase matching this view's own cost/gain reaches the hook; other entries
            // ignore the event.
            if ( this.costGain == costGain )
            {
                HandleCostGain( costGain );
            }
        }

        protected virtual void HandleCostGain( CostGain costGain ) {}

        public override void Clear()
        {
            // Unsubscribes before the base clear so a pooled, cleared view no longer reacts to
            // purchases.
            ShopManager.onBuy.RemoveListener( HandleCostGainInternal );
            base.Clear();
        }
    }
}
