using System.Text.RegularExpressions;
using DriftwoodIsland.Data;
using PathologicalGames;
using PlayerStandIn;
using UnityEngine;
using Xunit;
using Classic = VelmeRel.Game.Garden;
using Winter = VelmeRel.Game.GardenWinter;

namespace DriftwoodIsland.Tests
{
    /// <summary>
    /// The two garden mini-games, opened as the game opens them (the garden button, a story's garden) and played on
    /// their boards; and the speech bubble, which comes from the views pool and goes back through its tweens.
    /// </summary>
    [Collection(GameStateCollection.Name)]
    public class GardenJobsTests
    {
        /// <summary>
        /// The garden objects are made under their dialogs, and Unity names an instantiated copy
        /// with "(Clone)".
        /// </summary>
        private const string ClassicPath = "DialogGarden/GameGarden(Clone)";
        private const string WinterPath = "DialogGardenWinter/GameGardenWinter(Clone)";

        // Tells a story at a location with the debug tools' story tester (its two input fields and its button).
        private static void Tell(Player player, string story, string location)
        {
            player.Execute("call /StoryTester/locationInputField InputField.set_text " + location);
            player.Execute("call /StoryTester/storyInputField InputField.set_text " + story);
            player.Execute("click /StoryTester/startButton");
            player.Execute("tick 3");
        }

        // Picks the logbook's choice whose button shows the text, as a tap on it calls its inspector-wired OnButtonClick.
        private static void Choose(Player player, string text)
        {
            Match m = Regex.Match(player.Execute("show LogbookView"), @"(LogbookChoiceButton\d+) \[Button, LogbookButton\]\s*\n\s*textField[^\n]*" + Regex.Escape(text));
            Assert.True(m.Success, "no choice " + text);
            player.Execute("call " + m.Groups[1].Value + " LogbookButton.OnButtonClick");
            player.Execute("tick 3");
        }

        // The garden popup's OK button (wired to GardenPopup.OnOkClick in the garden prefab).
        private static void Ok(Player player, string garden)
        {
            // The exact reply proves that the popup and its handler were found.
            Assert.Equal("called GardenPopup.OnOkClick", player.Execute("call " + garden + "/popup GardenPopup.OnOkClick"));
            player.Execute("tick 3");
        }

        private static float Amount(string id) => Collection.GetObject<Item>(id).Amount.Current;

        // Tinker's story opens the garden (and gives five extra moves); the HUD's garden button opens its dialog.
        private static Classic.GameGarden OpenClassic(Player player)
        {
            Tell(player, "story_tinker_garden_unlock", "explore_jungle");
            Choose(player, Localization.Get(30054));
            Assert.True(Collection.World.UseGarden);
            Assert.Equal("clicked /GardenButton/button", player.Execute("click GardenButton/button"));
            player.Execute("tick 1.5");
            // The first popup is the intro. Its OK shows the level's goal, whose OK starts play.
            Assert.Contains(Localization.Get(32114), player.Execute("show " + ClassicPath + "/popup"));
            Ok(player, ClassicPath);
            // the level's goal, by its text id
            Assert.Contains("\"木槿花\"", player.Execute("show " + ClassicPath + "/popup"));
            Ok(player, ClassicPath);
            return Object.FindObjectOfType<Classic.GameGarden>();
        }

        /// <summary>
        /// "H" with a digit gives the digit, anything else 0: "H2" → 2, while "E" and "V" → 0.
        /// </summary>
        private static int Grown(string state) => state.Length == 2 && state[0] == 'H' ? state[1] - '0' : 0;

