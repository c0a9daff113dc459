/*
 * Adds a bribe path to bandit hideouts. On session launch it puts a "Try to bribe" option on the
 * hideout_place menu, which opens a submenu with three paid options and Back. Each paid option is
 * a closure built by bribe: it checks and takes gold, may roll against a skill, then raises
 * relations with nearby village notables, destroys the bandit parties in the current settlement,
 * hides the hideout and ends the player encounter. Whether the options show is decided by
 * money_check, which hides them whenever a quest's _targetHideout points at this hideout.
 */
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using TaleWorlds.Core;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Localization;

namespace Tornado
{
    class TornadoHidoutMenu : HideoutCampaignBehavior
    {
        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, new Action<CampaignGameStarter>(this.OnSessionLaunched));
        }

        private void OnSessionLaunched(CampaignGameStarter campaignGameSystemStarter)
        {
            // The entry uses the 1000-gold check, so it appears only when the cheapest bribe is
            // affordable and no quest targets this hideout.
            campaignGameSystemStarter.AddGameMenuOption(
                "hideout_place", 
                "tornado_hideout_place_bribe",
                "{=c4c75c83}Try to bribe", 
                new GameMenuOption.OnConditionDelegate(money_check_1000),
                new GameMenuOption.OnConsequenceDelegate((f) => { GameMenu.SwitchToMenu("tornado_hideout_place_bribe_main"); }),
                false,
                0,
                false);
            campaignGameSystemStarter.AddGameMenu(
                "tornado_hideout_place_bribe_main", 
                "{=745d87c2}This group of nefarious bandits, ragged clothes, yellow and thin, numb eyes do not see where the future is. Maybe you could try talking to them.", 
                null, 
                GameOverlays.MenuOverlayType.None, 
                GameMenu.MenuFlags.None, 
                null);
            // The two 1000-gold options differ only in the skill rolled; the 10000-gold option
            // passes no skill, so it always succeeds once paid.
            campaignGameSystemStarter.AddGameMenuOption("tornado_hideout_place_bribe_main", "tornado_hideout_place_bribe_main_troop", "{=8ea19b61}Send them home to farm (Charm, 1000 Gold)", new GameMenuOption.OnConditionDelegate(money_check_1000), bribe(1000, DefaultSkills.Charm), false, -1, false);
            campaignGameSystemStarter.AddGameMenuOption("tornado_hideout_place_bribe_main", "tornado_hideout_place_bribe_main_home", "{=10897f27}Let them run away from (Roguery, 1000 Gold)", new GameMenuOption.OnConditionDelegate(money_check_1000), bribe(1000, DefaultSkills.Roguery), false, -1, false);
            campaignGameSystemStarter.AddGameMenuOption("tornado_hideout_place_bribe_main", "tornado_hideout_place_bribe_main_home", "{=e653121b}Sponsor a lot of money to make them disappear (10000 Gold)", new GameMenuOption.OnConditionDelegate(money_check_10000), bribe(10000, null), false, -1, false);
            campaignGameSystemStarter.AddGameMenuOption("tornado_hideout_place_bribe_main", "tornado_hideout_place_bribe_main_back", "{=5f411223}Back", new GameMenuOption.OnConditionDelegate(back_on_condition), new GameMenuOption.OnConsequenceDelegate((f) =>
            {
                GameMenu.SwitchToMenu("hideout_place");
            }), true, -1, false);

        }

        private GameMenuOption.OnConsequenceDelegate bribe(int gold, SkillObject skill)
        {
            return new GameMenuOption.OnConsequenceDelegate((f) =>
            {
                // Gold is checked again at click time, because the menu condition only decides
                // whether the option is shown.
                if (Hero.MainHero.Gold < gold)
                {
                    TornadoUtils.Print("{=ff2edf0b}Not enough gold!");
                    return;
                }

                // Gold is taken before the roll, so a failed persuasion still loses the full
                // amount and leaves the hideout untouched.
                Hero.MainHero.ChangeHeroGold(-gold);

                if (skill!=null)
                {
                    int skillValue= Hero.MainHero.GetSkillValue(skill);
                    // Next(100) yields 0..99, so the success chance equals the skill value in
                    // percent: skill 30 succeeds on 30 of 100 values, and skill 100 or more always
                    // succeeds.
                    if (new Random().Next(100)<skillValue)
                    {
                        TornadoUtils.Print("{=a2977226}Persuasion success!");
                    }
                    else 
                    {
                        TornadoUtils.Print("{=ddfd401d}Persuasion failed!");
                        return;
                    }

                }

                SetCleanHideoutRelations(Settlement.CurrentSettlement);



                if (Settlement.CurrentSettlement.Parties.Count > 0)
                {
                    // Iterates a snapshot so the loop is unaffected if destroying a party changes
                    // Parties; only bandit parties are destroyed, and other parties stay.
                    foreach (MobileParty party in new List<MobileParty>(Settlement.CurrentSettlement.Parties))
                    {
                        if (party.IsBandit)
                        {
                            DestroyPartyAction.Apply(party.AiBehaviorObject, party);
                        }
                    }
                }
                // With its bandits gone, the hideout is marked unspotted and made invisible on the
                // map.
                Settlement.CurrentSettlement.Hideout.IsSpotted = false;
                Settlement.CurrentSettlement.IsVisible = false;
                // Leaves the settlement only when the main party is inside one, then finishes the
                // encounter in either case.
                if (MobileParty.MainParty.CurrentSettlement != null)
                {
                    PlayerEncounter.LeaveSettlement();
                }
                PlayerEncounter.Finish(true);
            });
        }

        /// <summary>
        /// Squared distance against 40*40 = 1600 selects villages within 40 map units without
        /// taking a square root. One random notable in each such village gains 2 relation, villages
        /// without notables are skipped, and the notice is shown even when no village qualified.
        /// </summary>
        private void SetCleanHideoutRelations(Settlement hideout)
        {
            //找到附近村庄 给予关系
            List<Settlement> settlements = new List<Settlement>();
            foreach (Settlement current in Settlement.All)
            {
                if (current.IsVillage && current.Position2D.DistanceSquared(hideout.Position2D) <= 40f * 40f)
                {
                    settlements.Add(current);
                }
            }
            foreach (Settlement settlement in settlements)
            {
                if (settlement.Notables.Any())
                {
                    ChangeRelationAction.ApplyPlayerRelation(settlement.Notables.GetRandomElement(), 2, true, false);
                }
            }
            MBTextManager.SetTextVariable("RELATION_VALUE", 2, false);
            InformationManager.AddQuickInformation(new TextObject("{=o0qwDa0q}Your relation increased by {RELATION_VALUE} with nearby notables."), 0, null, "");
        }


        /// <summary>
        /// Hides the bribe options for any hideout that an active quest targets, so bribing cannot
        /// bypass that quest; otherwise it shows them when the hero has at least the given gold.
        /// </summary>
        private bool money_check(MenuCallbackArgs args, int gold)
        {
            foreach (QuestBase q in Campaign.Current.QuestManager.Quests.ToList())
            {
                try
                {
                    // Any exception thrown while reading _targetHideout from a quest is ignored,
                    // and the loop moves on to the next quest.
                    Settlement targetHideout = q.ForceGet<Settlement>("_targetHideout");
                    if (targetHideout != null && targetHideout == Settlement.CurrentSettlement)
                    {
                        return false;
                    }
                }
                catch (Exception)
                {

                }
            }

            // The Bribe icon is set only after the quest scan passes; a matching quest returns
            // false before it is set.
            args.optionLeaveType = GameMenuOption.LeaveType.Bribe;
            return Hero.MainHero.Gold >= gold;
        }
        private bool money_check_1000(MenuCallbackArgs args)
        {
            return money_check(args, 1000);
        }
        private bool money_check_10000(MenuCallbackArgs args)
        {
            return money_check(args, 10000);
        }


        /// <summary>
        /// Only the base data is synced; this class adds no saved state of its own.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
            base.SyncData(dataStore);
        }

        /// <summary>
        /// Back is always visible and shows the Leave icon.
        /// </summary>
        private static bool back_on_condition(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Leave;
            return true;
        }
    }
}
