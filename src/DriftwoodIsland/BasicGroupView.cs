/*
 * Keeps one pooled view per model for a group read from Collection by groupId, mapping models to
 * views in modelToViewDictionary and tracking the shown ones in viewList. Refresh runs a fixed
 * pass. UpdateModels reloads the list, drops shown views whose model left it, and creates, shows,
 * hides or despawns views according to CreationChecker and VisibiltyChecker; AutoSelect, a refresh
 * of each shown view, UpdateState and UpdateTags then follow. The selected model is written back
 * to Collection under the same groupId. Many members are empty virtual hooks that the derived dial
 * view overrides.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using PathologicalGames;

namespace DriftwoodIsland
{
    public class BasicGroupView<T, U> : BasicView
        where T : Base
        where U : ContainerView<T>
    {
        [SerializeField]
        protected GroupOrientation type;
        [SerializeField]
        protected RectTransform containerTransform;
        [SerializeField]
        protected string groupId;

        [SerializeField]
        protected string groupViewName;
        protected RectTransform rectTransform;
        /// <summary>
        /// CurrentView looks this model up in the dictionary, so it is null when nothing is
        /// selected or the model has no spawned view.
        /// </summary>
        protected T currentModel;
        protected Group<T> modelCollection = new Group<T>();
        /// <summary>
        /// List from the last Reload; when it is null, Refresh stops after UpdateModels and no view
        /// is refreshed.
        /// </summary>
        public List<T> models;
        public BasicTagManager<U> handleTagManager = new BasicTagManager<U>();
        public BasicTagManager<U> groupTagManager = new BasicTagManager<U>();
        /// <summary>
        /// viewList holds the views currently shown, while modelToViewDictionary holds every
        /// spawned view, shown or hidden.
        /// </summary>
        public List<U> viewList = new List<U>();
        protected Dictionary<T, U> modelToViewDictionary = new Dictionary<T, U>();

        /// <summary>
        /// Set by the dial view's Awake; not read in this class.
        /// </summary>
        protected BasicGroupView<T, U> groupView;

        public GroupOrientation Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }

        public virtual U CurrentView
        {
            get
            {
                U view = null;
                if (this.currentModel == null)
                {
                    return null;
                }
                this.modelToViewDictionary.TryGetValue(this.currentModel, out view);
                return view;
            }
        }

        public T CurrentModel
        {
            get
            {
                return this.currentModel;
            }
        }

        protected override void Awake()
        {
            base.Awake();
        }

        public virtual void Load()
        {
            this.Init();

        }

        public virtual void Reload()
        {
            // Replaces models with the list Collection returns for groupId; the views are only
            // updated later, by Cleanup and the loop in UpdateModels.
            this.models = Collection.GetGroup<T>(this.groupId, true);
        }
        private void AddAll(List<T> models)
        {

        }
        private void RemoveAll(List<T> models)
        {

        }
        /// <summary>
        /// Decides whether a model gets a view at all; the base rule accepts any model that is not
        /// sealed.
        /// </summary>
        protected virtual bool CreationChecker(T model)
        {
            return !model.IsSealed();
        }
        /// <summary>
        /// Decides whether a spawned view is shown; the base returns false, so without an override
        /// UpdateModels never puts a view into viewList.
        /// </summary>
        protected virtual bool VisibiltyChecker(T model)
        {
            return false;
        }
        public virtual U Get(T model)
        {
            U view = null;
            this.modelToViewDictionary.TryGetValue(model, out view);
            return view;
        }

        /// <summary>
        /// Duplicates are ignored; otherwise the view is activated, appended to viewList and
        /// refreshed.
        /// </summary>
        public virtual void Add(U view)
        {
            if (this.viewList.Contains(view))
            {
                return;
            }
            if (!view.gameObject.activeSelf)
            {
                view.gameObject.SetActive(true);
            }
            this.viewList.Add(view);
            view.Refresh();
        }

        /// <summary>
        /// Hides the view but keeps it in the dictionary and out of the pool, so it can be shown
        /// again without respawning.
        /// </summary>
        public virtual void Remove(U view)
        {
            if (!this.viewList.Contains(view))
            {
                return;
            }
            if (view.gameObject.activeSelf)
            {
                view.gameObject.SetActive(false);
            }
            this.viewList.Remove(view);
        }

        /// <summary>
        /// Spawns at most one view per model from the "views" pool under containerTransform. The
        /// view starts active only if VisibiltyChecker allows, and Init runs before Model is
        /// assigned.
        /// </summary>
        public virtual void Add(T model)
        {
            if (!this.modelToViewDictionary.ContainsKey(model))
            {
                U view = PoolManager.Pools["views"].Spawn(this.groupViewName, this.containerTransform).GetComponent<U>();
                view.gameObject.SetActive(this.VisibiltyChecker(model));
                view.Init();
                view.Model = model;
                view.transform.localScale = Vector2.one;
                this.modelToViewDictionary.Add(model, view);
            }
        }

        /// <summary>
        /// Clears the view, returns it to the pool and drops the mapping; a model without a view is
        /// ignored. viewList is not touched, so Cleanup and UpdateModels call Remove(U) first.
        /// </summary>
        public virtual void Remove(T model)
        {
            U view = null;
            if (this.modelToViewDictionary.TryGetValue(model, out view))
            {
                view.Clear();
                PoolManager.Pools["views"].Despawn(view.transform);
                this.modelToViewDictionary.Remove(model);
            }
        }

        /// <summary>
        /// Passes default(T) to Select(T), which stores and saves it as the current model.
        /// </summary>
        public virtual void Select()
        {
            T model = default(T);
            this.Select(model);
        }

        public virtual void Select(U view)
        {
            if (view != null)
            {
                this.Select(view.Model);
            }
        }

        /// <summary>
        /// The sound plays only on a change to a non-null model, but the selection is saved every
        /// time, even when null. Example: selecting A twice plays the sound once and saves twice. A
        /// selected model also loses its IsNew mark.
        /// </summary>
        public virtual void Select(T model)
        {

            if (model != this.currentModel && model != null)
            {
                AudioController.Play("select_item");
            }
            this.currentModel = model;
            this.SaveCurrent(model);
            if (model != null)
            {
                this.currentModel.IsNew = false;
            }


        }
        protected virtual void AutoSelect()
        {

        }

        public virtual void Focus(T model)
        {

        }

        /// <summary>
        /// A null view is ignored; otherwise its model goes to Focus(T), which does nothing in this
        /// class.
        /// </summary>
        public virtual void Focus(U view)
        {
            T model = default(T);
            if (view != null)
            {
                model = view.Model;
            }
            else
            {
                return;
            }

            this.Focus(model);
        }

        protected virtual void SaveCurrent(T model)
        {
            Collection.SetSelected<T>(this.groupId, model);
        }

        protected virtual T LoadCurrent()
        {
            T model = Collection.GetSelected<T>(this.groupId);
            return model;
        }

        /// <summary>
        /// Order matters: views must exist and reflect the new list before AutoSelect picks one and
        /// before state and tags are computed.
        /// </summary>
        public override void Refresh()
        {
            this.UpdateModels();

            if (this.models == null)
            {
                return;
            }
            this.AutoSelect();
            for (int i = 0; i < this.viewList.Count; i++)
            {
                U view = this.viewList[i];
                this.Refresh(view);
            }

            this.UpdateState();

            this.UpdateTags();
        }

        /// <summary>
        /// Refreshes the model's spawned view, hidden ones included; a model without a view is
        /// skipped.
        /// </summary>
        public virtual void Refresh(T model)
        {
            if (model != null)
            {
                U view = null;
                if (this.modelToViewDictionary.TryGetValue(model, out view))
                {
                    this.Refresh(view);
                }
            }
        }

        public virtual void Refresh(U view)
        {
            if (view != null)
            {
                view.Refresh();
            }
        }

        protected virtual void ProcessModels()
        {

        }

        protected virtual void ProcessViews()
        {
        }

        /// <summary>
        /// Iterates a copy because Remove(view) edits viewList. Only views in viewList are checked,
        /// so a hidden view is left in the dictionary by this step.
        /// </summary>
        protected virtual void Cleanup()
        {
            if (this.models != null)
            {
                foreach (var view in this.viewList.ToList())
                {
                    if (!this.models.Contains(view.Model))
                    {
                        this.Remove(view);
                        this.Remove(view.Model);
                    }
                }
            }
        }
        public virtual void UpdateModels()
        {
            this.Reload();

            this.Cleanup();

            if (this.models == null)
            {
                return;
            }

            this.ProcessModels();

            // Per model: if it passes both checks, it gets a view (spawned if needed) that is
            // shown. If it passes creation only, its view stays hidden. If it fails creation, any
            // existing view is hidden and returned to the pool. Example: a model that becomes
            // sealed loses its view in the same pass.
            for (int i = 0; i < this.models.Count; i++)
            {
                T model = this.models[i];
                bool creationCheck = this.CreationChecker(model);
                bool visibileCheck = this.VisibiltyChecker(model);
                if (creationCheck)
                {
                    this.Add(model);
                }
                U view = null;
                if (this.modelToViewDictionary.TryGetValue(model, out view))
                {
                    if (visibileCheck && creationCheck)
                    {
                        this.Add(view);
                    }
                    else
                    {
                        this.Remove(view);
                    }
                }
                if (!creationCheck)
                {
                    this.Remove(model);
                }
            }

            this.ProcessViews();
        }

        /// <summary>
        /// Marks every model in the current list as not new and redraws tags; models must be
        /// non-null here.
        /// </summary>
        public virtual void ClearTags()
        {
            for (int i = 0; i < models.Count; i++)
            {
                var model = models[i];
                model.IsNew = false;
            }
            this.UpdateTags();
        }


        public virtual void UpdateTags()
        {

        }


        protected virtual void UpdateState()
        {

        }

        public virtual void PlaySoundComplete()
        {
            AudioController.Play("task_complete");
        }

        /// <summary>
        /// Caches this object's RectTransform after the base setup.
        /// </summary>
        public override void Init()
        {
            base.Init();
            this.rectTransform = this.GetComponent<RectTransform>();
        }


        protected virtual void OnHandleDown(UnityEngine.EventSystems.PointerEventData data)
        {

        }

        protected virtual void OnContainerStartDrag(UnityEngine.EventSystems.PointerEventData data)
        {

        }

        protected virtual void OnContainerEndDrag(UnityEngine.EventSystems.PointerEventData data)
        {

        }

        /// <summary>
        /// Must be run through StartCoroutine; waits delay seconds before refreshing that model's
        /// view.
        /// </summary>
        public virtual IEnumerator RefreshDelay(T model, float delay)
        {
            yield return new WaitForSeconds(delay);
            this.Refresh(model);
            yield return null;
        }

        /// <summary>
        /// Close and Open are empty here; the dial view overrides them with its open/close
        /// requests.
        /// </summary>
        public virtual void Close()
        {

        }

        public virtual void Open()
        {

        }
    }


}
