/*
 * Shows one flag slot: the frame is red or black by the part of the id after its first underscore,
 * the centre shows the id's icon, and a flag that is not owned gets the empty frame with the icon
 * hidden.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using TMPro;
using PathologicalGames;

using Image = UnityEngine.UI.Image;

public class PirateCollectableView : MonoBehaviour
{
    [SerializeField] Sprite FlagImageBlack;
    [SerializeField] Sprite FlagImageRed;
    [SerializeField] Sprite FlagEmpty;
    [SerializeField] Image centerImage;
    [SerializeField] Image bkg;
    public void SetContent(string imgName, bool hasFlag)
    {
        Sprite collection = Collection.GetIcon<string>(imgName, Collection.IconType.Id);

        string[] split = imgName.Split(new char[]{'_'});
        // For "flag01_r" the second part is "r"; an id without an underscore throws here.
        if (split[1] == "r") {
             bkg.sprite = FlagImageRed;
        }
        else {
            bkg.sprite = FlagImageBlack;
        }
        
        centerImage.sprite = collection;

        if (hasFlag == false) {
            bkg.sprite = FlagEmpty;
        }

        if (centerImage.gameObject.activeSelf != hasFlag) 
        {
            centerImage.gameObject.SetActive(hasFlag);
        }
    }
}
