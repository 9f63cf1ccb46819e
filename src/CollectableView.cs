/*
 * Fills one collection entry for an enemy. It looks up the enemy's person record by id, shows that
 * icon and title with the kill count, and switches between a shadow silhouette and the full icon
 * with its flag, depending on whether any kill was counted.
 */
using DriftwoodIsland.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CollectableView : MonoBehaviour {
    [SerializeField]
    private Image shadowImage, mainImage;

    [SerializeField]
    private TextMeshProUGUI nameText;

    [SerializeField]
    private RectTransform flagContainer;

    // Set the sprite to the enemy icon, show the total kill count and show the flag once the enemy was killed.
    public void SetContent(EnemySpawn enemy, int killCount) {
        Person person = Collection.GetObject<DriftwoodIsland.Data.Person>(enemy.Id);

        Sprite s = Collection.GetIcon<Person>(person, Collection.IconType.Id);

        mainImage.sprite = shadowImage.sprite = s;
        
        nameText.text = string.Format("{0}: {1}", person.DescriptionInfo.Title, killCount);
        
        bool activeFlag = killCount > 0;

        // Each toggle runs only when the current state differs. A killCount of 0 leaves the shadow
        // on and hides the icon and the flag, while a killCount of 3 does the reverse.
        if(shadowImage.gameObject.activeSelf == activeFlag) {
            shadowImage.gameObject.SetActive(!activeFlag);
        }

        if(mainImage.gameObject.activeSelf != activeFlag) {
            mainImage.gameObject.SetActive(activeFlag);
        }

        if(flagContainer.gameObject.activeSelf != activeFlag) {
            flagContainer.gameObject.SetActive(activeFlag);
        }
    }
}
