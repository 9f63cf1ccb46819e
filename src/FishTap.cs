/*
 * Spawns a pooled "Fish" at each tap position inside this rect. It plays a sound, randomly mirrors
 * the fish horizontally and despawns it after one second.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using PathologicalGames;
using System.Collections;

public class FishTap : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {
    [SerializeField]
    private AudioSource audioSource;

    private RectTransform rectTransform;

    private int counter;

    private void Awake() {
        this.rectTransform = this.transform as RectTransform;
    }

    public void OnPointerClick(PointerEventData eventData) {

        this.audioSource.Play();

        counter++;

        // The counter is incremented before this test, so the threshold of 1 is met on every click
        // and a fish spawns each time.
        if (this.counter >= 1) {
            Vector2 localPoint;
            // Converts the screen tap into this rect's local space through Camera.main.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.rectTransform, eventData.position, Camera.main, out localPoint);
            this.StartCoroutine(SpawnFish(localPoint));
            this.counter = 0;
        }
    }

    public void OnPointerUp(PointerEventData eventData) {
    }

    public void OnPointerDown(PointerEventData eventData) {
    }

    public IEnumerator SpawnFish(Vector2 localPoint) {
        var fish = PoolManager.Pools["views"].Spawn("Fish", this.rectTransform).gameObject;

        (fish.transform.localPosition) = localPoint;

        (fish.transform as RectTransform).localScale = new Vector2(UnityEngine.Random.value > 0.5F ? -1 : 1, 1);

        // The fish lives a fixed second before it returns to the "views" pool.
        yield return new WaitForSeconds(1F);

        PoolManager.Pools["views"].Despawn(fish.transform);

        yield return null;

    }
}
