/*
 * Turns a telling element into a story page: each recognised child becomes a block, choice or
 * addon on the writer in document order, and the finished page is returned.
 */
using UnityEngine;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using System.Xml;

public class StoryPart {
	public StoryPart() {
	}
	
	/// <summary>
	/// Reader entry point that builds the page for the current telling with the story as owner,
	/// then hands it back to the writer to end.
	/// </summary>
	public static void Interpret(StoryReader reader, StoryWriter writer, ChoiceHandler handler) {
		var page = StoryPart.Interpret(reader.telling, writer, handler, reader.story);
		writer.EndPage(page);
	}

	/// <summary>
	/// StartPage must run before any block is added and CreatePage after them all. Children with
	/// other names are ignored.
	/// </summary>
	public static StoryPage Interpret(XmlNode target,StoryWriter writer,ChoiceHandler handler, Base owner = null) {
		writer.StartPage(owner);
		StoryBlock block;
		foreach (XmlNode node in target.ChildNodes) {
			switch(node.Name) {
				case "textBlock":
					block = writer.CreateBlock(node);
					writer.AddBlock(block);
					break;
				case "description":
					block = writer.CreateDescription(node);
					writer.AddBlock(block);
					break;
				case "image":
					block = writer.CreateImage(node); 
					writer.AddBlock(block);
					break;
				case "animation":
					block = writer.CreateAnimation(node);
					writer.AddBlock(block);
					break;
				case "choice":
					var choice = handler.Create(target, node, owner);
					writer.AddChoice(choice);
					break;
				case "addon":
					writer.CreateAddon(node);
					break;
			}
		}
		
		return writer.CreatePage();
	}
}