        // Puts the classic garden's piece where most of its parts grow a plant (or dig out vermin) and fewest undo one.
        private static void PlaceBest(Player player, Classic.GameGarden garden)
        {
            Classic.GardenPiece piece = garden.storageMain.item;
            // best starts at int.MinValue, so a place scoring below zero still beats having no
            // place.
            int w = piece.tiles.GetLength(0), h = piece.tiles.GetLength(1), best = int.MinValue;
            Vector2 bestPosition = default;
            for (int y = 0; y < garden.sizeY; y++)
                for (int x = 0; x < garden.sizeX; x++)
                {
                    // This centres the piece over tiles x..x+w-1 and y..y+h-1, with y going down
                    // as negative. With w 2 at x 3 and tileSizeX 1, the centre is at 4.
                    piece.dragPositionPersp = new Vector2((x + w * 0.5f) * garden.board.tileSizeX, -(y + h * 0.5f) * garden.board.tileSizeY);
                    if (garden.board.CanDrop(piece, false) == Classic.Droppable.NO) continue;
                    int score = 0;
                    for (int py = 0; py < h; py++)
                        for (int px = 0; px < w; px++)
                        {
                            // A null cell lies outside the piece's shape and changes nothing.
                            if (piece.tiles[px, py] == null) continue;
                            Classic.GardenTile tile = garden.board.tiles[x + px, y + py];
                            // A shovel scores +1 for digging out vermin (V), 0 on "E", and −4 for
                            // undoing an H2. Any other step scores the state it brings: 2 for H2,
                            // 0 for E.
                            Classic.GardenStateTransition step = tile.state.GetTransition(garden, piece.tiles[px, py].addition, tile.stateRepeats);
                            // a step up the hibiscus' chain counts by how near the harvest it brings; undoing a plant costs twice that
                            if (step == garden.transitionShovel) score += tile.state.id == "V" ? 1 : tile.state.id == "E" ? 0 : -2 * Grown(tile.state.id);
                            else if (step != garden.transitionNone) score += Grown(step.state);
                        }
                    // The comparison is strict, so on a tie the first place in the scan stays, top
                    // row first.
                    if (score > best) { best = score; bestPosition = piece.dragPositionPersp; }
                }
            // best is still int.MinValue only when no position let the piece drop.
            Assert.True(best > int.MinValue, "no place for the piece on " + garden.board.Encode());
            piece.dragPositionPersp = bestPosition;
            // The piece is dropped straight on the board at the chosen position, as the end of a
            // drag would drop it.
            garden.board.Drop(piece);
            player.Execute("tick 0.5");
        }

        [Fact]
        public void ClassicGarden() => NewProcess.Run<GardenJobsTests>(nameof(ClassicGardenBody));

