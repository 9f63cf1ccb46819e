/*
 * Wraps a garden story element, reading its icon, level type, group id, win and lose stories, and
 * any saved progress string kept in a CDATA save element. On each level completion or end,
 * progress is written back into that element and persisted through the story reader, after which
 * the win or lose story may be read. When interpreted, only winter gardens announce themselves
 * through onGardenStart.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Xml;
using System.Xml.XPath;
using DriftwoodIsland.Data;
using DriftwoodIsland;

[System.Serializable]
public class GardenStoryEvent : UnityEvent<Garden> {}

public class Garden {
	public static GardenStoryEvent onGardenStart = new GardenStoryEvent();

	public XmlNode telling;
	public GardenType Type { get; set; }
	public IconInfo IconInfo { get; set; }
	public XmlNode lose { get; set; }
	public XmlNode win { get; set; }
	public StoryReader storyReader;
	
	private string data;

	public string Data { get; set; }
	public string GroupId { get; set; }
	
	public Garden(XPathNavigator navigator) {
	}
	
	public Garden(XmlNode node) {
		Load(node);
	}
	
	public static Garden Create(XmlNode node) {
		return new Garden(node);
	}

	/// <summary>
	/// The queries start with //, so they search the whole owner document rather than only below
	/// the node, and take the first garden found there.
	/// </summary>
	public void Load(XmlNode node) {
		telling = node;
		if (telling == null) { return; }
		
		var iconInfoNode = telling.SelectSingleNode("//garden/iconInfo");
		IconInfo = Collection.Factory.CreateIconInfo(Collection.Factory.CreateXMLReader(Collection.Factory.CreateXmlString(iconInfoNode)));
		
		var typeNode = telling.SelectSingleNode("//garden/levels/@type");
		// The type attribute is matched to a GardenType name ignoring case.
		Type = (GardenType) System.Enum.Parse(typeof(GardenType), typeNode.Value, true);
		
		var idNode = telling.SelectSingleNode("//garden/levels/@id");
		if (idNode != null) {
			GroupId = idNode.Value;
		} else{
			GroupId = null;
		}

		win = telling.SelectSingleNode("//garden/win/story");
		lose = telling.SelectSingleNode("//garden/lose/story");
		
		var saveNode = telling.SelectSingleNode("//garden/save");
		
		// If the save element's first child is missing or is not a CDATA section, the exception is
		// caught and data stays null, so Start then returns null.
		try {
			if (saveNode != null) {	
				var save = (XmlCDataSection) saveNode.ChildNodes[0];
				data = save.Data;
			}
		} catch {}
	}
	
	/// <summary>
	/// storyReader must already be set, as Interpret does after Create. The save element is created
	/// under the first garden if absent, and its content is replaced by a single CDATA section.
	/// </summary>
	public void Save(string data) {
		this.data = data;
		
		var saveNode = telling.SelectSingleNode("//garden/save");
		
		if (saveNode == null) {
			saveNode = telling.OwnerDocument.CreateElement("save");
			var gardenNode = telling.SelectSingleNode("//garden");
			gardenNode.AppendChild(saveNode);
		}
		
		var save = telling.OwnerDocument.CreateCDataSection(data);
		saveNode.InnerXml = save.OuterXml;

		storyReader.Save(telling);
	}
	
	public string Start() {	
		if (data != null) { return data; }
		return null;
	}
	
	public bool LevelComplete(string data, bool lastLevel) {
		Save(data);

		if (lastLevel) {
			storyReader.Read(win);
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Always returns true. skipRead lets the caller store progress without moving on to the lose
	/// story.
	/// </summary>
	public bool End(string data, bool skipRead=false) {	
		Save(data);
		if (!skipRead) {
			storyReader.Read(lose);
		}

		return true;
	}

	public static Garden Find(string telling) {
		if (string.IsNullOrEmpty(telling)) { return null; }
		var reader = Collection.Factory.CreateXMLReader(telling);
		var document = new XPathDocument(reader);
		var navigator = document.CreateNavigator();
		
		var result = navigator.SelectSingleNode("//garden");
		
		if (result == null) { return null;	}
		
		var garden = new Garden(result);
		
		return garden;
	}
	
	public static void Interpret(StoryReader reader, StoryWriter writer, ChoiceHandler handler) {
		var garden = Garden.Create(reader.telling);
		garden.storyReader = reader;
		var type = garden.Type;

		if (type == GardenType.Winter) {
			Garden.onGardenStart.Invoke(garden);
		}
	}
}
