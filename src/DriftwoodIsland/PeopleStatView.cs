/*
 * Writes a people count to its text, formatted by DisplayUtil according to the given
 * PeopleStatType.
 */
using TMPro;
using UnityEngine;

namespace DriftwoodIsland
{
    public class PeopleStatView : BasicView
    {
        [SerializeField]
        private TextMeshProUGUI peopleText;

        public void SetText(int count, PeopleStatType type)
        {
            peopleText.text = DisplayUtil.ToString(type, count);
        }
    }
}
