/*
 * Sets up the friend quest rules on explores: each explore gets nine wants, built from XML
 * templates with its id filled in and handed to the static Collection. UpdateFriendExplore is the
 * entry point for explores that already exist. An explore that is not a FriendExplore and lacks
 * the "v1" memory entry first loses any old wants with those ids and has the keys relocked, then
 * gets marked and its wants are registered again. GenerateFriendExplore creates a new social
 * explore with an id from GenerateId, marks it "v1" at once and registers its wants directly.
 * Within each of the three chains, the first want lists only its own key as locked, and each later
 * step also lists the earlier keys of its chain as unlocked.
 */
using DriftwoodIsland.Data;
using DorneVo;
using DriftwoodIsland.Logic;
using System.Collections.Generic;
using System.Xml;

namespace DriftwoodIsland
{
    /// <summary>
    /// Holds no state of its own; every method reads and changes game objects through Collection.
    /// </summary>
    public static class ExploreHelper
    {
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the test reads FriendExplore OR (memory
        /// present AND holds "v1"). For example, a plain Explore whose memory is ["v1"] only
        /// re-registers its wants, while a plain Explore with null memory goes through the cleanup
        /// below.
        /// </summary>
        public static void UpdateFriendExplore(Explore explore)
        {
            var birdId = explore.Id;

            if (explore is FriendExplore || explore.Memory != null && explore.Memory.Contains("v1")) 
            {
                RegisterFriendExploreWants(explore);
                return;
            }

            // Each lookup uses the same id pattern the templates in RegisterFriendExploreWants
            // give their wants, so these removals clear wants earlier registered for this explore;
            // a want that is not found is skipped.
            var wantCreateGiftOne = Collection.GetObject<Want>($"create_gift_one_{birdId}");
            if (wantCreateGiftOne != null)
                Collection.RemoveWant(wantCreateGiftOne);

            var wantCreateGiftTwo = Collection.GetObject<Want>($"create_gift_two_{birdId}");
            if (wantCreateGiftTwo != null)
                Collection.RemoveWant(wantCreateGiftTwo);

            var wantCreateGiftThree = Collection.GetObject<Want>($"create_gift_three_{birdId}");
            if (wantCreateGiftThree != null)
                Collection.RemoveWant(wantCreateGiftThree);

            var wantCreateGiftDrone = Collection.GetObject<Want>($"create_drone_{birdId}");
            if (wantCreateGiftDrone != null)
                Collection.RemoveWant(wantCreateGiftDrone);

            var wantCreateGiftKing = Collection.GetObject<Want>($"create_king_{birdId}");
            if (wantCreateGiftKing != null)
                Collection.RemoveWant(wantCreateGiftKing);

            var wantCreateGiftQueen = Collection.GetObject<Want>($"create_queen_{birdId}");
            if (wantCreateGiftQueen != null)
                Collection.RemoveWant(wantCreateGiftQueen);

            var wantCreateGiftFightOne = Collection.GetObject<Want>($"create_fight_one_{birdId}");
            if (wantCreateGiftFightOne != null)
                Collection.RemoveWant(wantCreateGiftFightOne);

            var wantCreateGiftFightTwo = Collection.GetObject<Want>($"create_fight_two_{birdId}");
            if (wantCreateGiftFightTwo != null)
                Collection.RemoveWant(wantCreateGiftFightTwo);

            var wantCreateGiftFightThree = Collection.GetObject<Want>($"create_fight_three_{birdId}");
            if (wantCreateGiftFightThree != null)
                Collection.RemoveWant(wantCreateGiftFightThree);

            // These key ids carry no explore id, so the locks act on the keys that every explore's
            // wants list, not only this explore's. With all of them locked, only the first want of
            // each chain still matches its locked and unlocked lists.
            Collection.GetObject<Key>("key_gift_1").Lock();
            Collection.GetObject<Key>("key_gift_2").Lock();
            Collection.GetObject<Key>("key_gift_3").Lock();
            Collection.GetObject<Key>("key_drone").Lock();
            Collection.GetObject<Key>("key_king").Lock();
            Collection.GetObject<Key>("key_queen").Lock();
            Collection.GetObject<Key>("key_fight_1").Lock();
            Collection.GetObject<Key>("key_fight_2").Lock();
            Collection.GetObject<Key>("key_fight_3").Lock();

            // A new list replaces the old memory outright, dropping every earlier entry, including
            // any key ids that the wants' addMemory gains recorded. The "v1" entry makes the next
            // call for this explore take the early return.
            explore.Memory = new List<string>();
            explore.Memory.Add("v1");

            RegisterFriendExploreWants(explore);
        }

        /// <summary>
        /// Builds nine wants from XML templates and then adds them to Collection, reusing one
        /// reader variable for each template. string.Format puts the explore id into every {0}. For
        /// example, id explore_social_1_abc gives the want id create_gift_one_explore_social_1_abc,
        /// triggered by that same explore.
        /// </summary>
        public static void RegisterFriendExploreWants(Explore explore)
        {
            var birdId = explore.Id;

            // First gift step. Its checks list this explore's location progress at 0.1, key_gift_1
            // locked, and none of the three gift keys in the explore's memory. Its gain records
            // key_gift_1 in memory and names story_friend_gift_1.
            var wantStringCreateOne = @"<want id=""create_gift_one_{0}"">
					<trigger>
						<one id=""{0}""/>
					</trigger>
					<check>
						<locationProgress equal=""0.1"" more=""0.1"">
							<one id=""{0}""/>
						</locationProgress>
						<locked>
							<one id=""key_gift_1"" />
						</locked>
						<noMemory id=""{0}"" >
							<one id=""key_gift_1"" />	
							<one id=""key_gift_2"" />	
							<one id=""key_gift_3"" />				
						</noMemory>
					</check>
					<gain>
					<addMemory id=""{0}"">
						<one id=""key_gift_1""/>
					</addMemory>
					<story id=""story_friend_gift_1""/>
					</gain>
					</want>";

            XmlReader reader = Collection.Factory.CreateXMLReader(string.Format(wantStringCreateOne, birdId));
            var wantCreateOne = Collection.Factory.CreateWant(reader);

            // Second gift step: it also lists key_gift_1 as unlocked and checks key_gift_2 as
            // locked before recording key_gift_2.
            var wantStringCreateTwo = @"<want id=""create_gift_two_{0}"">
						<trigger>
						<one id=""{0}""/>
						</trigger>
						<check>
							<locationProgress equal=""0.1"" more=""0.1"">
							<one id=""{0}""/>
							</locationProgress>
							<unlocked>
								<one id=""key_gift_1"" />
							</unlocked>
							<locked>
							<one id=""key_gift_2"" />
							</locked>
							<noMemory id=""{0}"" >
								<one id=""key_gift_1"" />	
								<one id=""key_gift_2"" />	
								<one id=""key_gift_3"" />				
							</noMemory>
						</check>
						<gain>
						<addMemory id=""{0}"">
							<one id=""key_gift_2""/>
						</addMemory>
						<story id=""story_friend_gift_2""/>
						</gain>
						</want>";

            reader = Collection.Factory.CreateXMLReader(string.Format(wantStringCreateTwo, birdId));
            var wantCreateTwo = Collection.Factory.CreateWant(reader);

            // Third gift step lists both earlier gift keys as unlocked. Its noMemory list is the
            // same in all three gift wants, so once any gift key is recorded in this explore's
            // memory, the rule lists none of the three as able to match until the memory is reset.
            var wantStringCreateThree = @"<want id=""create_gift_three_{0}"">
						<trigger>
						<one id=""{0}""/>
						</trigger>
						<check>
							<locationProgress equal=""0.1"" more=""0.1"">
							<one id=""{0}""/>
							</locationProgress>
							<unlocked>
								<one id=""key_gift_1"" />
								<one id=""key_gift_2"" />
							</unlocked>
							<locked>
							<one id=""key_gift_3"" />
							</locked>
							<noMemory id=""{0}"" >
								<one id=""key_gift_1"" />	
								<one id=""key_gift_2"" />	
								<one id=""key_gift_3"" />				
							</noMemory>
						</check>
						<gain>
						<addMemory id=""{0}"">
							<one id=""key_gift_3""/>
						</addMemory>
						<story id=""story_friend_gift_3""/>
						</gain>
						</want>";

            reader = Collection.Factory.CreateXMLReader(string.Format(wantStringCreateThree, birdId));
            var wantCreateThree = Collection.Factory.CreateWant(reader);

            // The bee box chain uses the drone, king and queen keys in the same locked and
            // unlocked pattern as the gift chain, starting at progress 0.3.
            var wantStringCreateDrone = @"<want id=""create_drone_{0}"">
					<trigger>
					<one id=""{0}""/>
					</trigger>
					<check>
					<locationProgress equal=""0.3"" more=""0.3"">
					<one id=""{0}""/>
					</locationProgress>
					<locked>
					<one id=""key_drone"" />
					</locked>
					<noMemory id=""{0}"" >
						<one id=""key_drone"" />	
						<one id=""key_king"" />
						<one id=""key_queen"" />			
					</noMemory>
					</check>
					<gain>
					<addMemory id=""{0}"">
						<one id=""key_drone""/>
					</addMemory>
					<story id=""story_bee_box_part_1""/>
					</gain>
					</want>";

            reader = Collection.Factory.CreateXMLReader(string.Format(wantStringCreateDrone, birdId));
            var wantCreateDrone = Collection.Factory.CreateWant(reader);

            // The king step lists key_drone as unlocked and key_king as locked, with the same 0.3
            // progress as the drone step.
            var wantStringCreateKing = @"<want id=""create_king_{0}"">
						<trigger>
						<one id=""{0}""/>
						</trigger>
						<check>

						<locationProgress equal=""0.3"" more=""0.3"">
							<one id=""{0}""/>
						</locationProgress>
						<unlocked>
							<one id=""key_drone"" />	
						</unlocked>
						<locked>
							<one id=""key_king"" />
						</locked>

						<noMemory id=""{0}"" >
							<one id=""key_drone"" />	
							<one id=""key_king"" />
							<one id=""key_queen"" />		
						</noMemory>
					
						</check>
						<gain>
						<addMemory id=""{0}"">
							<one id=""key_king""/>
						</addMemory>
						<story id=""story_bee_box_part_2""/>
						</gain>
						</want>";

            reader = Collection.Factory.CreateXMLReader(string.Format(wantStringCreateKing, birdId));
            var wantCreateKing = Collection.Factory.CreateWant(reader);

            // The queen step lists drone and king as unlocked. Its progress value is 0.1, not the
            // 0.3 of the other two bee box steps.
            var wantStringCreateQueen = @"<want id=""create_queen_{0}"">
						<trigger>
						<one id=""{0}""/>
						</trigger>
						<check>
						<locationProgress equal=""0.1"" more=""0.1"">
						<one id=""{0}""/>
						</locationProgress>
						<unlocked>
							<one id=""key_drone"" />	
							<one id=""key_king"" />
						</unlocked>
						<locked>
							<one id=""key_queen"" />
						</locked>
						<noMemory id=""{0}"" >
							<one id=""key_drone"" />	
							<one id=""key_king"" />
							<one id=""key_queen"" />		
						</noMemory>
						</check>
						<gain>
						<addMemory id=""{0}"">
							<one id=""key_queen""/>
						</addMemory>
						<story id=""story_bee_box_part_3""/>
						</gain>
						</want>";

            reader = Collection.Factory.CreateXMLReader(string.Format(wantStringCreateQueen, birdId));
            var wantCreateQueen = Collection.Factory.CreateWant(reader);

            // The fight chain repeats the pattern with key_fight_1 to key_fight_3, at progress
            // 0.99.
            var wantStringCreateFightOne = @"<want id=""create_fight_one_{0}"">
							<trigger>
							<one id=""{0}""/>
							</trigger>
							<check>
							<locationProgress equal=""0.99"" more=""0.99"">
							<one id=""{0}""/>
							</locationProgress>
							<locked>
							<one id=""key_fight_1"" />
							</locked>
							<noMemory id=""{0}"" >
								<one id=""key_fight_1"" />	
								<one id=""key_fight_2"" />
								<one id=""key_fight_3"" />			
							</noMemory>
							</check>
							<gain>
							<addMemory id=""{0}"">
								<one id=""key_fight_1""/>
							</addMemory>
							<story id=""story_friend_fight_1""/>
							</gain>
							</want>
						";

            reader = Collection.Factory.CreateXMLReader(string.Format(wantStringCreateFightOne, birdId));
            var wantCreateFightOne = Collection.Factory.CreateWant(reader);

            var wantStringCreateFightTwo = @"<want id=""create_fight_two_{0}"">
								<trigger>
								<one id=""{0}""/>
								</trigger>
								<check>
								<locationProgress equal=""0.99"" more=""0.99"">
								<one id=""{0}""/>
								</locationProgress>
								<unlocked>
								<one id=""key_fight_1"" />
								</unlocked>
								<locked>
								<one id=""key_fight_2"" />
								</locked>
								<noMemory id=""{0}"" >
									<one id=""key_fight_1"" />	
									<one id=""key_fight_2"" />
									<one id=""key_fight_3"" />			
								</noMemory>
								</check>
								<gain>
								<addMemory id=""{0}"">
									<one id=""key_fight_2""/>
								</addMemory>
								<story id=""story_friend_fight_2""/>
								</gain>
								</want>";

            reader = Collection.Factory.CreateXMLReader(string.Format(wantStringCreateFightTwo, birdId));
            var wantCreateFightTwo = Collection.Factory.CreateWant(reader);

            var wantStringCreateFightThree = @"<want id=""create_fight_three_{0}"">
								<trigger>
								<one id=""{0}""/>
								</trigger>
								<check>
								<locationProgress equal=""0.99"" more=""0.99"">
								<one id=""{0}""/>
								</locationProgress>
								<unlocked>
								<one id=""key_fight_1"" />
								<one id=""key_fight_2"" />
								</unlocked>
								<locked>
								<one id=""key_fight_3"" />
								</locked>
								<noMemory id=""{0}"" >
									<one id=""key_fight_1"" />	
									<one id=""key_fight_2"" />
									<one id=""key_fight_3"" />			
								</noMemory>
								</check>
								<gain>
								<addMemory id=""{0}"">
									<one id=""key_fight_3"" />
								</addMemory>
								<story id=""story_friend_fight_3""/>
								</gain>
								</want>";

            reader = Collection.Factory.CreateXMLReader(string.Format(wantStringCreateFightThree, birdId));
            var wantCreateFightThree = Collection.Factory.CreateWant(reader);

            // Every want is added only after all nine have been built from their templates.
            Collection.AddWant(wantCreateOne);
            Collection.AddWant(wantCreateTwo);
            Collection.AddWant(wantCreateThree);
            Collection.AddWant(wantCreateKing);
            Collection.AddWant(wantCreateDrone);
            Collection.AddWant(wantCreateQueen);
            Collection.AddWant(wantCreateFightOne);
            Collection.AddWant(wantCreateFightTwo);
            Collection.AddWant(wantCreateFightThree);
        }

        /// <summary>
        /// Creates, registers and wires up a new friend explore for one social connection.
        /// </summary>
        public static void GenerateFriendExplore(FriendConnection friendConnection)
        {
            var id = GenerateId(friendConnection);

            // Interpolated verbatim string: {id} and the text from Localization.Get(156) are
            // inserted, and doubled quotes become literal quotes. The title carries both the i18n
            // key 156 and the text looked up with that same key. The discover block lists an
            // amount max of 300 and a duration of 50 minutes.
            var string_ = $@"
			<explore id=""{id}"">
				<iconInfo>
					<icon id=""explore_sea""/>
					<groupIcon id=""icons_explore_sys""/>
				</iconInfo>
				<descriptionInfo>
					<title i18n=""156"">{Localization.Get(156)}</title>
					<description></description>
				</descriptionInfo>
				<discover>
					<amount max=""300""/>
					<duration minutes=""50""/>
				</discover>
			</explore>";

            XmlReader reader = Collection.Factory.CreateXMLReader(string_);
            // The object comes from CreateFriendExplore, so UpdateFriendExplore's type test sends
            // it straight to re-registering its wants.
            var explore = Collection.Factory.CreateFriendExplore(reader);

            // The explore is marked as generated and unlocked, and it is already in Collection
            // before any want that names its id is built or added.
            explore.Generated = "friend";

            explore.Unlock();

            Collection.AddObject(explore);

            // Sets the same "v1" marker that UpdateFriendExplore writes, on a fresh list.
            explore.Memory = new List<string>();
            explore.Memory.Add("v1");

            RegisterFriendExploreWants(explore);
        }

        /// <summary>
        /// Builds the id from the connection kind cast to int and the connection id. For example, a
        /// connection value of 2 and a connectionId of abc give explore_social_2_abc. The same
        /// connection always yields the same id.
        /// </summary>
        public static string GenerateId(FriendConnection friendConnection)
        {
            return $"explore_social_{(int)friendConnection.connection}_{friendConnection.connectionId}";
        }
    }
}
