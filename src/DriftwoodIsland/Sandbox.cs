/*
 * Debug helper that changes game data directly and then refreshes the affected views. Its methods
 * raise or unlock resources and person skills, unlock objects by id, switch world feature flags,
 * spawn birds, create stories, and build or open card packs. Changes to data objects go through
 * Refresh, which asks Game for the views tied to the changed objects and refreshes each of them.
 * The flag setters refresh nothing, except UseParts, which redraws the explore view. Story
 * creation reads the inspector fields triggerID, peopleIds and storyIds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using System.Linq;
using System.Collections;
using System.Xml.Serialization;

namespace DriftwoodIsland
{
    [Serializable]
    /// <summary>
    /// Sandboxスクリプトで使う処理、変数は全部ここに。
    /// </summary>
    public class Sandbox : MonoBehaviour
    {
        /// <summary>
        /// Person ids that CreateStory resolves and passes to every story it creates.
        /// </summary>
        public List<string> peopleIds = new List<string>();

        /// <summary>
        /// Story ids that CreateStory starts in list order, one every 0.1 seconds.
        /// </summary>
        public List<string> storyIds = new List<string>();

        public string storyID = string.Empty;

        /// <summary>
        /// ストーリーのトリガーのID
        /// </summary>
        public string triggerID = string.Empty;

        /// <summary>
        /// アンロックのID
        /// </summary>
        public string unlockStr = string.Empty;

        /// <summary>
        /// キャラクターの欲しい状態
        /// </summary>
        public string wantStr = string.Empty;

        /// <summary>
        /// ストーリーのgain文字列
        /// </summary>
        [Multiline]
        [TextArea]
        public string gainXml = string.Empty;

        public SkillType birdType = SkillType.intelligence;

        public RarityType rarityType;

        /// <summary>
        /// Last pack built by CreateBooster, which can be passed to OpenBooster.
        /// </summary>
        public List<CardInfo> currentBooster;

        public TextAsset textAsset;

        /// <summary>
        /// チュートリアルをキャンセルする。
        /// </summary>
        public void CancelTutorial()
        {
            Game.Tutorial.Cancel();
        }

        /// <summary>
        /// すべてのリソースを増やして解放し、すべてのキャラクターの能力を増やす。
        /// </summary>
        public void GodMode()
        {
            var resources = Collection.GetGroup<Resource>("resource");

            resources.ForEach(x =>
            {
                // Each resource gains 100 capacity and 100 stock, and is unlocked whether or not
                // it was locked before.
                x.Amount.Max += 100;
                x.Amount.RawCurrent += 100;
                x.Unlock();
            });

            var people = Collection.GetGroup<Data.Person>("person");

            people.ForEach(x =>
            {
                foreach (var item in x.Skills)
                {
                    // Skills with a positive maximum grow by 10 on both max and current; skills
                    // with a max of 0 or less are left unchanged.
                    if (item.Max > 0)
                    {
                        item.Max += 10;
                        item.RawCurrent += 10;
                    }
                }
            });

            // Converted to the base type because Refresh takes a List of Base.
            Refresh(resources.ConvertAll(x => (Base)x));
            Refresh(people.ConvertAll(x => (Base)x));
        }

        public void Unlock(string id)
        {
            Base obj = Collection.GetObject(id);
            obj.Unlock();
            Refresh(obj);
        }

        public void Unlock(List<string> ids)
        {
            foreach (string id in ids)
            {
                Unlock(id);
            }
        }

        public void UseNewBuyerPack()
        {
            Collection.World.UseNewBuyerPack = true;
        }

        public void UseParts()
        {
            Collection.World.UseParts = true;
            Game.ExploreView.Refresh();
        }

        public void UseGarden()
        {
            Collection.World.UseGarden = true;
        }

        public void UseBottle()
        {
            Collection.World.UseBottle = true;
        }

        public void UseSteamEngine()
        {
            Collection.World.UseSteamEngine = true;
        }

        private void Refresh(Base obj)
        {
            // Wraps one object in a list so single and group changes share the same refresh path.
            Refresh(new List<Base>() { obj });
        }

        /// <summary>
        /// 指定したオブジェクトに応じてビューを更新する。
        /// </summary>
        private void Refresh(List<Base> list)
        {
            // 状態だけで影響を受けるビューを獲得する

            List<BasicView> views = Game.GetGroupsToBeRefreshed(list);

            foreach (BasicView view in views)
            {
                view.Refresh();
            }
        }

        public void CheckWant(string id)
        {
            
        }

        /// <summary>
        /// Generates a bird with the given skill type and rarity
        /// </summary>
        /// <param name="birdType">Bird's skill</param>
        /// <param name="rarityType">Bird's rarity</param>
        public void GenerateBird(SkillType birdType, RarityType rarityType)
        {
            Bird bird = GardenHelper.GenerateBird(birdType, rarityType);

            // The bird is added to the collection first, then the people view is refreshed and the
            // new bird selected.
            Collection.AddObject(bird);

            Game.PeopleView.Refresh();

            Game.PeopleView.Group.Select(bird);
        }

        public void CreateStory()
        {
            // An empty triggerID gives no trigger object, and a trigger that is not a Location
            // also ends up as a null location after the cast below.
            Data.Base obj = string.IsNullOrEmpty(triggerID) ? null : Data.Collection.GetObject(triggerID);

            // A null peopleIds list passes null people to each story.
            List<Data.Person> people = peopleIds != null ? peopleIds.ConvertAll(Data.Collection.GetObject<Data.Person>).ToList() : null;

            Data.Location location = obj as Data.Location;

            StartCoroutine(CreateStoryWithDelay(storyIds, location, people));
        }

        private IEnumerator CreateStoryWithDelay(List<string> storyIds, Location location, List<Data.Person> people)
        {
            foreach (var storyId in storyIds)
            {
                StoryManager.CreateStory(storyId, location, people, 1);

                // Stories are spaced 0.1 seconds apart rather than all being created in one frame.
                yield return new WaitForSeconds(0.1f);
            }
        }

        public void CreateBooster()
        {
            // Builds a pack and keeps it in currentBooster without opening it.
            currentBooster = GardenHelper.CreateCardPack(false);
        }

        /// <summary>
        /// For testing card packs
        /// </summary>
        public void OpenBooster(List<CardInfo> booster)
        {
            GardenHelper.OpenCardPackFromStore(booster);
        }
    }
}
