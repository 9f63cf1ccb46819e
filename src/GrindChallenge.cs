/*
 * Runs a replayable branching "grind" story built from one of several XML recipe templates. Create
 * or Load seeds a System.Random and rebuilds the same branch tree from the seed, with a random set
 * of leaves marked correct. TriggerStory or Continue then show the saved branch through
 * StoryWriter, and Select renders each page and its choices. Choice events come back through
 * OnStoryChoice, which ends, retries or moves on, marks branches visited and saves. Save position,
 * node path and visited flags are stored as preorder indices, so they only match a tree rebuilt
 * from the same seed and template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

public class GrindChallenge
{
	/// <summary>
	/// Correct leaves needed to win; Build also plants at least this many correct leaves (when the
	/// leaf count allows).
	/// </summary>
	public enum TargetNum
	{
		TIER_1 = 3,
		TIER_2 = 4,
		TIER_3 = 5
	}

	private const string GRIND_META = "grind";
	private ChallengeType challengeType = ChallengeType.GRIND;
	private XmlDocument outputDoc;
	private XmlDocument templateDoc;
	private List<List<XmlNode>> chunks;
	private StoryWriter writer;
	private ChoiceHandler choiceHandler;
	private Location origin;
	/// <summary>
	/// Raised with false after each finished leaf, and with true when a "complete" choice is
	/// picked.
	/// </summary>
	public PirateEvent onComplete = new PirateEvent ();
	[SerializeField]
	public List<string> templateIds = new List<string> { 
		"template_pirate_grind_coin", "template_pirate_grind_scurvy", "template_pirate_grind_shark"
	};

	public GrindPartData _data;

	private System.Random random;

	private bool _isComplete = false;

	private GrindBranch tree;
	private GrindBranch current;
	private int index;

	/// <summary>
	/// Listens to both its own choice handler and the static StoryManager.onChoice, so choices from
	/// either source reach this instance.
	/// </summary>
	public GrindChallenge (Location origin)
	{
		this.origin = origin;
		writer = new StoryWriter ();
		choiceHandler = new ChoiceHandler ();
		choiceHandler.onChoice.AddListener (OnStoryChoice);
		StoryManager.onChoice.AddListener (OnStoryEndChoice);
	}

	/// <summary>
	/// A negative seed asks for a random one; position -1 means the root branch. The data goes
	/// through Load so the tree is built at once.
	/// </summary>
	public void Create (int tier, int numberOfTries, int seed = -1)
	{
		if (writer.IsStarted) {
			writer.EndStory ();
		}
		GrindPartData data = new GrindPartData ();
		if (seed < 0) {
			data.seed = UnityEngine.Random.Range (0, System.Int32.MaxValue - 1);
		} else {
			data.seed = seed;
		}
		data.numberOfTries = numberOfTries;
		data.tier = tier;
		data.template = UnityEngine.Random.Range (0, templateIds.Count);
		data.position = -1;
		data.nodePosition = new List<int> ();
		data.visited = null;
		data.retryCount = 0;
		data.initiated = false;
		Load (data);
	}

	public void Destroy ()
	{
		foreach (string templateId in templateIds) {
			StoryManager.DestroyStory (templateId);
			Collection.RemoveStory (templateId);
			origin.RemoveStory (templateId);
		}

	}

	/// <summary>
	/// Copies the saved fields into _data, then rebuilds the tree. The Random must be re-seeded
	/// right before Build, or a different tree would come out and the saved indices would point at
	/// the wrong branches.
	/// </summary>
	public void Load (GrindPartData data)
	{
		if (data == null)
			return;
		if (_data == null)
			_data = new GrindPartData ();
		_data.seed = data.seed;
		_data.template = data.template;
		_data.initiated = data.initiated;
		_data.isComplete = data.isComplete;
		_data.position = data.position;
		_data.tier = data.tier;
		_data.numberOfTries = data.numberOfTries;
		_data.active = data.active;
		if (_data.nodePosition == null)
			_data.nodePosition = new List<int> ();
		if (data.nodePosition == null)
			data.nodePosition = new List<int> ();
		_data.nodePosition.Clear ();
		_data.nodePosition.AddRange (data.nodePosition);
		if (_data.visited == null)
			_data.visited = new List<int> ();
		if (data.visited == null)
			data.visited = new List<int> ();
		_data.visited.Clear ();
		_data.visited.AddRange (data.visited);

		random = new System.Random (_data.seed);
		Build (templateIds [_data.template], _data.numberOfTries, _data.tier);
		List<GrindBranch> gri2 = new List<GrindBranch> ();
		GetNodes (tree, gri2);

		if (gri2 != null) {
			// Visited flags from a different tree shape are dropped and rebuilt from the new tree,
			// which leaves every branch unvisited.
			if (_data.visited.Count != gri2.Count) {
				_data.visited.Clear ();
				for (int i = 0; i < gri2.Count; i++) {
					_data.visited.Add (gri2 [i].isVisited ? 1 : 0);
				}
			}
			if (gri2.Count == _data.visited.Count) {
				for (int j = 0; j < _data.visited.Count; j++) {
					gri2 [j].isVisited = _data.visited [j] > 0;
				}	
			}
		}

		current = LoadPosition (_data.position, tree);
	}

	/// <summary>
	/// Position is an index into the preorder list from GetNodes; a negative value gives the root.
	/// </summary>
	public GrindBranch LoadPosition (int position, GrindBranch tree)
	{
		List<GrindBranch> gri = new List<GrindBranch> ();
		GetNodes (tree, gri);

		return (position < 0) ? tree : gri [position];
	}

	public void SavePosition (GrindPartData data, GrindBranch current, GrindBranch tree)
	{
		List<GrindBranch> gri = new List<GrindBranch> ();
		GetNodes (tree, gri);

		data.position = (current != null) ? gri.IndexOf (current) : -1;
	}

	/// <summary>
	/// Walks up from the node to the branch node, recording the sibling index at each level except
	/// the level directly under the branch node, innermost first. A null branch or node just clears
	/// the path.
	/// </summary>
	public void SaveNodePosition (GrindPartData data, GrindBranch currentBranch, XmlNode currentNode)
	{
		List<int> np = new List<int> ();
		data.nodePosition.Clear ();
		if (currentBranch == null || currentNode == null)
			return;
		XmlNode temp = currentNode;
		while (temp != currentBranch.node) {
			if (temp.ParentNode != currentBranch.node) {
				var siblings = temp.ParentNode.ChildNodes.Cast<XmlNode> ().ToList ();
				int index = siblings.IndexOf (temp);
				np.Add (index);
			}
			temp = temp.ParentNode;
		}

		data.nodePosition.AddRange (np);
	}

	/// <summary>
	/// Refreshes visited flags in preorder before cloning, so the returned data can be fed back to
	/// Load.
	/// </summary>
	public GrindPartData Save ()
	{
		if (_data == null)
			return null;
		if (tree == null)
			return null;
		List<GrindBranch> gri = new List<GrindBranch> ();
		GetNodes (tree, gri);

		List<int> visited = new List<int> ();
		foreach (GrindBranch node in gri) {
			visited.Add (node.isVisited ? 1 : 0);
		}
		_data.visited.Clear ();
		_data.visited.AddRange (visited);


		return _data.Clone ();
	}

	/// <summary>
	/// Any tier outside 1 to 3 falls back to TIER_1.
	/// </summary>
	private TargetNum GetTargetNumByTier (int tier)
	{
		switch (tier) {
		case 1:
			return TargetNum.TIER_1;
		case 2:
			return TargetNum.TIER_2;
		case 3:
			return TargetNum.TIER_3;
		}
		return TargetNum.TIER_1;
	}

	private float GetA (int tier)
	{
		switch (tier) {
		case 1:
			return	2.8005548F;
		case 2:
			return 3.7950995F;
		case 3:
			return	4.825177F;
		default:
			return	2.8005548F;
		}
	}

	private float GetB (int tier)
	{
		switch (tier) {
		case 1:
			return	-0.97061443F;
		case 2:
			return	-0.9739398F;
		case 3:
			return	-0.9773498F;
		default:
			return	-0.97061443F;
		}
	}

	/// <summary>
	/// Callers pass the zero-based stored tier plus one, so stored tier 0 picks TIER_1 and the
	/// first A/B pair. A missing recipe leaves the tree as it was.
	/// </summary>
	private void Build (string tid, int N, int tier)
	{
		Recipe recipe;
		Collection.CookBook.Recipes.TryGetValue (tid, out recipe);
		if (recipe == null) {
			return;
		}

		XmlNode doc = Collection.Factory.CreateXmlDocument (recipe.Content);
		XmlNode correct = doc.SelectSingleNode ("//correct/story");
		XmlNode wrong = doc.SelectSingleNode ("//wrong/story");

		index = 0;
		tree = Build (random, doc);

		List<GrindBranch> gri = new List<GrindBranch> ();
		GetLeafs (tree, gri);
		// Sorting on a random bool puts leaves that drew true after those that drew false; OrderBy
		// is stable, so this is a partial shuffle.
		gri = gri.OrderBy (x => random.Next (0, 100) < 50).ToList ();

		float a = GetA (tier + 1);
		float b = GetB (tier + 1);
		// Share of correct leaves from the tier curve: (N / a) raised to 1 / b, scaled by the leaf
		// count.
		float baseProba = Mathf.Pow (N / a, 1F / b);
		int correctNum = (int)(baseProba * gri.Count);
		// With 8 leaves and stored tier 0, the count is kept between 3 and 7, so at least one leaf
		// is always wrong.
		correctNum = Mathf.Clamp (correctNum, (int)GetTargetNumByTier (tier + 1), gri.Count - 1);
		for (int i = 0; i < gri.Count; i++) {
			gri [i].isCorrect = i < correctNum;
			if (gri [i].isCorrect) {
				gri [i].node.AppendChild (correct.CloneNode (true));
			} else {
				gri [i].node.AppendChild (wrong.CloneNode (true));
			}
		}
	}

	/// <summary>
	/// The root takes its content from the first branches child; each deeper level uses the child
	/// at its depth, and recursion stops when depth reaches the number of branches children. The
	/// index field numbers branches in creation order.
	/// </summary>
	private GrindBranch Build (System.Random rand, XmlNode doc, int depth = 0, int maxDepth = 4, GrindBranch parent = null)
	{
		XmlNode branches = doc.SelectSingleNode ("//branches");
		if (parent == null) {
			maxDepth = branches.ChildNodes.Count;
			parent = Build (rand, doc, 0, maxDepth, new GrindBranch ());
		} else {
			if (depth == 0) {
				XmlNode branch = branches.ChildNodes.Item (depth);
				parent.index = index;
				index++;
				parent.node = Mature (rand, branch);
				parent.depth = depth;
				parent = Build (rand, doc, depth + 1, maxDepth, parent);
			} else if (depth > 0 && depth < maxDepth) {
				parent.children = new List<GrindBranch> ();
				XmlNode branch = branches.ChildNodes.Item (depth);
				int nodeNum = AvailableNodes (branch);
				// Upper bound is exclusive: with 4 or more list entries a node gets 2 or 3
				// children; with 3 entries it gets exactly 2.
				int childNum = rand.Next (Mathf.Min (2, nodeNum), Mathf.Min (4, nodeNum));

				for (int i = 0; i < childNum; i++) {
					var b = new GrindBranch ();
					b.parent = parent;
					b.index = index;
					index++;
					b.node = Mature (rand, branch);
					b.depth = depth + 1;
					b = Build (rand, doc, depth + 1, maxDepth, b);
					parent.children.Add (b);
				}
			}
		}

		return parent;
	}

	private void GetNodes (GrindBranch branch, List<GrindBranch> nodes)
	{
		nodes.Add (branch);
		if (branch.children != null && branch.children.Count > 0) {
			foreach (var child in branch.children) {
				GetNodes (child, nodes);
			}
		}
	}

	private void GetLeafs (GrindBranch branch, List<GrindBranch> nodes)
	{
		if (branch.children == null || branch.children.Count == 0) {
			nodes.Add (branch);
		} else {
			foreach (var child in branch.children) {
				GetLeafs (child, nodes);
			}
		}
	}

	/// <summary>
	/// Counts the entries of the first keyed list, which is how many distinct children that level
	/// can draw.
	/// </summary>
	private int AvailableNodes (XmlNode node)
	{
		XmlNode n = node.SelectSingleNode (".//list[@key]");
		return n.ChildNodes.Count;
	}

	/// <summary>
	/// Draws one entry from each list under the node, then clones the first story or choice node
	/// and fills its {id} placeholders with the drawn texts.
	/// </summary>
	private XmlNode Mature (System.Random rand, XmlNode node)
	{
		//seek out lists
		XmlNodeList lists = node.SelectNodes (".//list");
		Dictionary<string, string> map = new Dictionary<string, string> ();
		foreach (XmlNode list in lists) {
			XmlNode key = list.Attributes.GetNamedItem ("key");
			string id = list.Attributes.GetNamedItem ("id").Value;
			int num = rand.Next (0, list.ChildNodes.Count);
			StoryBlock block = writer.CreateDescription (list.ChildNodes.Item (num));
			//lists with a key do not repeat an entry once it was picked
			if (key != null && !string.IsNullOrEmpty (key.Value)) {
				// Removing the picked entry from the shared template node means later calls see
				// fewer entries.
				list.RemoveChild (list.ChildNodes.Item (num));
			}

			map.Add (id, block.text);
		}

		XmlNode story = node.SelectSingleNode (".//story | .//choice");
		story = story.CloneNode (true);
		//take the story node and replace all labels with blocks
		XmlNodeList labels = story.SelectNodes (".//description | .//title | .//subtitle");
		foreach (XmlNode label in labels) {
			foreach (KeyValuePair<string, string> tuple in map) {
				string id = "{" + tuple.Key + "}";
				int i18n;
				string text;
				// The i18n text is loaded only on the first map entry; removing the attributes
				// makes later entries work on the already-replaced InnerText, so all placeholders
				// end up filled.
				if (label != null && label.Attributes ["i18n"] != null) {
					Int32.TryParse (label.Attributes ["i18n"].Value, out i18n);
					text = Localization.Get (i18n);
					label.Attributes.RemoveAll ();
				} else {
					text = label.InnerText;
				}
				label.InnerText = text.Replace (id, tuple.Value);
			}
		}

		return story;
	}

	/// <summary>
	/// Resumes at the saved branch. A non-root branch opens on the last story element its XPath
	/// finds; the root opens on its own node.
	/// </summary>
	public void TriggerStory (Location origin, List<Person> people = null)
	{
		GrindBranch correctBranch = LoadPosition (_data.position, tree);
		XmlNode correctNode = correctBranch.node.SelectSingleNode ("(//story)[last()]");

		// Removing before adding keeps the handler from being registered twice across calls.
		writer.onRequestContent.RemoveListener (OnRequestContent);
		writer.onRequestContent.AddListener (OnRequestContent);
		StoryManager.DestroyStory (templateIds [_data.template]);
		StoryManager.CreateStory (templateIds [_data.template], writer, origin, people);

		current = null;
		_data.retryCount = 0;
		_data.initiated = true;
		if (correctBranch != tree) {
			Select (correctBranch, correctNode);
		} else {
			Select (correctBranch);
		}
	}

	/// <summary>
	/// Rebuilds the story when the writer asks for content, but only after TriggerStory has run
	/// once.
	/// </summary>
	private void OnRequestContent ()
	{
		if (!_data.initiated)
			return;

		TriggerStory (origin);
	}

	/// <summary>
	/// Does nothing until a story was started and a non-root position was saved. Destroy clears
	/// every template's story first so only the chosen one is recreated.
	/// </summary>
	public void Continue ()
	{
		if (tree == null)
			return;
		if (_data == null)
			return;
		if (!_data.initiated)
			return;
		if (_data.position < 0)
			return;
		GrindBranch correctBranch = LoadPosition (_data.position, tree);
		XmlNode correctNode = correctBranch.node.SelectSingleNode ("(//story)[last()]");

		writer.onRequestContent.RemoveListener (OnRequestContent);
		writer.onRequestContent.AddListener (OnRequestContent);

		Destroy ();

		StoryManager.CreateStory (templateIds [_data.template], writer, origin, null);

		current = null;
		if (correctBranch != tree) {
			writer.StartStory ();
			Select (correctBranch, correctNode);
		} else {
			writer.StartStory ();
			Select (correctBranch);
		}
	}

	/// <summary>
	/// Counts only correct branches that are visited; isCorrect is only set on leaves.
	/// </summary>
	private bool CalculateWin ()
	{
		int targetNum = (int)GetTargetNumByTier (_data.tier + 1);
		int visitedNum = CalculateVisited ();
		return visitedNum >= targetNum;
	}

	private int CalculateVisited ()
	{
		int visitedNum = 0;
		List<GrindBranch> gri = new List<GrindBranch> ();
		GetNodes (tree, gri);
		foreach (GrindBranch node in gri) {
			if (node.isCorrect && node.isVisited) {
				visitedNum++;
			}
		}
		return visitedNum;
	}

	/// <summary>
	/// A parent counts as visited once all its children are; this repeats up the tree and can also
	/// clear a parent's flag.
	/// </summary>
	private void PropagateVisited (GrindBranch branch)
	{
		if (branch.parent == null) {
			return;
		}
		GrindBranch parent = branch.parent;
		bool allVisited = true;
		foreach (GrindBranch br in parent.children) {
			allVisited &= br.isVisited;
		}
		parent.isVisited = allVisited;
		if (parent.isVisited) {
			PropagateVisited (parent);
		}
	}

	/// <summary>
	/// Replaces _data with a fresh clone holding the new flags, then asks the game to autosave.
	/// </summary>
	private void Visit (GrindBranch branch)
	{
		branch.isVisited = true;
		PropagateVisited (branch);
		_data = Save ();
		Game.Instance.ScheduleAutoSave ();
	}

	/// <summary>
	/// isEnd finishes a leaf: without retry it ends the story, clears the saved position, raises
	/// onComplete(false) and, on a win, adds the ending story and sends analytics. With retry it
	/// clears the position and reopens the root.
	/// </summary>
	private void Select (GrindBranch branch, XmlNode node = null, bool isEnd = false, bool isRetry = false)
	{
		if (isEnd) {
			Visit (branch);
			if (!isRetry) {
				writer.EndStory ();
				current = null;
				SavePosition (_data, current, tree);
				SaveNodePosition (_data, current, null);
				onComplete.Invoke (challengeType, false);
				if (CalculateWin ()) {
					CreateEndingStory (templateIds [_data.template], origin, new List<Person> ());
					AnalyticsManager.SendEvent ("story_end", new Dictionary<string, object> () {
						{ "story_id", string.Format ("pirate_grind_challenge_{0}", _data.tier + 1) },
						{ "choice_count", -1 },
						{ "time", -1 }
					});
				}
			} else {
				current = null;
				SavePosition (_data, current, tree);
				SaveNodePosition (_data, current, null);
				Select (tree, null);
			}
		} else if (branch != null) {

			if (node == null) {
				node = branch.node;
			}

			XmlNode n = null;

			// Picking again inside the current branch only updates the node path; entering a new
			// branch also saves its position.
			if (current != null && current == branch) {
				n = node.SelectSingleNode ("//story");
				SaveNodePosition (_data, branch, n);
			} else {
				current = branch;
				n = node;
				SavePosition (_data, current, tree);
				SaveNodePosition (_data, current, n);
			}



			if (branch != null) {
				//check if we need to end the story (aka. branch is a leaf)
				if (branch.children == null || branch.children.Count == 0) {
					Visit (branch);
				}
			}
			if (n != null) {
				StoryPage nextPage = StoryPart.Interpret (node, writer, choiceHandler, origin);
				if (nextPage.Blocks != null) {
					foreach (StoryBlock block in nextPage.Blocks) {
						if (block.hasText && !string.IsNullOrEmpty (block.text)) {
							// {coins} becomes the count of visited correct leaves and {maxcoins}
							// the tier's target.
							block.text = block.text.Replace ("{coins}", CalculateVisited ().ToString ());
							block.text = block.text.Replace ("{maxcoins}", ((int)GetTargetNumByTier (_data.tier + 1)).ToString ());
						}
					}
				}
				XmlNodeList choices = n.SelectNodes ("./choice");
				// Inline XML choices take priority; otherwise the page lists the child branches,
				// with visited ones shown disabled. Each choice carries its branch so
				// OnStoryChoice knows where to go.
				if (choices != null && choices.Count > 0) {
					nextPage.Choices.Clear ();
					writer.UsePage (nextPage);
					ProcessChoiceRetries (choices);
					foreach (XmlNode childNode in choices) {
						StoryChoice choice = choiceHandler.Create (node, childNode, origin);
						choice.AddContent ("branch", branch);
						writer.AddChoice (choice);
					}
					writer.EndPage (null);
				} else {
					current = null;
					writer.UsePage (nextPage);
					// This filters branch.children itself, so branches removed here also leave the
					// tree.
					ProcessChoiceRetries (branch.children);
					foreach (GrindBranch br in branch.children) {
						StoryChoice choice = choiceHandler.Create (node, br.node, origin);
						if (br.isVisited) {
							choice.look.Type = choice.type = ChoiceType.Disabled;
						}
						choice.AddContent ("branch", br);
						writer.AddChoice (choice);
					}
					writer.EndPage (null);
				}
			}
		}
	}

	/// <summary>
	/// With retryCount 0 or 1, ad choices are dropped (returns false) and cost nodes removed; at 2
	/// the cost modifier becomes -10.0; from 3 on it becomes -40.0.
	/// </summary>
	public bool ModifyChoice (XmlNode node)
	{
		XmlNode ad = node.SelectSingleNode ("./ad");
		XmlNode cost = node.SelectSingleNode ("./cost");
		int numPaymentRetires = 2;
		int numAdRetries = 1;
		if (_data.retryCount >= numPaymentRetires + numAdRetries) {
			if (cost != null) {
				XmlNode itemModifier = cost.SelectSingleNode ("./itemModifier");
				itemModifier.Attributes.GetNamedItem ("current").Value = ("-40.0");
			}
		} else if (_data.retryCount >= numPaymentRetires) {
			if (cost != null) {
				XmlNode itemModifier = cost.SelectSingleNode ("./itemModifier");
				itemModifier.Attributes.GetNamedItem ("current").Value = ("-10.0");
			}
		} else {
			if (ad != null) {
				return false;
			} else if (cost != null) {
				cost.ParentNode.RemoveChild (cost);
			}
		}
		return true;
	}

	private void ProcessChoiceRetries (List<GrindBranch> branchList)
	{
		if (branchList == null) {
			return;
		}
		int count = branchList.Count;
		// Walking backwards keeps the remaining indices valid while items are removed.
		for (int idx = count - 1; idx >= 0; idx--) {
			XmlNode childNode = branchList [idx].node;
			if (!ModifyChoice (childNode)) {
				branchList.RemoveAt (idx);
			}
		}
	}

	private void ProcessChoiceRetries (XmlNodeList nodeList)
	{
		int count = nodeList.Count;
		for (int idx = count - 1; idx >= 0; idx--) {
			XmlNode childNode = nodeList.Item (idx);
			if (!ModifyChoice (childNode)) {
				childNode.ParentNode.RemoveChild (childNode);
			}
		}
	}

	/// <summary>
	/// Handles choices from the static StoryManager event; only a grind meta id of "complete" is
	/// acted on.
	/// </summary>
	private void OnStoryEndChoice (StoryChoice choice = null)
	{
		if (choice != null) {
			if (choice.HasFlag (ChoiceType.Escape)
			    || choice.HasFlag (ChoiceType.End)) {
				Dictionary<string, object> data = choice.content as Dictionary<string, object>;
				object metaRaw = null;
				if (data.TryGetValue ("meta", out metaRaw)) {
					object grind = choice.GetMeta (GRIND_META);
					if (grind != null) {
						Dictionary<string, object> grinddict = grind as Dictionary<string, object>;
						if (grinddict != null) {
							object idRaw = null;
							grinddict.TryGetValue ("id", out idRaw);
							string id = idRaw as string;
							switch (id) {
							case "complete":
								onComplete.Invoke (challengeType, true);
								break;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// End or escape choices go by their grind meta id; other choices move to the branch they
	/// carry; a null choice restarts at the root.
	/// </summary>
	private void OnStoryChoice (StoryChoice choice = null)
	{
		if (choice != null) {
			if (choice.HasFlag (ChoiceType.Escape)
			    || choice.HasFlag (ChoiceType.End)) {
				Dictionary<string, object> data = choice.content as Dictionary<string, object>;

				object branchesRaw;
				GrindBranch nextBranch;

				object nextStage = null;
				XmlNode nextNode = null;

				if (data.TryGetValue ("next", out nextStage)) {
					nextNode = nextStage as XmlNode;
				}

				if (data.TryGetValue ("branch", out branchesRaw)) {
					nextBranch = branchesRaw as GrindBranch;

					object metaRaw = null;
					if (data.TryGetValue ("meta", out metaRaw)) {
						object grind = choice.GetMeta (GRIND_META);
						if (grind != null) {
							Dictionary<string, object> grinddict = grind as Dictionary<string, object>;
							if (grinddict != null) {
								object idRaw = null;
								grinddict.TryGetValue ("id", out idRaw);
								string id = idRaw as string;
								switch (id) {
								case "correct":
									Select (nextBranch, nextNode, true, false);
									break;
								case "wrong":
									Select (nextBranch, nextNode, true, false);
									break;
								case "retry":
									Select (nextBranch, nextNode, true, true);
									// Incremented after Select, so the root page reopened by this
									// retry is built with the previous count.
									_data.retryCount++;
									break;
								case "complete":
									onComplete.Invoke (challengeType, true);
									break;
								}
							}
						}
					}
				}
			} else {
				Dictionary<string, object> data = choice.content as Dictionary<string, object>;

				object branchesRaw;
				object nextStage = null;
				XmlNode nextNode = null;

				if (data.TryGetValue ("next", out nextStage)) {
					nextNode = nextStage as XmlNode;
				}

				if (data.TryGetValue ("branch", out branchesRaw)) {
					Select (branchesRaw as GrindBranch, nextNode);
				}
			}
		} else {
			Select (tree, null);
		}
	}

	/// <summary>
	/// Throws when the recipe is missing, unlike Build, which returns quietly.
	/// </summary>
	private XmlDocument LoadTemplate (string templateId)
	{
		XmlDocument doc = new XmlDocument ();
		if (!Collection.CookBook.Recipes.TryGetValue (templateId, out Recipe grindRecipe)) {
			throw new Exception ("The grind template does not exist");
		}
		doc.LoadXml (grindRecipe.Content);

		return doc;
	}

	/// <summary>
	/// Wraps the template's ending story in a new recipe with a fixed id and adds the built story
	/// to the location and the collection.
	/// </summary>
	private void CreateEndingStory (string template, Location location, List<Person> people)
	{
		XmlDocument doc = LoadTemplate (template);

		XmlNode n = null;

		n = doc.SelectSingleNode ("//ending/story");

		Recipe temp = new Recipe ();
		temp.Group = "story";
		temp.Content = Collection.Factory.CreateXmlString (n);
		temp.Id = "story_pirate_grind_ending";
		Base b = Collection.Factory.Create (temp);

		if (b != null) {
			Story story = b as Story;
			story.Generated = "Grind";
			story.Location = location;
			story.Progress = 0.5F;
			story.People = people;
			story.Id = temp.Id;
			story.IgnoreInterupt = true;
			location.AddStory (story);
			Collection.AddStory (story.Id, story);
		}
	}


}
