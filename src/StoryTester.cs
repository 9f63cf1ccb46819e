/*
 * Test panel that starts a story, or runs plain work, at a location whose id is typed into an
 * input field.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using DriftwoodIsland;
using DriftwoodIsland.Logic;

using Data = DriftwoodIsland.Data;

public class StoryTester : MonoBehaviour
{
    [SerializeField] protected InputField locationInputField;

    [SerializeField] protected InputField storyInputField;

    [SerializeField] protected Button startButton;

    private void Awake()
    {
        // OnClick reads both input fields at click time.
        startButton.onClick.AddListener(OnClick);
    }

    private void Start()
    {

    }

    private void Update()
    {

    }

    private void OnClick()
    {
        var storyId = storyInputField.text;
        var locationId = locationInputField.text;

        if (string.IsNullOrEmpty(locationId))
            return;

        // The first person in the people view is used, so an empty roster aborts the click.
        if (Game.PeopleView.Group.Count == 0)
            return;

        var people = new System.Collections.Generic.List<Data.Person>() { Game.PeopleView.Group.Get(0) };
        var location = Data.Collection.GetObject<Data.Location>(locationId);

        if (!string.IsNullOrEmpty(storyId))
        {
            StoryManager.CreateStory(storyId, location, people);
        }
        else
        {
            // Without a story id, the location is unlocked and the person is assigned to it as
            // work. That work is sent and then rushed, after which both views refresh.
            location.Unlock();

            foreach (Data.Person person in people)
                Work.Add(location, person);

            Work.SendAll();

            Work.Rush(location);

            Game.PeopleView.Refresh();
            Game.ExploreView.Refresh();
        }
    }
}