        public static void ClassicGardenBody()
        {
            Player player = GameStart.NewGame();
            Classic.GameGarden garden = OpenClassic(player);
            Assert.Equal(1, garden.model.level.level);
            Assert.Equal(1, garden.model.specialFiveMoves);
            // the specials unlock after their levels: a new piece after the first
            Assert.Contains("\"在1级解锁\"", player.Execute("show " + ClassicPath + "/buttonDiscard"));

            // Level 1 hands out a hibiscus, water and sun; each is dragged onto the tile (1, 2) (the piece rides above
            // the finger, so the finger goes to the tile below it). The hibiscus grows and is harvested.
            Classic.GardenTile tile = garden.board.tiles[1, 2];
            // The tile's state after each of the three drops: H1, H2, then E once harvested.
            string[] grown = { "H1", "H2", "E" };
            for (int i = 0; i < 3; i++)
            {
                player.Execute("drag " + ClassicPath + "/panel/storage/GardenPiece " + ClassicPath + "/board/GardenTile[5]");
                player.Execute("tick 0.5");
                Assert.Equal(grown[i], tile.state.id);
                // Each drop costs a move: 10 → 9, 8, 7.
                Assert.Equal(9 - i, garden.model.level.moves);
            }
            Assert.Equal(1, garden.model.level.GetGoal(Classic.GardenProduceType.HIBISKUS).amount);

            // The level ends; its reward (common essence) reaches the game through OnReward and is shown in the popup.
            player.Execute("tick 3");
            Assert.False(garden.model.running);
            string popup = player.Execute("show " + ClassicPath + "/popup");
            Assert.Contains(Localization.Get(32122), popup);
            Assert.Contains("EssenceItemView", popup);
            // The level's reward is 10 common essence.
            Assert.Equal(10f, Amount("resource_essence"));

            // Collecting it starts level 2, which the game saves with the extra moves.
            Ok(player, ClassicPath);
            Assert.Equal(2, garden.model.level.level);
            // After level 1, the discard button can be used.
            Assert.Equal("called Button.get_interactable = True", player.Execute("call " + ClassicPath + "/buttonDiscard/button Button.get_interactable"));
            Classic.GardenSaveGame save = Classic.GardenSaveGame.FromJson(Collection.LoadGardenData("garden"));
            Assert.Equal(2, save.levelId);
            // The story's extra moves are still unused, and they are saved.
            Assert.Equal(1, save.specialFiveMoves);

            player.Execute("call " + ClassicPath + " GameGarden.OnCloseClick");
            player.Execute("tick 1");
            Assert.False(DialogGarden.instance.IsVisible);

            // The garden as the third level's win leaves it: the fourth level's reward shows the essence people in the shop.
            // (The pieces come by chance: a fixed seed.)
            Collection.SaveGardenData("garden", new Classic.GardenSaveGame { levelId = 4 }.ToJson());
            // The seed is set before the garden opens, so its pieces come the same on every run.
            UnityEngine.Random.InitState(1);
            player.Execute("call GardenButton GardenButton.OnClick");
            player.Execute("tick 1.5");
            Ok(player, ClassicPath);
            garden = Object.FindObjectOfType<Classic.GameGarden>();
            // Each placement costs a move, so the loop below ends on a win or when the moves run
            // out.
            Assert.Equal(4, garden.model.level.level);
            while (garden.model.running) PlaceBest(player, garden);
            player.Execute("tick 3");
            Assert.Contains(Localization.Get(32122), player.Execute("show " + ClassicPath + "/popup"));
            Ok(player, ClassicPath);
            // The last level follows.
            Assert.Equal(5, garden.model.level.level);
            player.Execute("call " + ClassicPath + " GameGarden.OnCloseClick");
            player.Execute("tick 1");
            player.Execute("call /PeopleButton PeopleButton.OnClick");
            // The essence people are in the shop after level 4's reward.
            Assert.Contains("essence_shop_item_lucy", player.Execute("show /Game/shopView/personCategory"));
        }

        [Fact]
        public void ClassicGardenOutOfMoves() => NewProcess.Run<GardenJobsTests>(nameof(ClassicGardenOutOfMovesBody));

        public static void ClassicGardenOutOfMovesBody()
        {
            Player player = GameStart.NewGame();
            Classic.GameGarden garden = OpenClassic(player);

            // Out of moves (the garden's debug moves setter): buying five more uses the story's extra moves first.
            player.Execute("call " + ClassicPath + " GameGarden.SetMoves 0");
            player.Execute("tick 3");
            Assert.False(garden.model.running);
            Assert.Contains(Localization.Get(32123), player.Execute("show " + ClassicPath + "/popup"));
            player.Execute("call " + ClassicPath + "/popup GardenPopup.OnBuyMovesClick");
            player.Execute("tick 1");
            Assert.True(garden.model.running);
            // The story's five extra moves are spent, taking the specials from 1 to 0.
            Assert.Equal(5, garden.model.level.moves);
            Assert.Equal(0, garden.model.specialFiveMoves);

            // Then they cost gems: confirmed, the 50 gems don't pay the 300, so the missing gems are offered instead.
            player.Execute("call " + ClassicPath + " GameGarden.SetMoves 0");
            player.Execute("tick 3");
            player.Execute("call " + ClassicPath + "/popup GardenPopup.OnBuyMovesClick");
            player.Execute("call ConfirmationView ConfirmationView.OnClickOk");
            player.Execute("tick 1");
            Assert.True(MissingView.instance.IsVisible);
            // Still 50 gems: nothing is paid while short.
            Assert.Equal(50f, Amount("resource_gem"));
            Assert.False(garden.model.running);

            // Closing the popup (its OK button is hidden for the buy button) plays the level again from the start.
            player.Execute("call " + ClassicPath + "/popup GardenPopup.OnCloseClick");
            player.Execute("tick 3");
            Assert.True(garden.model.running);
            // A restarted level has its full 10 moves.
            Assert.Equal(10, garden.model.level.moves);
        }

