/*
 * Confirmation dialog. ShowWithCallback stores a text id, an optional cost and a callback, fills
 * the description and grows the panel's height. DoCallback invokes the stored callback with "0".
 * Texts are rebuilt whenever Localization raises OnUpdate while the dialog is enabled.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class TwiceCheckView : DialogView
{
    public static TwiceCheckView instance;
    public TextMeshProUGUI description;
    public TextMeshProUGUI title;
    public GameObject ButtonDoBuy;


    /// <summary>
    /// Id in use before any ShowWithCallback call.
    /// </summary>
    private int descriptionId= 334;

    private Action<string> callbackDele;
    /// <summary>
    /// Localization ids for the four fixed texts that UpdateTexts chooses among.
    /// </summary>
    public const int TWICECHECK_TEXT = 756;
    public const int TWICECHECK_TEXT_People = 757;
    public const int TWICECHECK_TEXT_Build = 758;
    public const int TWICECHECK_TEXT_Generic = 759;


    string cost;
    protected override void OnEnable()
    {
        Localization.OnUpdate.AddListener(UpdateTexts);
    }

    protected override void OnDisable()
    {
        Localization.OnUpdate.RemoveListener(UpdateTexts);
    }

    protected override void Awake()
    {
        instance = this;
        base.Awake();
        
    }
    
    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Each of the four known ids shows a single string and activates ButtonDoBuy; any other id
    /// gets its own text followed by the TWICECHECK_TEXT string.
    /// </summary>
    void UpdateTexts()
    {
       

        if(descriptionId == TWICECHECK_TEXT)
        {
            ButtonDoBuy.SetActive(true);
            description.text = Localization.Get(TWICECHECK_TEXT);
            return;
        }

        if(descriptionId ==TWICECHECK_TEXT_People)
        {
            ButtonDoBuy.SetActive(true);
            description.text = Localization.Get(TWICECHECK_TEXT_People);
            return;
        }

        if(descriptionId ==TWICECHECK_TEXT_Build)
        {
            ButtonDoBuy.SetActive(true);
            description.text = Localization.Get(TWICECHECK_TEXT_Build);
            return;
        }

        if(descriptionId == TWICECHECK_TEXT_Generic)
        {
            ButtonDoBuy.SetActive(true);
            string name = Localization.Get(TWICECHECK_TEXT_Generic);

            // The {0} placeholder takes the cost or is removed if cost is null or empty; for
            // example, cost "50" turns "Spend {0}?" into "Spend 50?".
            description.text = !string.IsNullOrEmpty(cost)?name.Replace("{0}",cost):name.Replace("{0}",string.Empty);
            return;
        }

        // This path leaves ButtonDoBuy as it was.
        description.text =Localization.Get(descriptionId) + " " + Localization.Get(TWICECHECK_TEXT);

    }


    /// <summary>
    /// cost and id are stored before UpdateTexts so the text is built from them.
    /// </summary>
    public void ShowWithCallback(int ID, Action<string> callback,string cost = null)
    {
        this.cost = cost;
        this.descriptionId = ID;
        callbackDele = callback;
        UpdateTexts();
        this.Show();
        
    }


    public override void Show()
    {

        OnShowStart();
        
        var rectt = (RectTransform)this.transform;
        
        rectt.DOKill();
        // Height restarts at 62 and grows to 260 over 0.5 s; DOKill first, so a repeat Show
        // restarts the tween, and OnShowEnd runs when it completes.
        rectt.sizeDelta = new Vector2(rectt.sizeDelta.x,62);


        rectt.DOSizeDelta(new Vector2(rectt.sizeDelta.x,260),0.5f,false).SetEase(Ease.OutBack).OnComplete(()=>OnShowEnd());
    }

   public void DoCallback() {
    
    // Requires a callback stored by ShowWithCallback.
    callbackDele.Invoke("0");
    
}

    protected override void OnShowStart()
    {
        base.OnShowStart();
    }

    protected override void OnShowEnd()
    {
        base.OnShowEnd();
    }
    

    protected override void OnHideStart()
    {
        base.OnHideStart();
    }

    protected override void OnHideEnd()
    {
        base.OnHideEnd();
    }
}
