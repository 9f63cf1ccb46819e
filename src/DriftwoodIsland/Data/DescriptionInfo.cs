/*
 * Keeps an object's title, subtitle and description, each beside an int localization id. Each text
 * and its id are set separately, and nothing here keeps the two in step.
 */
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// An object's title, subtitle and description, with their localization ids.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class DescriptionInfo
	{
		[SerializeField]
		private string title;

		[SerializeField]
		private int titleId;

		[SerializeField]
		private string subtitle;

		[SerializeField]
		private int subtitleId;

		[SerializeField]
		private string description;

		[SerializeField]
		private int descriptionId;

		/// <summary>
		/// Odd member numbers carry the texts and even ones their ids: Title 1 with TitleId 2,
		/// Subtitle 3 with 4, Description 5 with 6.
		/// </summary>
		[ProtoMember(1)]
		public string Title
		{
			get { return title; }
			set { title = value; }
		}

		[ProtoMember(2)]
		public int TitleId
		{
			get { return titleId; }
			set { titleId = value; }
		}

		[ProtoMember(3)]
		public string Subtitle
		{
			get { return subtitle; }
			set { subtitle = value; }
		}

		[ProtoMember(4)]
		public int SubtitleId
		{
			get { return subtitleId; }
			set { subtitleId = value; }
		}

		[ProtoMember(5)]
		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		[ProtoMember(6)]
		public int DescriptionId
		{
			get { return descriptionId; }
			set { descriptionId = value; }
		}
	}
}