        // Puts the winter garden's piece where most of its parts make a step of a chain (as the piece's end of drag does).
        private static void PlaceBest(Player player, Winter.GameGarden garden)
        {
            Winter.GardenPiece piece = garden.storageMain.item;
            // best starts at -1, so a place that makes no steps still beats having no place.
            int w = piece.tiles.GetLength(0), h = piece.tiles.GetLength(1), best = -1;
            Vector2 bestPosition = default;
            for (int y = 0; y < garden.sizeY; y++)
                for (int x = 0; x < garden.sizeX; x++)
                {
                    piece.dragPositionPersp = new Vector2((x + w * 0.5f) * garden.board.tileSizeX, -(y + h * 0.5f) * garden.board.tileSizeY);
                    if (garden.board.CanDrop(piece, false) == Winter.Droppable.NO) continue;
                    int steps = 0;
                    for (int py = 0; py < h; py++)
                        for (int px = 0; px < w; px++)
                        {
                            if (piece.tiles[px, py] == null) continue;
                            Winter.GardenTile tile = garden.board.tiles[x + px, y + py];
                            Winter.GardenStateTransition step = tile.state.GetTransition(garden, piece.tiles[px, py].addition, tile);
                            // A reset or no transition doesn't count as a step.
                            if (step != garden.transitionReset && step != garden.transitionNone) steps++;
                        }
                    if (steps > best) { best = steps; bestPosition = piece.dragPositionPersp; }
                }
            Assert.True(best >= 0, "no place for the piece on " + garden.board.Encode());
            piece.dragPositionPersp = bestPosition;
            garden.board.Drop(piece);
            player.Execute("tick 0.5");
        }

        [Fact]
        public void WinterGarden() => NewProcess.Run<GardenJobsTests>(nameof(WinterGardenBody));

        public static void WinterGardenBody()
        {
            Player player = GameStart.NewGame();

            // The story on the ice floe has a garden choice: it opens the winter garden on the group winter_1.
            Tell(player, "story_winter_garden", "explore_ice");
            // the floe, shown on the map, shows its waiting garden
            player.Execute("call /Sandbox Sandbox.Unlock explore_ice");
            player.Execute("tick 1");
            Assert.Contains("GardenAnimation(Clone) [GardenAnimation]", player.Execute("show <explore_ice>"));
            Choose(player, Localization.Get(30056));
            Assert.True(DialogGardenWinter.instance.IsVisible);
            Winter.GameGarden garden = Object.FindObjectOfType<Winter.GameGarden>();
            Assert.Contains(Localization.Get(32114), player.Execute("show " + WinterPath + "/popup"));
            Ok(player, WinterPath);
            // The first level of group winter_1 is level 2 overall.
            Assert.Equal(2, garden.model.level.level);
            Assert.Equal("winter_1", garden.model.level.groupId);
            Assert.Equal(1, garden.model.level.LevelInGroup());
            Assert.Contains("\"鱼\"", player.Execute("show " + WinterPath + "/popup"));
            Ok(player, WinterPath);

            // Each piece placed costs a move; the sun melts holes and worms catch fish until the goals are reached.
            PlaceBest(player, garden);
            // One placement takes the moves from 15 to 14.
            Assert.Equal(14, garden.model.level.moves);
            while (garden.model.running) PlaceBest(player, garden);
            player.Execute("tick 3");
            Assert.True(garden.model.level.IsGoalAchieved());
            Assert.Contains("EssenceItemView", player.Execute("show " + WinterPath + "/popup"));
            // 10 common essence after the first level.
            Assert.Equal(10f, Amount("resource_essence"));

            // The group's second level, and its last: its reward is a rare kiwi, who joins the island.
            Ok(player, WinterPath);
            Assert.Equal(3, garden.model.level.level);
            Ok(player, WinterPath);
            while (garden.model.running) PlaceBest(player, garden);
            player.Execute("tick 3");
            // the bird is titled in the game's language: a rare forager
            Assert.Contains("PersonBirdView", player.Execute("show " + WinterPath + "/popup"));
            Assert.Contains("稀有 采集", player.Execute("show " + WinterPath + "/popup"));
            Ok(player, WinterPath);

            // The garden closes and the story goes on with its win branch.
            Assert.False(DialogGardenWinter.instance.IsVisible);
            // The kiwi joins the island's people as a Bird.
            Assert.Contains(Collection.GetGroup("person"), p => p is Bird);
            float food = Amount("resource_food");
            Choose(player, Localization.Get(30058));
            // The win branch gives 10 food.
            Assert.Equal(food + 10f, Amount("resource_food"));
        }

