/*
 * Builds and resolves player choices for story scenes. The XML overload of ChoiceHandler.Create
 * turns a choice node into a StoryChoice: its content dictionary holds the origin, the node,
 * cost/gain, the title, the next node and other data, its type carries bit flags, and its look
 * holds the display text. Each choice's Handle delegate leads back into ChoiceHandler.Select,
 * which checks payment, may ask for confirmation or play an ad, and only then runs Callback.
 * Callback raises onChoice with the choice. The content accessors on StoryChoice work only when
 * content is a string-keyed dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using System.Xml;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

[System.Serializable]
public class StoryChoice {
    /// <summary>
    /// Display data; look.Type holds one display category, while type below may hold several flags
    /// at once.
    /// </summary>
    public ChoiceLook look;
    public ChoiceType type;
    public object content;
    /// <summary>
    /// Takes a callback for deferred completion and returns whether the choice completed at once;
    /// both Create overloads route it to ChoiceHandler.Select.
    /// </summary>
    public Func<Action, bool> Handle;
    public Action Callback;

    public StoryChoice() {}

    /// <summary>
    /// Drops the delegate, content and text references when the object is finalized.
    /// </summary>
    ~StoryChoice() {
        Handle = null;
        Callback = null;
        content = null;
        look.Text = null;
        look.RefinedText = null;
    }

    public void AddFlag(ChoiceType flag) {
        type |= flag;
    }

    public void RemoveFlag(ChoiceType flag) {
        type &= ~flag;
    }

    public bool HasFlag(ChoiceType flag) {
        // True if any bit of flag is set, so a combined value tests for any of its flags, not all
        // of them.
        return (type & flag) != 0;
    }

    public bool Select(Action fallback = null) {
        // Returns false while a purchase, confirmation or ad is still pending; fallback is the
        // action run once that finishes.
        return Handle(fallback);
    }

    public bool HasContent(string key) {
        if (content == null) return false;
        // Content that is not a dictionary counts as having no keys here, whereas AddContent and
        // the meta methods throw.
        if (content as Dictionary<string, object> == null) return false;
        return ((Dictionary<string, object>)content).ContainsKey(key);
    }

    public object GetContent(string key) {
        if (content == null) return null;
        if (content as Dictionary<string, object> == null) return null;
        if (((Dictionary<string, object>)content).TryGetValue(key, out var v)) return v;
        return null;
    }

    public void RemoveContent(string key) {
        if (content == null) return;
        if (content as Dictionary<string, object> == null) return;
        if (((Dictionary<string, object>)content).ContainsKey(key)) ((Dictionary<string, object>)content).Remove(key);
    }

    public void AddContent(string key, object obj) {
        // Dictionary.Add throws on a duplicate key, so each key can be added only once.
        if (content as Dictionary<string, object> == null) { throw new Exception("Content is not Dictionary<string, object>"); }
        ((Dictionary<string, object>)content).Add(key, obj);
    }

    public void AddMeta(string key, object obj) {
        if (key == null) { throw new Exception("Key is null"); }
        if (obj == null) { throw new Exception("Object is null"); }
        if (content as Dictionary<string, object> == null) { throw new Exception("Content is not Dictionary<string, object>"); }
        object meta = null;
        // The nested meta dictionary is created on the first AddMeta and reused afterwards, so a
        // repeated meta key throws from Add.
        bool hasMeta = ((Dictionary<string, object>)content).TryGetValue(ChoiceHandler.META, out meta);
        Dictionary<string, object> metaDict = hasMeta ? meta as Dictionary<string, object> : new Dictionary<string, object>();
        if (!hasMeta) ((Dictionary<string, object>)content).Add(ChoiceHandler.META, metaDict);
        metaDict.Add(key, obj);
    }

    public object GetMeta(string key) {        
        if (content as Dictionary<string, object> == null) { throw new Exception("Content is not Dictionary<string, object>"); }
        object obj = null;
        // A key missing from an existing meta dictionary gives null, but a choice with no meta
        // dictionary at all throws.
        if (((Dictionary<string, object>)content).TryGetValue(ChoiceHandler.META, out var result)) {
            Dictionary<string, object> metaDict = result as Dictionary<string, object>;
            if (metaDict.TryGetValue(key, out obj)) return obj;
            else return null;
        }
        throw new Exception("Meta doesn't exist");
    }

}

public class ChoiceHandler {
    public const string TITLE = "title";
    public const string COST_GAIN = "costGain";
    public const string CONTENT = "content";
    public const string NEXT = "next";
    public const string SHORTCUT = "shortcut";
    public const string META = "meta";
    /// <summary>
    /// Attribute name in a meta node whose value becomes the meta key; every other attribute
    /// becomes an entry in that key's dictionary.
    /// </summary>
    const string META_KEY = "key";
    public const string ORIGIN = "origin";
    public const string LOCALIZATION = "localization";
    /// <summary>
    /// Raised by every choice's Callback once its selection fully completes.
    /// </summary>
    public StoryChoiceEvent onChoice = new StoryChoiceEvent();

    public void Parse(Base owner, XmlNode telling, XmlNode node) {
    }

    /// <summary>
    /// Returns true only when the choice finished now. Any pending step (missing funds, gem
    /// confirmation, ad) returns false and finishes later through callback or a re-entry.
    /// </summary>
    public bool Select(StoryChoice choice, Action callback = null, bool askForConfirmation = true) {
        bool result = true;

        if (choice.content != null) {
            if (choice.content as Dictionary<string, object> != null) {
                CostGain costGain = null;
                if (((Dictionary<string, object>)choice.content).TryGetValue(ChoiceHandler.COST_GAIN, out var obj)) costGain = obj as CostGain;

                // A Cost choice the player cannot afford opens the missing-resources view and
                // passes on the callback instead of paying.
                if (choice.HasFlag(ChoiceType.Cost)) {
                    if (!ShopManager.instance.CanPay(costGain)) {
                        MissingInfo missingInfo = MissingManager.instance.Buy(costGain);
                        missingInfo.callback = callback;
                        MissingView.instance.Show(missingInfo);
                        result = false;
                    }
                }

                if (result) {
                    bool payed = ShopManager.instance.CanPay(costGain);
                    Resource gem = Collection.GetObject<Resource>("resource_gem");
                    // Finds the cost modifier whose item is the gem resource; it stays null when
                    // there is no cost/gain or no modifiers.
                    ItemModifier gemMod = costGain == null || costGain.Modifiers.Count <= 0 ? null : costGain.Modifiers.Find(x => x is ItemModifier && (x as ItemModifier).Item == gem) as ItemModifier;
                    // Confirmation is asked only when the caller allows it and the cost includes
                    // gems.
                    askForConfirmation &= (gemMod != null);
                    if (payed && askForConfirmation) {
                        CostGain gainConfirmation = costGain;
                        ShopManager.PriceTag t = ShopManager.instance.GetPriceTags(gainConfirmation).FirstOrDefault();
                        string s = DisplayUtil.ToString(t, true, true, false, true, true);
                        Debug.Log(s);
                        // Whatever the response, the dialog re-enters Select with
                        // askForConfirmation false, so the second pass goes straight to TryToPay.
                        TwiceCheckView.instance.ShowWithCallback(759, response => { Select(choice, callback, false); }, s);
                        result = false;
                    } else {
                        result = ShopManager.instance.TryToPay(costGain);
                    }
                }

                // Clears the cost/gain only after a successful pass.
                if (result && costGain != null) costGain.Clear();
            }

            // Checked even after a successful payment. On success the Ad flag is removed, so a
            // later Select skips the ad. On failure both type and look become End. Either way only
            // callback runs here, not Callback.
            if (choice.HasFlag(ChoiceType.Ad)) {
                AdsManager.instance.ShowVideo("Pirate grind", "Reward", success => {
                    if (success) {
                        choice.RemoveFlag(ChoiceType.Ad);
                        callback.Invoke();
                    } else {
                        choice.type = choice.look.Type = ChoiceType.End;
                        callback.Invoke();
                    }
                });
                result = false;
            }

            if (result) choice.Callback.Invoke();
            return result;
        }

        // Without content there is no payment or ad step, so Callback runs at once and the result
        // is true.
        choice.Callback.Invoke();
        return result;
    }

    /// <summary>
    /// Makes a choice without content; selecting it raises onChoice directly.
    /// </summary>
    public StoryChoice Create(string title, ChoiceType type) {
        var choice = new StoryChoice();
        choice.type = type;
        // The lambda captures the choice itself, so Handle always resolves this same instance.
        choice.Handle = (Action cb) => { return Select(choice, cb); };
        choice.Callback = () => { onChoice.Invoke(choice); };
        choice.look = new ChoiceLook();
        choice.look.Text = choice.look.RefinedText = title;
        choice.look.Type = type;
        return choice;
    }

    /// <summary>
    /// Reads the choice's child nodes in document order; flags and data build up as each child is
    /// handled.
    /// </summary>
    public StoryChoice Create(XmlNode telling, XmlNode node, Base origin = null) {
        var choice = new StoryChoice();
        CostGain costGain = new CostGain(node, origin);
        choice.Handle = (Action cb) => { return Select(choice, cb); };
        choice.Callback = () => { onChoice.Invoke(choice); };
        Dictionary<string, object> data = new Dictionary<string, object>();
        choice.content = data;
        data.Add(ChoiceHandler.ORIGIN, origin);
        data.Add(ChoiceHandler.CONTENT, node);
        data.Add(ChoiceHandler.COST_GAIN, costGain);
        choice.type = ChoiceType.None;
        // Cost and Gain come from the parsed cost/gain; End is set by default and cleared by any
        // navigation child.
        if (costGain != null && costGain.HasCost) choice.AddFlag(ChoiceType.Cost); else choice.RemoveFlag(ChoiceType.Cost);
        if (costGain != null && costGain.HasGain) choice.AddFlag(ChoiceType.Gain); else choice.RemoveFlag(ChoiceType.Gain);
        choice.AddFlag(ChoiceType.End);
        string textLocal = null;
        // Order matters. For example, story then end removes NEXT and restores End. The first of
        // story, fight, garden, continue or escape sets NEXT; a later one cannot replace it unless
        // an end came between them.
        foreach (XmlNode funcNode in node.ChildNodes) {
            switch (funcNode.Name.ToLower()) {
                case ChoiceHandler.TITLE:
                    bool isLocalize = false;
                    int i18n = 0;
                    // A numeric i18n above zero selects a localized string: i18n="12" gives
                    // Localization.Get(12). A missing, non-numeric or zero value leaves i18n at 0,
                    // and the node's inner text is used.
                    isLocalize = funcNode.Attributes["i18n"] != null && int.TryParse(funcNode.Attributes["i18n"].Value, out i18n);
                    textLocal = isLocalize && i18n > 0 ? Localization.Get(i18n) : funcNode.InnerText;
                    if (i18n > 0) {
                        List<string> all = Localization.GetAll(i18n);
                        if (!data.ContainsKey(ChoiceHandler.LOCALIZATION)) data.Add(ChoiceHandler.LOCALIZATION, all.ConvertAll<string>(DisplayUtil.ReplaceWithIcons));
                    }
                    // Only the first title is stored in data, but textLocal keeps the last title
                    // read, and that one feeds look.Text.
                    if (!data.ContainsKey(ChoiceHandler.TITLE)) data.Add(ChoiceHandler.TITLE, DisplayUtil.ReplaceWithIcons(textLocal));
                    break;
                case "story":
                    if (!data.ContainsKey(ChoiceHandler.NEXT)) data.Add(ChoiceHandler.NEXT, funcNode);
                    choice.AddFlag(ChoiceType.Story); choice.RemoveFlag(ChoiceType.End);
                    break;
                case "fight":
                    if (!data.ContainsKey(ChoiceHandler.NEXT)) data.Add(ChoiceHandler.NEXT, funcNode);
                    choice.AddFlag(ChoiceType.Fight); choice.RemoveFlag(ChoiceType.End);
                    break;
                case "garden":
                    if (!data.ContainsKey(ChoiceHandler.NEXT)) data.Add(ChoiceHandler.NEXT, funcNode);
                    choice.AddFlag(ChoiceType.Garden); choice.RemoveFlag(ChoiceType.End);
                    break;
                case "end":
                    data.Remove(ChoiceHandler.NEXT);
                    choice.AddFlag(ChoiceType.End);
                    if (funcNode.Attributes != null && funcNode.Attributes.GetNamedItem("noIcon") != null) choice.AddFlag(ChoiceType.NoIcon);
                    break;
                case "continue":
                    if (!data.ContainsKey(ChoiceHandler.NEXT)) data.Add(ChoiceHandler.NEXT, telling);
                    choice.AddFlag(ChoiceType.Continue); choice.RemoveFlag(ChoiceType.End);
                    break;
                case ChoiceHandler.SHORTCUT:
                    // A missing or empty id still sets the Shortcut flag but stores no shortcut
                    // entry.
                    string shortcut = funcNode.Attributes["id"] != null ? funcNode.Attributes["id"].Value : string.Empty;
                    if (!string.IsNullOrEmpty(shortcut) && !data.ContainsKey(ChoiceHandler.SHORTCUT)) data.Add(ChoiceHandler.SHORTCUT, shortcut);
                    choice.AddFlag(ChoiceType.Shortcut); choice.RemoveFlag(ChoiceType.End);
                    break;
                case "escape":
                    if (!data.ContainsKey(ChoiceHandler.NEXT)) data.Add(ChoiceHandler.NEXT, telling);
                    choice.AddFlag(ChoiceType.Escape); choice.RemoveFlag(ChoiceType.End);
                    break;
                case ChoiceHandler.META:
                    Dictionary<string, object> metaDict = new Dictionary<string, object>();
                    string metaKey = null;
                    // Assumes the meta node has attributes; one named key picks the meta key, and
                    // without it the collected entries are discarded.
                    foreach (XmlAttribute metaAttr in funcNode.Attributes) {
                        if (metaAttr.Name == ChoiceHandler.META_KEY) metaKey = metaAttr.Value;
                        else metaDict.Add(metaAttr.Name, metaAttr.Value);
                    }
                    if (metaKey != null) { choice.AddMeta(metaKey, metaDict); }
                    break;
                case "huntend":
                    // Keeps End while also pointing NEXT at the telling. The type, chance, amount
                    // and id attributes are required: a missing attribute or invalid number
                    // throws, and a second huntend throws on the duplicate huntPayload key.
                    choice.AddFlag(ChoiceType.HuntEnd); choice.AddFlag(ChoiceType.End);
                    if (!data.ContainsKey(ChoiceHandler.NEXT)) data.Add(ChoiceHandler.NEXT, telling);
                    StoryRewardType type = (StoryRewardType)System.Enum.Parse(typeof(StoryRewardType), funcNode.Attributes["type"].Value);
                    int chance = int.Parse(funcNode.Attributes["chance"].Value);
                    int amount = int.Parse(funcNode.Attributes["amount"].Value);
                    string id = funcNode.Attributes["id"].Value;
                    StoryRewardItem payload = new StoryRewardItem() { Type = type, Chance = chance, Amount = amount, Id = id };
                    data.Add("huntPayload", payload);
                    break;
                // Only flags the choice; Select plays the video and the look gets the ad icon
                // below.
                case "ad":
                    choice.AddFlag(ChoiceType.Ad);
                    break;
            }
        }

        // The look is built after the loop so it reflects the final flag set.
        choice.look = new ChoiceLook();
        if (data.TryGetValue(ChoiceHandler.LOCALIZATION, out var locObj)) {
            List<string> locs = locObj as List<string>;
            choice.look.Localization = locs;
        }
        string refinedText = textLocal;
        // Display priority is End, then Fight, then Escape, then Disabled, then Default. Disabled
        // means a Cost choice that can be neither paid nor bought; Story, Garden, Continue and
        // Shortcut choices show as Default.
        if (choice.HasFlag(ChoiceType.End)) {
            // End choices get the exit icon before their text unless the end node carried noIcon.
            choice.look.Type = ChoiceType.End; if (!choice.HasFlag(ChoiceType.NoIcon)) refinedText = "<i><b><sprite name=icons_exit_log></b></i><space=5>" + textLocal;
        } else if (choice.HasFlag(ChoiceType.Fight)) choice.look.Type = ChoiceType.Fight;
        else if (choice.HasFlag(ChoiceType.Escape)) choice.look.Type = ChoiceType.Escape;
        else if (choice.HasFlag(ChoiceType.Cost) && !ShopManager.instance.CanPay(costGain) && !ShopManager.instance.CanBuy(costGain)) choice.look.Type = ChoiceType.Disabled;
        else choice.look.Type = ChoiceType.Default;
        if (choice.HasFlag(ChoiceType.Cost)) {
            List<ShopManager.PriceTag> priceTags = ShopManager.instance.GetPriceTags(costGain);
            // Price tags go on a new line, one per tag after a space; non-resource items use the
            // fitted format, and resources and other modifiers use the full format.
            if (priceTags != null && priceTags.Count > 0) { refinedText += "\n"; foreach (ShopManager.PriceTag tag in priceTags) { if (tag.mod as ItemModifier != null && !(((ItemModifier)tag.mod).Item is Resource)) refinedText += string.Format(" {0}", DisplayUtil.ToStringFit(tag, true, true, false)); else refinedText += string.Format(" {0}", DisplayUtil.ToString(tag, true, true, false, true, true)); } }
        }
        if (choice.HasFlag(ChoiceType.Ad)) {
            // An Ad choice replaces the refined text, dropping any exit icon and price tags in
            // favour of the ad icon.
            refinedText = textLocal + "<space=5><i><b><sprite name=general_button_playg></b></i>";
        }
        // Text stays plain for plain-text uses, while RefinedText carries the icons and prices.
        choice.look.Text = textLocal;
        choice.look.RefinedText = refinedText;
        return choice;
    }
}
