/*
 * Tracks one selected visible model and its index, raising OnSelected whenever the selected model
 * changes. After each Update, AfterUpdate drops the selection if its model is gone or no longer
 * sits at the stored index, then selects whatever model now occupies that index.
 */
using UnityEngine;
using System.Linq;
using System;

namespace DriftwoodIsland.Data
{
    public class SelectableGroup<T> : Group<T> where T : class
    {
        protected T _currentModel = null;
        protected int _currentIndex = 0;
        public GroupChangeEvent<T> OnSelected = new GroupChangeEvent<T>();

        public SelectableGroup() : base() 
        {
            AfterUpdate = () => 
            {
                if(!_visibleModels.Contains(_currentModel) || Get(_currentIndex) != _currentModel)
                {
                    _currentModel = null;
                }
                if(_currentModel != null) return;

                if(Count > 0)
                {
                    Select(Get(_currentIndex));
                } 
                return;
            };
        }

        public T CurrentModel => _currentModel;

        public int CurrentIndex => _currentIndex;

        public virtual void Select(T model)
        {
            if(!_visibleModels.Contains(model))
            {
                return;
            } 
            var modelChange = _currentModel != model;
            _currentModel = model;
            // The index is re-derived from the model's position, so a stepped counter is reset to
            // the model's real slot after each selection.
            _currentIndex = _currentModel != null ? _visibleModels.IndexOf(_currentModel) : -1;

            if(modelChange)
            {
                OnSelected.Invoke(_currentModel);
            }    
        }

        public virtual void Select(int index)
        {
            if(Count == 0 || index < 0)
            {
                Select(null);
                return;
            }  
            Select(Get(index));
        }

        public int CalculateIndex(int index)
        {
            if(Count > 0)
            {
                index = Mathf.Clamp(index, 0, Count - 1);
            }

            return index;
        }

        protected override void ApplyChanges(GroupChange<T> groupChange)
        {
            // Clamps to the post-removal visible count first: with [a,b,c], c selected and then
            // removed, index 2 becomes 1 and AfterUpdate selects b.
            _currentIndex = CalculateIndex(_currentIndex);

            foreach(var model in groupChange.Added)
            {
                if(!_visibleModels.Contains(model))
                {
                    if(Count > 0)
                    {
                        // Inserting at the current index pushes the selected model right: [a,b]
                        // with b selected plus x gives [a,x,b], and x becomes selected; loading
                        // [a,b,c] at once keeps that order.
                        _visibleModels.Insert(_currentIndex, model);
                    }
                    else
                    {
                        _visibleModels.Add(model);
                    }
                    
                }

            }

            foreach(var model in groupChange.Removed)
            {
                if(!_hiddenModels.Contains(model))
                {
                    _hiddenModels.Add(model);
                }
            }
        }
    }

}
