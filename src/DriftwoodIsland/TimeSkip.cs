/*
 * Shifts the Hourglass clock by slider-scaled amounts and keeps a running total of seconds in
 * PlayerPrefs. Awake re-applies that total when the object loads, and Reset subtracts it again.
 * Update shows the current Hourglass duration in TextMeshPro rich text every frame.
 */
using DriftwoodIsland.Data;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	public class TimeSkip : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI durationText;

		[SerializeField]
		private Slider slider;

		private int timespanseconds;

		private string timespanKey = "timeOffsetKey";

		private void Awake()
		{
			// With no saved value the default is 0, so no offset is applied.
			this.timespanseconds = PlayerPrefs.GetInt(this.timespanKey, 0);
			Debug.Log(this.timespanseconds);
			Hourglass.AddOffset(new TimeSpan(0, 0, this.timespanseconds));
		}

		public void SkipDay()
		{
			// The slider scales the jump; for example, slider 0.5 moves the clock by 12 hours.
			int num = (int)(24f * this.slider.value);
			Hourglass.AddOffset(new TimeSpan(0, num, 0, 0));
			this.timespanseconds += 86400;
			this.Save();
		}

		public void SkipHour()
		{
			int minutes = (int)(60f * this.slider.value);
			Hourglass.AddOffset(new TimeSpan(0, minutes, 0));
			this.timespanseconds += 3600;
			this.Save();
		}

		public void SkipMinute()
		{
			int num = (int)(60f * this.slider.value);
			Hourglass.AddOffset(new TimeSpan(0, 0, num));
			this.timespanseconds += 60;
			this.Save();
		}

		public void SkipSecond()
		{
			// A full slider moves the clock by 1000 ms.
			int num = (int)(1000f * this.slider.value);
			Hourglass.AddOffset(new TimeSpan(0, 0, 0, 0, num));
			this.timespanseconds++;
			this.Save();
		}

		private void Save()
		{
			PlayerPrefs.SetInt(this.timespanKey, this.timespanseconds);
			Debug.Log(this.timespanseconds);
		}

		public void Reset()
		{
			// Reset subtracts the stored total, then saves 0, so the next Awake applies no offset.
			Hourglass.AddOffset(new TimeSpan(0, 0, -this.timespanseconds));
			this.timespanseconds = 0;
			this.Save();
		}

		private void Update()
		{
			TimeSpan duration = Hourglass.Duration;
			// The tags before each line set TextMeshPro colours; the text is rebuilt every frame.
			this.durationText.text = string.Format("<#000000FF>TOTAL TIME\n<#8F2FE3FF>days:{0}\n<#2F98E3FF>hours:{1}\n<#D9E32FFF>min:{2}\n<#E3412FFF>sec:{3}", new object[]
			{
				duration.Days,
				duration.Hours,
				duration.Minutes,
				duration.Seconds
			});
		}
	}
}
