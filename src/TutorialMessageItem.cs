/*
 * Text bubble for tutorial messages. It sets its label and returns itself to the "views" pool when
 * removed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class TutorialMessageItem : UIBehaviour
{
    [SerializeField]
    private TextMeshProUGUI text;

    public void SetText(string TEXT)
    {
        text.text = TEXT;
    }
    public void Remove()
    {
        PathologicalGames.PoolManager.Pools["views"].Despawn(transform);
    }
}
