/*
 * Adds two ways to recruit in towns. In the backstreet, "Recruit mercenaries" opens a submenu
 * where a fixed gold price buys a random batch of mercenary troops, and gangster troops too when
 * the setting allows. In the keep, "To the aristocracy" opens a submenu where influence plus gold
 * buys upgrades of the town culture's elite basic troop at tiers 2 to 5. Noble recruitment is
 * limited per day by recruitCount against maxRecruitCount, and DailyTick resets the count. The
 * constructor fixes the limit and cost ratio and publishes the influence costs as text variables
 * that the keep option labels use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors.Towns;
using TaleWorlds.Core;
using TaleWorlds.Localization;


namespace Tornado
{
    class TornadoRecruitMenu : PlayerTownVisitCampaignBehavior
    {
        /// <summary>
        /// Counts noble recruitments since the last daily tick. It is held only in this object and
        /// shared across all towns, so the daily limit is global rather than per town.
        /// </summary>
        private int recruitCount = 0;
        /// <summary>
        /// These defaults are always overwritten by the constructor.
        /// </summary>
        private int maxRecruitCount = 2;
        private int recruitRatio = 1;

        /// <summary>
        /// Influence cost for a noble tier: ratio times the table entry times ten, e.g. ratio 1,
        /// tier 3 gives 1*3*10 = 30. Tier must be 1..9 or the table lookup throws.
        /// </summary>
        private int GetRecruitCost(int tier)
        {
            return recruitRatio * recruitCost[tier - 1] * 10;
        }
        /// <summary>
        /// Indexed by tier minus one. Tier 1 costs nothing, and with ratio 2 a tier-5 recruit costs
        /// 2*10*10 = 200 influence.
        /// </summary>
        private readonly int[] recruitCost = { 0, 1, 3, 6, 10, 15, 25, 40, 60 };

        public TornadoRecruitMenu(int maxRecruitCount, int recruitRatio)
        {
            this.maxRecruitCount = maxRecruitCount;
            this.recruitRatio = recruitRatio;

            // The costs are published once here; recruitRatio never changes after construction, so
            // the label values stay correct.
            GameTexts.SetVariable("TORNADO_RECRUIT_NOBLE_COST_LV2", GetRecruitCost(2));
            GameTexts.SetVariable("TORNADO_RECRUIT_NOBLE_COST_LV3", GetRecruitCost(3));
            GameTexts.SetVariable("TORNADO_RECRUIT_NOBLE_COST_LV4", GetRecruitCost(4));
            GameTexts.SetVariable("TORNADO_RECRUIT_NOBLE_COST_LV5", GetRecruitCost(5));
        }

        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, new Action<CampaignGameStarter >(this.OnSessionLaunched));
            CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, new Action(this.DailyTick));
        }
        private void DailyTick()
        {
            // The notice appears only if at least one noble recruitment happened since the last
            // reset; the count is then cleared in every case.
            if(recruitCount!=0)
            {
                TornadoUtils.Print("{=a49871ae}It is now possible to recruit new noble soldiers");
            }

            recruitCount = 0;
        }

        private void OnSessionLaunched(CampaignGameStarter campaignGameSystemStarter)
        {
            campaignGameSystemStarter.AddGameMenuOption(
                "town_backstreet",
                "tornado_town_tavern_recruit_mercenaries",
                "{=8d9fa709}Recruit mercenaries",
                new GameMenuOption.OnConditionDelegate(SetIcon),
                new GameMenuOption.OnConsequenceDelegate((f) => {
                    // The entry is always shown, and the click only requires 1000 gold, which is
                    // the cheapest price in the submenu.
                    if(Hero.MainHero.Gold<1000)
                    {
                        TornadoUtils.Print("{=ff2edf0b}Not enough gold!");
                        return;
                    }

                    GameMenu.SwitchToMenu("tornado_town_tavern_recruit_main");
                }),
                false, 
                0, 
                false);
            campaignGameSystemStarter.AddGameMenu("tornado_town_tavern_recruit_main", "{=9742020f}As long as you have enough money, no matter what you do, there are plenty of greedy people to follow your lead.", null, GameOverlays.MenuOverlayType.None, GameMenu.MenuFlags.None, null);
            // The first argument of Recruit is both the price and the budget for the batch; the
            // second is the minimum troop tier.
            campaignGameSystemStarter.AddGameMenuOption("tornado_town_tavern_recruit_main", "tornado_town_tavern_recruit_1000", "{=b7739b0a}Spend 1000 gold to recruit", new GameMenuOption.OnConditionDelegate(money_check_1000), Recruit(1000, 2), false, -1, false);
            campaignGameSystemStarter.AddGameMenuOption("tornado_town_tavern_recruit_main", "tornado_town_tavern_recruit_3000", "{=aaca2722}Spend 3000 gold to recruit", new GameMenuOption.OnConditionDelegate(money_check_3000), Recruit(3000, 3), false, -1, false);
            campaignGameSystemStarter.AddGameMenuOption("tornado_town_tavern_recruit_main", "tornado_town_tavern_recruit_5000", "{=7d97c52b}Spend 6000 gold to recruit", new GameMenuOption.OnConditionDelegate(money_check_5000), Recruit(6000, 4), false, -1, false);
            campaignGameSystemStarter.AddGameMenuOption("tornado_town_tavern_recruit_main", "tornado_town_tavern_recruit_10000", "{=b5490866}Spend 10000 gold to recruit", new GameMenuOption.OnConditionDelegate(money_check_10000), Recruit(10000, 4), false, -1, false);
            campaignGameSystemStarter.AddGameMenuOption("tornado_town_tavern_recruit_main", "tornado_town_arena_back", "{=88b3fce9}Back to the tavern", new GameMenuOption.OnConditionDelegate(back_on_condition), new GameMenuOption.OnConsequenceDelegate((f) =>
            {
                GameMenu.SwitchToMenu("town_backstreet");
            }), true, -1, false);


            //城堡
            campaignGameSystemStarter.AddGameMenuOption(
                "town_keep",
                "tornado_town_keep_recruit_nobles",
                "{=e25ae956}To the aristocracy",
                new GameMenuOption.OnConditionDelegate(SetIcon),
                new GameMenuOption.OnConsequenceDelegate((f) => {
                    // Checks run in this order: daily limit, influence for the cheapest tier (2),
                    // then faction. The first failure sets the message shown.
                    if (this.recruitCount >= maxRecruitCount)
                    {
                        TornadoUtils.Print("{=c99c5d91}Today's recruitment has been exhausted!");
                        return;
                    }
                    else if (Hero.MainHero.Clan.Influence < GetRecruitCost(2))
                    {
                        TornadoUtils.Print("{=4586bc60}Not enough influence!");
                        return;
                    }
                    // Factions are compared by their name text, not by object identity.
                    if(Hero.MainHero.Clan.MapFaction.Name != Settlement.CurrentSettlement.MapFaction.Name)
                    {
                        TornadoUtils.Print("{=a7f9800a}Not in the same faction as the current city!");
                        return;
                    }
                    GameMenu.SwitchToMenu("tornado_town_keep_recruit_main");
                }),
                false, 
                0, 
                false
             );
            campaignGameSystemStarter.AddGameMenu("tornado_town_keep_recruit_main", "{=4034134b}You come to the noble college, in front of the passers-by, between the eyebrows all show extraordinary, try to use your influence here to attract some of the best in the world.", null, GameOverlays.MenuOverlayType.None, GameMenu.MenuFlags.None, null);
            campaignGameSystemStarter.AddGameMenuOption("tornado_town_keep_recruit_main", "tornado_town_keep_recruit_2", "{=d4a61db1}Spend{TORNADO_RECRUIT_NOBLE_COST_LV2} influence to recruit nobles lv2", new GameMenuOption.OnConditionDelegate(influence_check_2), RecruitNoble(2), false, -1, false);
            campaignGameSystemStarter.AddGameMenuOption("tornado_town_keep_recruit_main", "tornado_town_keep_recruit_3", "{=6ee9ab84}Spend{TORNADO_RECRUIT_NOBLE_COST_LV3} influence to recruit nobles lv3", new GameMenuOption.OnConditionDelegate(influence_check_3), RecruitNoble(3), false, -1, false);
            campaignGameSystemStarter.AddGameMenuOption("tornado_town_keep_recruit_main", "tornado_town_keep_recruit_4", "{=80440f1f}Spend{TORNADO_RECRUIT_NOBLE_COST_LV4} influence to recruit nobles lv4", new GameMenuOption.OnConditionDelegate(influence_check_4), RecruitNoble(4), false, -1, false);
            campaignGameSystemStarter.AddGameMenuOption("tornado_town_keep_recruit_main", "tornado_town_keep_recruit_5", "{=57c10f04}Spend{TORNADO_RECRUIT_NOBLE_COST_LV5} influence to recruit nobles lv5", new GameMenuOption.OnConditionDelegate(influence_check_5), RecruitNoble(5), false, -1, false);
            campaignGameSystemStarter.AddGameMenuOption("tornado_town_keep_recruit_main", "tornado_town_arena_back", "{=ae06dc8b}Back to the castle", new GameMenuOption.OnConditionDelegate(back_on_condition), new GameMenuOption.OnConsequenceDelegate((f) =>
            {
                GameMenu.SwitchToMenu("town_keep");
            }), true, -1, false);
        }

        /// <summary>
        /// Always visible; it only sets the Recruit icon.
        /// </summary>
        private bool SetIcon(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Recruit;
            return true;
        }

        private GameMenuOption.OnConsequenceDelegate RecruitNoble(int tier)
        {
            return new GameMenuOption.OnConsequenceDelegate((f) =>
            {
                // Influence and the limit are checked again here, because the menu condition only
                // controls visibility.
                int cost = GetRecruitCost(tier);
                //检查剩余影响点
                if (Hero.MainHero.Clan.Influence < cost)
                {
                    TornadoUtils.Print("{=4586bc60}Not enough influence!");
                    return;
                }
                if (this.recruitCount >= maxRecruitCount)
                {
                    TornadoUtils.Print("{=c99c5d91}Today's recruitment has been exhausted!");
                    return;
                }

                // Walks the upgrade tree from the culture's elite basic troop, one level per pass,
                // until the first troop of the level reaches the tier. base_troops then holds
                // every troop of that level. For example, an elite basic troop two tiers below the
                // target takes two passes and ends on all of its second-level upgrades.
                CharacterObject final_trooper = Settlement.CurrentSettlement.Culture.EliteBasicTroop;

                List<CharacterObject> base_troops = new List<CharacterObject>();
                base_troops.Add(final_trooper);
                while (final_trooper.Tier < tier)
                {
                    List<CharacterObject>troops=new List<CharacterObject>();
                    foreach (var item in base_troops)
                    {
                        troops.AddRange(item.UpgradeTargets);
                    }
                    final_trooper = troops[0];
                    base_troops = troops;
                }

                // Seeding with the tier repeats the same count sequence for that tier each time.
                // The troop order is shuffled with Guid.NewGuid, so which troop gets which count
                // still varies.
                Random random = new Random(tier);

                string msg = " ";
                // The target is 10 troops. Each troop rolls 0 to 4 and the last one in the list
                // takes whatever remains. The loop stops once total reaches 0 or less, so a final
                // roll can overshoot: rolls 4, 4, 1, 4 stop at total -3, which gives 13 troops.
                int total = 10;
                int i = 0,spend=0;
                Hashtable record = new Hashtable();
                foreach (CharacterObject troop in base_troops.OrderBy(x => Guid.NewGuid()).ToList())
                {
                    int count = random.Next(5);
                    // i counts every troop, including those that rolled 0, so the last troop in
                    // the shuffled list always receives the rest. With a single troop, it receives
                    // all 10.
                    if (++i == base_troops.Count())
                    {
                        count = total;
                    }
                    if (count > 0)
                    {
                        msg += troop.Name.ToString() + "*" + count.ToString() + " ";
                        total -= count;

                        // The gold price comes from the game's wage model: recruitment cost per
                        // troop times count, summed over the batch.
                        spend += Campaign.Current.Models.PartyWageModel.GetTroopRecruitmentCost(troop, Hero.MainHero) * count;
                        StatisticsDataLogHelper.AddLog(StatisticsDataLogHelper.LogAction.RecruitTroopFromVillage,count);

                        record.Add(troop, count);
                        if (total <= 0)
                        {
                            break;
                        }
                    }
                }
                //检查剩余金钱
                if (Hero.MainHero.Gold < spend)
                {
                    TornadoUtils.Print("{=ff2edf0b}Not enough gold!");
                    return;
                }

                // Influence is taken first, then gold; the troops are added afterwards, and only
                // then is the day's count raised.
                Hero.MainHero.Clan.Influence -= cost;
                GameTexts.SetVariable("TORNADO_RECRUIT_NOBLE_COST_Influence", cost);
                TornadoUtils.Print("{=864d7fdc}Spend {TORNADO_RECRUIT_NOBLE_COST_Influence} influence");

                TornadoUtils.ChangePlayerGold(-spend);

                foreach (CharacterObject troop in record.Keys)
                {
                    MobileParty.MainParty.AddElementToMemberRoster(troop, (int)record[troop]);
                }
                this.recruitCount += 1;
                GameTexts.SetVariable("TORNADO_RECRUIT_NOBLE_COST_cc", msg);
                // The remaining chances are the limit minus the count used, for example 2 - 1 = 1
                // after the first recruitment of the day.
                GameTexts.SetVariable("TORNADO_RECRUIT_NOBLE_COST_last", maxRecruitCount - recruitCount);
                TornadoUtils.Print("{=ae8d83c3}Successfully recruited nobles {TORNADO_RECRUIT_NOBLE_COST_cc} pay attention to check the army size, there are {TORNADO_RECRUIT_NOBLE_COST_last} opportunities today");
            });
        }
        private bool influence_check_2(MenuCallbackArgs args)
        {
            return influence_check(args, 2);
        }
        private bool influence_check_3(MenuCallbackArgs args)
        {
            return influence_check(args, 3);
        }
        private bool influence_check_4(MenuCallbackArgs args)
        {
            return influence_check(args,4);
        }
        private bool influence_check_5(MenuCallbackArgs args)
        {
            return influence_check(args,5);
        }
        private bool influence_check(MenuCallbackArgs args,int tier)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Recruit;
            // Shows a tier option only when today's limit is not reached, the clan has that tier's
            // influence cost, and the town belongs to the player's faction by name.
            return (recruitCount < maxRecruitCount)&& Hero.MainHero.Clan.Influence >= GetRecruitCost(tier) && 
                (Hero.MainHero.Clan.MapFaction.Name == Settlement.CurrentSettlement.MapFaction.Name);
        }

        /// <summary>
        /// Gold-based mercenary recruitment. gold is paid up front; tier is the minimum
        /// troop tier. Gold is taken before any troop is chosen, and is not returned if the list is
        /// empty.
        /// </summary>
        private static GameMenuOption.OnConsequenceDelegate Recruit(int gold,int tier)
        {
            return new GameMenuOption.OnConsequenceDelegate((f) =>
            {
                if (Hero.MainHero.Gold < gold)
                {
                    TornadoUtils.Print("{=ff2edf0b}Not enough gold!");
                    return;
                }
                TornadoUtils.ChangePlayerGold(-gold);

                // Keeps regular, non-hero, non-template troops of at least the given tier whose
                // occupation is Mercenary, or Gangster when RecruitOnlyMercenary is false. The
                // list is then shuffled.
                var characters = CharacterObject.FindAll((character) => {
                    return ((!Start.settings.RecruitOnlyMercenary && character.Occupation==Occupation.Gangster)|| character.Occupation == Occupation.Mercenary) 
                    && character.Tier >= tier 
                    && character.IsRegular && !character.IsHero
                    && !character.IsChildTemplate;
                }).OrderBy(x => Guid.NewGuid()).ToList();

                // Seeding with the tier repeats the same count sequence per tier; the shuffle
                // above varies which troop receives each count.
                Random random = new Random(tier);
                string status = " ";
                int remaining = gold;
                foreach (var character in characters)
                {
                    int num = random.Next(5);
                    if (num > 0)
                    {
                        status += character.Name.ToString() + "*" + num.ToString() + " ";
                        // The budget only decides when to stop; the player always pays the full
                        // fixed price. Each pick uses up tier*150 per troop. With 1000 gold, a
                        // tier-2 troop times 2 leaves 400, then a tier-3 troop times 1 leaves -50
                        // and ends the loop after 3 troops.
                        remaining -= character.Tier * 150 * num;
                        StatisticsDataLogHelper.AddLog(StatisticsDataLogHelper.LogAction.RecruitTroopFromVillage, num);
                        MobileParty.MainParty.AddElementToMemberRoster(character, num);
                        if (remaining <= 0)
                        {
                            break;
                        }
                    }
                }
                GameTexts.SetVariable("TORNADO_RECRUIT_NOBLE_COST_cc2", status);
                TornadoUtils.Print("{=84f8de20}Successfully recruited mercenaries {TORNADO_RECRUIT_NOBLE_COST_cc2} pay attention to check the army size");
            });
        }


        private bool money_check(MenuCallbackArgs args, int gold)
        {
            // Sets the Recruit icon and shows the option when the hero has at least the given
            // gold.
            args.optionLeaveType = GameMenuOption.LeaveType.Recruit;
            return Hero.MainHero.Gold >= gold;
        }
        private bool money_check_1000(MenuCallbackArgs args)
        {
            return money_check(args, 1000);
        }
        private bool money_check_3000(MenuCallbackArgs args)
        {
            return money_check(args, 3000);
        }
        private bool money_check_5000(MenuCallbackArgs args)
        {
            return money_check(args, 5000);
        }
        private bool money_check_10000(MenuCallbackArgs args)
        {
            return money_check(args, 10000);
        }

        private static bool back_on_condition(MenuCallbackArgs args)
        {
            // Always visible; it shows the Leave icon.
            args.optionLeaveType = GameMenuOption.LeaveType.Leave;
            return true;
        }
    }
}
