/*
 * Adds left and right stepping to a selectable group, wrapping around the ends when cyclical or
 * stopping at them otherwise; both Select(int) and Get map the index before the base class sees
 * it.
 */
using System.Linq;

namespace DriftwoodIsland.Data
{
    public class NavigatableGroup<T> : SelectableGroup<T> where T : class
    {
        protected bool _isCyclical = true;

        public NavigatableGroup() : base() 
        {
            
        }

        public bool IsCyclical 
        {
            get => _isCyclical;
            set => _isCyclical = value;      
        }

        public void NavigateLeft()
        {  
            if(_visibleModels.Count == 0)
            {
                return;
            } 
            // With three models at index 0, stepping left gives -1, which Select maps to 2 when
            // cyclical or 0 when not.
            _currentIndex--;
            Select(_currentIndex);
        }

        public void NavigateRight()
        {
            if(_visibleModels.Count == 0)
            {
                return;
            } 
            _currentIndex++;
            Select(_currentIndex);
        }

        public override void Select(int index)
        {    
            index =  _isCyclical ? CalculateCyclicalIndex(index) : CalculateIndex(index);
            base.Select(index);
        }

        public override T Get(int index)
        {
            index =  _isCyclical ? CalculateCyclicalIndex(index) : CalculateIndex(index);
            return base.Get(index);
        }

        public int CalculateCyclicalIndex(int index)
        {
            if(Count > 0)
            {
                // Exact for indexes from -Count upward, which single steps keep to.
                index = (index + Count) % Count;
            }
            return index;
        }
    }
}
