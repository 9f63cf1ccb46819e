/*
 * Base views for groups: GroupView holds the serialized container and an empty Load to override,
 * and SelectableGroupView adds a model-to-view map with current view and model defaulting to null.
 */
using UnityEngine;
 
using DriftwoodIsland.Data; 
using System.Collections.Generic;

namespace DriftwoodIsland
{
    public class GroupView<T> : BasicView where T : class
    {     
        [Header("Container")]
        [SerializeField] protected RectTransform containerTransform;

        public virtual void Load()
        {

        }
    }

    public class SelectableGroupView<T, U> : GroupView<T> where T : class where U : class
    {
        protected Dictionary<T, U> _modelToView = new Dictionary<T, U>();

        public virtual U CurrentView => null;
        public virtual T CurrentModel => null;
    }
}
