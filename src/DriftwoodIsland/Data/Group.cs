/*
 * Keeps a set of models split into visible ones, which pass Filter, and hidden ones, and reports
 * each change. Every Add, Insert, Remove or Load edits the full list and then calls Update. Update
 * sorts newly seen models into hidden, drops models no longer held, and moves models across
 * according to Filter, collecting the moves in a GroupChange. ApplyChanges then writes that change
 * into the lists, AfterUpdate runs, and OnChange fires last so listeners see the settled state.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Collections.Generic;

namespace DriftwoodIsland.Data
{
    public class Group<T> where T : class
    {
        /// <summary>
        /// Full list in caller order; after Update each of its models sits in exactly one of the
        /// hidden and visible lists.
        /// </summary>
        protected List<T> _allModels = new List<T>();
        protected List<T> _hiddenModels = new List<T>();
        protected List<T> _visibleModels = new List<T>();
        /// <summary>
        /// Load replaces the full list with this result, so with the default Load empties the
        /// group.
        /// </summary>
        public Func<List<T>> Reload = () => { return new List<T>(); };
        /// <summary>
        /// Re-run on every model at each Update; a new Filter takes effect only on the next Update
        /// call.
        /// </summary>
        public Func<T, bool> Filter = (T model) => { return true; };
        public Action AfterUpdate = () => {};
        public Func<List<T>> Order = () => { return null; };
        
        public GroupChangeEvent<GroupChange<T>> OnChange = new GroupChangeEvent<GroupChange<T>>();

        public Group()
        {
            Order = () => _visibleModels;
        }

        public int Count => _visibleModels.Count;

        public void Add(T model)
        {
            if(_allModels.Contains(model))
            {
                return;
            } 

            _allModels.Add(model);
            Update();
        }

        public void Insert(T model, int index)
        {
            if(_allModels.Contains(model))
            {
                return;
            } 

            // Out-of-range indexes are clamped to the last existing slot, so with three models
            // Insert(m, 5) places m at index 2, before the last model, not at the end.
            if(index < 0 || index >= _allModels.Count)
            {
                index = Mathf.Clamp(index, 0, _allModels.Count - 1);
            }

            // With an empty list the clamp result is ignored and the model is simply appended.
            if(_allModels.Count > 0)
            {
                _allModels.Insert(index, model);
            }
            else
            {
                _allModels.Add(model);
            }
            Update();
        }

        public void Remove(T model)
        {
            if(!_allModels.Contains(model))
            {
                return;
            } 

            _allModels.Remove(model);
            Update();
        }

        /// <summary>
        /// Unlike the single-model Add, no duplicate check is made here.
        /// </summary>
        public void Add(List<T> models)
        {
            _allModels.AddRange(models);
            Update();
        }

        public void Remove(List<T> models)
        {
            foreach(var model in models)
            {
                _allModels.Remove(model);
            }
            Update();
        }

        public virtual T Get(int index)
        {
            if (index < 0) return null;
            if (index >= Count) return null;

            return _visibleModels[index];
        }

        public virtual List<T> AllModels => _allModels.ToList();
        public virtual List<T> VisibleModels => _visibleModels.ToList();

        public void Load()
        {
            _allModels = Reload();
            Update();
        }

        public virtual void Update()
        {
            GroupChange<T> change = new GroupChange<T>();

            // Models not yet in either list start hidden; the Filter pass below decides whether
            // they become visible.
            foreach(var model in _allModels)
            {
                if(!_visibleModels.Contains(model) && !_hiddenModels.Contains(model))
                {
                    _hiddenModels.Add(model);
                }
            } 

            if(_hiddenModels.Count > 0)
            {
                for(int i = _hiddenModels.Count - 1; i >= 0; i--)
                {
                    var model = _hiddenModels[i];
                    if(_allModels == null || _allModels.Count == 0 || !_allModels.Contains(model))
                    {
                        _hiddenModels.Remove(model);
                    }
                }
            }

            if(_visibleModels.Count > 0)
            {
                // Models gone from the full list leave the visible list and are reported as
                // removed.
                for(int i = _visibleModels.Count - 1; i >= 0; i--)
                {
                    var model = _visibleModels[i];
                    if(_allModels == null || _allModels.Count == 0 || !_allModels.Contains(model))
                    {
                        _visibleModels.Remove(model);
                        change.Removed.Add(model);
                    }
                }
            }

            if(_hiddenModels.Count > 0)
            {
                // Walks backwards so removals do not shift unvisited entries; hidden models
                // passing Filter become additions, in reverse of their hidden order.
                for(int i = _hiddenModels.Count - 1; i >= 0; i--)
                {
                    var model = _hiddenModels[i];
                    if(Filter(model) && _hiddenModels.Contains(model))
                    {
                        _hiddenModels.Remove(model);
                        change.Added.Add(model);
                    }
                }
            }

            if(_visibleModels.Count > 0)
            {
                for(int i = _visibleModels.Count - 1; i >= 0; i--)
                {
                    var model = _visibleModels[i];
                    if(!Filter(model) && _visibleModels.Contains(model))
                    {
                        _visibleModels.Remove(model);
                        change.Removed.Add(model);
                    }
                }
            }

            // AfterUpdate runs before OnChange, so subclass bookkeeping such as selection is
            // settled before listeners hear of the change.
            ApplyChanges(change);
            AfterUpdate();

            if(change.Added.Count > 0 || change.Removed.Count > 0)
            {
                OnChange.Invoke(change);
            }
        }

        protected virtual void ApplyChanges(GroupChange<T> groupChange)
        {
            foreach(var model in groupChange.Added)
            {
                if(!_visibleModels.Contains(model))
                {
                    _visibleModels.Add(model);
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
