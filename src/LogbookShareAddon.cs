/*
 * Turns the addon's object off when no ShareManager instance exists. Cleanup removes listeners
 * from every listed button and destroys each one.
 */
using DriftwoodIsland.Data;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;

public class LogbookShareAddon : LogbookAddon<string>
{
    [SerializeField]
    private Button shareButtonTemplate;

    private List<Button> buttons = new List<Button>();



    public override void UpdateAddon()
    {

        if(ShareManager.instance == null)
        {
            gameObject.SetActive(false);
            return;
        }
    }

    public override void Cleanup()
    {

        foreach (Button b in buttons)
        {
            b.onClick.RemoveAllListeners();
            Destroy(b.gameObject);
        }


    }


}
