/*
 * A single forage marker that stands for a stack of Forage items. The list holds the stack.
 * Process drops null entries and keeps the model on a member: the first item when there is no
 * model or the model has left the stack, and null when the stack is empty. The counter shows how
 * many items are stacked, and the title is a fixed localized label.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
    public class StackableForageView : ForageView
    {
        [Header("Stackable")]
        [SerializeField]
        protected GameObject counterView;

        [SerializeField]
        protected TextMeshProUGUI counterText;

        private List<Forage> list = new List<Forage>();

        public override void Init()
        {
            Clear();

            base.Init();
        }

        public override void OnModelChange()
        {
            // With no model, Process may pick the first stacked item. Base handling is skipped for
            // the null case.
            if (model == null)
            {
                Process();
                return;
            }

            base.OnModelChange();
        }

        /// <summary>
        /// The title is always localized text 154, not the item's own name.
        /// </summary>
        protected override void OnUpdateLanguage()
        {
            nameTxt.text = string.Format("<nobr><i><b><sprite name=\"general_scrollbar_detail2\"></b></i> </nobr>{0}<nobr> <i><b><sprite name=\"general_scrollbar_detail2\"></b></i></nobr>", Localization.Get(154));
        }

        public override void Refresh()
        {
            Process();

            if (model == null)
            {
                return;
            }

            base.Refresh();

            // Shows the counter sprite followed by the count, for example "3" for three stacked
            // items.
            counterText.text =
                "<sprite name=\"enT\">" +
                Count.ToString();
        }

        public override void Clear()
        {
            base.Clear();
        }

        public int Count
        {
            get
            {
                return list.Count;
            }
        }

        /// <summary>
        /// Duplicates are not filtered. Remove drops one matching entry.
        /// </summary>
        public void Add(Forage m)
        {
            list.Add(m);

            Process();
        }

        public void Remove(Forage m)
        {
            list.Remove(m);

            Process();
        }

        private void Process()
        {
            // Rebuilds the list without null entries before the model is checked.
            list = list.FindAll(x => x != null).ToList();

            if (model == null && Count > 0)
            {
                Model = list[0];
            }

            if (model != null && Count > 0 && !list.Contains(model))
            {
                Model = list[0];
            }

            if (model != null && Count == 0)
            {
                Model = null;
            }
        }
    }
}
