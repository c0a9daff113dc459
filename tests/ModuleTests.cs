/*
 * Tests drive the mod through the example host: each test loads the module, may change the
 * settings it read, launches a fresh world and picks menu options by id, then checks gold,
 * influence, troops, parties and the console output. Each Launch replaces Campaign.Current, so a
 * test can relaunch to try other settings with a clean world.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using Xunit;

// The world and the settings are static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tornado.Tests
{
    public class ModuleTests
    {
        /// <summary>
        /// Each test gets its own writer, and the assertions search all of its text, so a message
        /// printed earlier in the same test still counts.
        /// </summary>
        private readonly StringWriter output = new StringWriter();

        public ModuleTests()
        {
            Console.SetOut(output);
        }

        /// <summary>
        /// Loads the module as the game does, lets a test change the settings it read, and
        /// launches a campaign in the example's world.
        /// </summary>
        private static CampaignGameStarter Launch(int gold = 20000, int influence = 100, int skill = 50, Action<Settings> change = null)
        {
            var module = Host.Load();
            // The change must come after Load, which reads Settings.xml, and before Host.Launch,
            // where OnGameStart passes the settings to the behaviors.
            change?.Invoke(Start.settings);
            return Host.Launch(module, gold, influence, skill);
        }

        private static Settlement At(string name)
        {
            // First throws when no settlement has the name; villages can be entered this way too.
            Settlement settlement = Settlement.All.First(s => s.Name.ToString() == name);
            Host.Enter(settlement);
            return settlement;
        }

        /// <summary>
        /// Opens the menu and picks the option; false when the option isn't shown.
        /// </summary>
        private static bool Pick(CampaignGameStarter starter, string menu, string option)
        {
            // The menu is switched even when the option then turns out to be hidden, and running
            // an option may switch it again.
            GameMenu.SwitchToMenu(menu);
            GameMenuOption shown = starter.Menus[menu].ShownOptions().FirstOrDefault(o => o.Id == option);
            shown?.Run();
            return shown != null;
        }

        private static bool HasOption(CampaignGameStarter starter, string menu, string text)
        {
            // Looks at every option, whatever its condition, by text with variables filled.
            return starter.Menus[menu].Options.Any(o => o.Text.ToString() == text);
        }

        [Fact]
        public void The_module_reads_its_settings_and_adds_its_options_to_the_game_menus()
        {
            CampaignGameStarter starter = Launch();
            // Two is the daily limit that Settings.xml beside the test supplies.
            Assert.Equal(2, Start.settings.RecruitNobleDailyLimit);
            Assert.True(HasOption(starter, "town_backstreet", "Recruit mercenaries"));
            Assert.True(HasOption(starter, "town_keep", "To the aristocracy"));
            Assert.True(HasOption(starter, "hideout_place", "Try to bribe"));

            // Without HideoutTrigger the hideout behavior is never added, so no bribe option
            // exists at all.
            starter = Launch(change: settings => settings.HideoutTrigger = false);
            Assert.False(HasOption(starter, "hideout_place", "Try to bribe"));
        }

        [Fact]
        public void Mercenaries_join_for_gold()
        {
            CampaignGameStarter starter = Launch(gold: 500);
            At("Oakford");
            Pick(starter, "town_backstreet", "tornado_town_tavern_recruit_mercenaries");
            // 500 gold is too little; the menu stays open and nothing is bought.
            Assert.Contains("Not enough gold!", output.ToString());
            Assert.Equal("town_backstreet", Campaign.Current.CurrentMenu);

            // The troops are drawn at random, so a few recruitments show what may join.
            for (int i = 0; i < 20; i++)
            {
                // Gold is reset each round, so 2000 left proves each recruitment costs exactly
                // 3000.
                Hero.MainHero.Gold = 5000;
                Assert.True(Pick(starter, "tornado_town_tavern_recruit_main", "tornado_town_tavern_recruit_3000"));
                Assert.Equal(2000, Hero.MainHero.Gold);
            }
            Assert.NotEmpty(MobileParty.MainParty.MemberRoster);
            // In this world only Caravan Guard, Hired Blade and Free Captain pass: Sellsword is
            // below tier 3 and the Wanderer is a hero.
            Assert.All(MobileParty.MainParty.MemberRoster.Keys, troop => Assert.True(troop.Occupation == Occupation.Mercenary && troop.Tier >= 3 && !troop.IsHero));

            starter = Launch(change: settings => settings.RecruitOnlyMercenary = false);
            At("Oakford");
            for (int i = 0; i < 20; i++)
            {
                Hero.MainHero.Gold = 5000;
                Pick(starter, "tornado_town_tavern_recruit_main", "tornado_town_tavern_recruit_3000");
            }
            // With RecruitOnlyMercenary off, some of 20 random draws are expected to bring a
            // gangster.
            Assert.Contains(MobileParty.MainParty.MemberRoster.Keys, troop => troop.Occupation == Occupation.Gangster);
        }

        [Fact]
        public void Nobles_join_for_influence_and_their_price_in_gold()
        {
            CampaignGameStarter starter = Launch();
            Settlement town = At("Oakford");
            Pick(starter, "town_keep", "tornado_town_keep_recruit_nobles");
            Assert.Equal("tornado_town_keep_recruit_main", Campaign.Current.CurrentMenu);
            Assert.True(Pick(starter, "tornado_town_keep_recruit_main", "tornado_town_keep_recruit_3"));
            var roster = MobileParty.MainParty.MemberRoster;
            Assert.Equal(10, roster.Values.Sum());
            // Every noble is one of the Squire's upgrade targets, Lancer or Sergeant, both tier 3,
            // so the wage stub prices each at 10 * 4 * 4 = 160 and ten of them at 1600, leaving
            // 18400 gold.
            Assert.All(roster.Keys, troop => Assert.Contains(troop, town.Culture.EliteBasicTroop.UpgradeTargets));
            // Option 3 costs 30 influence at the default ratio, from 100 down to 70.
            Assert.Equal(70f, Hero.MainHero.Clan.Influence);
            int price = roster.Sum(troop => Campaign.Current.Models.PartyWageModel.GetTroopRecruitmentCost(troop.Key, Hero.MainHero) * troop.Value);
            Assert.Equal(20000 - price, Hero.MainHero.Gold);

            starter = Launch(change: settings => settings.RecruitNobleCostRatio = 2);
            At("Oakford");
            Pick(starter, "tornado_town_keep_recruit_main", "tornado_town_keep_recruit_3");
            // A ratio of 2 doubles the influence cost to 60, leaving 40.
            Assert.Equal(40f, Hero.MainHero.Clan.Influence);

            starter = Launch(gold: 100);
            At("Oakford");
            // 100 gold can't pay the 1600 price, so neither gold, influence nor troops change.
            Pick(starter, "tornado_town_keep_recruit_main", "tornado_town_keep_recruit_3");
            Assert.Contains("Not enough gold!", output.ToString());
            Assert.Equal(100f, Hero.MainHero.Clan.Influence);
            Assert.Equal(100, Hero.MainHero.Gold);
            Assert.Empty(MobileParty.MainParty.MemberRoster);
        }

        [Fact]
        public void Noble_recruitment_stops_at_the_daily_limit_until_the_next_day()
        {
            CampaignGameStarter starter = Launch();
            At("Oakford");
            Assert.True(Pick(starter, "tornado_town_keep_recruit_main", "tornado_town_keep_recruit_2"));
            Assert.True(Pick(starter, "tornado_town_keep_recruit_main", "tornado_town_keep_recruit_2"));
            // The third pick in a day finds the option hidden, since the limit read from
            // Settings.xml is two.
            Assert.False(Pick(starter, "tornado_town_keep_recruit_main", "tornado_town_keep_recruit_2"));
            Pick(starter, "town_keep", "tornado_town_keep_recruit_nobles");
            Assert.Contains("Today's recruitment has been exhausted!", output.ToString());
            Assert.Equal("town_keep", Campaign.Current.CurrentMenu);

            CampaignEvents.DailyTickEvent.Invoke();
            Assert.True(Pick(starter, "tornado_town_keep_recruit_main", "tornado_town_keep_recruit_2"));
            // The daily tick resets the count; three successful picks give 30 troops in all.
            Assert.Equal(30, MobileParty.MainParty.MemberRoster.Values.Sum());
        }

        [Fact]
        public void The_keep_of_another_faction_turns_the_player_away()
        {
            CampaignGameStarter starter = Launch();
            At("Redwall");
            // Redwall belongs to Southreach, while the hero's clan is in Northmark.
            Pick(starter, "town_keep", "tornado_town_keep_recruit_nobles");
            Assert.Contains("Not in the same faction as the current city!", output.ToString());
            Assert.Equal("town_keep", Campaign.Current.CurrentMenu);
        }

        [Fact]
        public void A_bribe_clears_the_hideout_on_success_and_keeps_the_gold_on_failure()
        {
            CampaignGameStarter starter = Launch(skill: 100);
            Settlement hideout = At("Hideout");
            Assert.True(Pick(starter, "hideout_place", "tornado_hideout_place_bribe"));
            Assert.True(Pick(starter, "tornado_hideout_place_bribe_main", "tornado_hideout_place_bribe_main_troop"));
            // The bribe costs 1000 of the 20000 gold.
            Assert.Equal(19000, Hero.MainHero.Gold);
            Assert.Equal(new[] { "Lost Pilgrims" }, hideout.Parties.Select(party => party.Name.ToString()));
            // Millbrook, at squared distance 900, is the nearest village with a notable and gains
            // 2; Farwater, at 3600, gains nothing.
            Assert.Equal(2, Settlement.All.First(s => s.Name.ToString() == "Millbrook").Notables[0].RelationWithPlayer);
            Assert.Equal(0, Settlement.All.First(s => s.Name.ToString() == "Farwater").Notables[0].RelationWithPlayer);
            Assert.False(hideout.Hideout.IsSpotted || hideout.IsVisible);
            Assert.Null(Settlement.CurrentSettlement);
            Assert.Null(Campaign.Current.CurrentMenu);

            starter = Launch(skill: 0);
            hideout = At("Hideout");
            Pick(starter, "tornado_hideout_place_bribe_main", "tornado_hideout_place_bribe_main_troop");
            Assert.Contains("Persuasion failed!", output.ToString());
            // With no skill the bribe fails, yet the 1000 is still paid and both bandit parties
            // stay.
            Assert.Equal(19000, Hero.MainHero.Gold);
            Assert.Equal(2, hideout.Parties.Count(party => party.IsBandit));
        }

        private class HideoutQuest : QuestBase
        {
            /// <summary>
            /// The hideout is held in a non-public field, the kind TornadoUtils.ForceGet reads by
            /// name.
            /// </summary>
            private readonly Settlement _targetHideout;

            public HideoutQuest(Settlement targetHideout)
            {
                _targetHideout = targetHideout;
            }
        }

        private class OtherQuest : QuestBase
        {
        }

        [Fact]
        public void A_quest_that_targets_the_hideout_hides_the_bribe()
        {
            CampaignGameStarter starter = Launch();
            Settlement hideout = At("Hideout");
            // A quest of another kind leaves the bribe shown.
            Campaign.Current.QuestManager.Quests.Add(new OtherQuest());
            Assert.True(Pick(starter, "hideout_place", "tornado_hideout_place_bribe"));

            Campaign.Current.QuestManager.Quests.Add(new HideoutQuest(hideout));
            Assert.False(Pick(starter, "hideout_place", "tornado_hideout_place_bribe"));
        }
    }
}