        [Fact]
        public void WinterGardenLeft() => NewProcess.Run<GardenJobsTests>(nameof(WinterGardenLeftBody));

        public static void WinterGardenLeftBody()
        {
            Player player = GameStart.NewGame();
            Tell(player, "story_winter_garden", "explore_ice");
            Choose(player, Localization.Get(30056));
            Ok(player, WinterPath);
            Ok(player, WinterPath);

            // Left before the level is won: the story goes on with its lose branch.
            player.Execute("call " + WinterPath + " GameGarden.OnCloseClick");
            player.Execute("tick 3");
            Assert.False(DialogGardenWinter.instance.IsVisible);
            // The lose branch's line is in the logbook.
            Assert.Contains(Localization.Get(30059), player.Execute("show LogbookView"));
        }

        // Refused at the full lumber camp, the third castaway gets a speech bubble from the views pool.
        private static SpeechBubble Refused(Player player)
        {
            player.Execute("click <labor_lumber>");
            player.Execute("tick 0.5");
            // The cards go 0.1 s apart, and the full camp refuses the third.
            foreach (string person in new[] { "robert", "eve", "adam" })
            {
                player.Execute("drag <person_" + person + "> <labor_lumber>");
                player.Execute("tick 0.1");
            }
            // Exactly one bubble, the refusal's.
            SpeechBubble bubble = Assert.Single(Game.BubbleView.bubbles);
            Assert.Contains(Localization.Get(327), player.Execute("show /Game/bubbleView"));
            Assert.True(PoolManager.Pools["views"].IsSpawned(bubble.transform));
            return bubble;
        }

        [Fact]
        public void SpeechBubbleTweens() => NewProcess.Run<GardenJobsTests>(nameof(SpeechBubbleTweensBody));

        public static void SpeechBubbleTweensBody()
        {
            Player player = GameStart.NewGame();
            SpeechBubble bubble = Refused(player);

            // It grows in, stays two seconds, then its sequence's OnComplete closes it, and the closing tween's
            // OnComplete takes it off the manager and back into the pool.
            player.Execute("tick 1");
            // After a second, the bubble has grown to full scale.
            Assert.Equal(Vector3.one, bubble.transform.localScale);
            Assert.Single(Game.BubbleView.bubbles);
            // Two more seconds pass its stay, so it is closed and back in the pool.
            player.Execute("tick 2");
            Assert.Empty(Game.BubbleView.bubbles);
            Assert.False(PoolManager.Pools["views"].IsSpawned(bubble.transform));
            // Despawned, it is inactive.
            Assert.False(bubble.gameObject.activeInHierarchy);
        }

        [Fact]
        public void SpeechBubblePool() => NewProcess.Run<GardenJobsTests>(nameof(SpeechBubblePoolBody));

        public static void SpeechBubblePoolBody()
        {
            Player player = GameStart.NewGame();
            SpeechBubble bubble = Refused(player);

            // Taking up a card removes every bubble at once (back into the pool); the next refusal spawns the same one.
            player.Execute("tick 1");
            // A second after the first bubble appeared, Adam is refused again.
            player.Execute("drag <person_adam> <labor_lumber>");
            player.Execute("tick 0.1");
            // Assert.Same proves that the pool handed back the same instance.
            Assert.Same(bubble, Assert.Single(Game.BubbleView.bubbles));
            Assert.True(bubble.gameObject.activeInHierarchy);
            // Reused, the bubble still points at the bubble view as its manager.
            Assert.Same(Game.BubbleView, bubble.manager);
        }
    }
}
