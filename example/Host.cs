// Plays the game's part, and no more: loads the module as the game does, builds a small world in
// the game's stand-in (stubs/) and lets a person use the menus by typed lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace Example
{
    public static class Host
    {
        /// <summary>
        /// Menu ids that the host adds itself before the session-launched event, so that the mod's
        /// behaviors find them when they add options; Main also accepts them as typed lines,
        /// hideout_place only at a hideout and the other two only elsewhere.
        /// </summary>
        private static readonly string[] GameMenus = { "town_backstreet", "town_keep", "hideout_place" };

        /// <summary>
        /// Reads SubModule.xml beside this program, loads the DLL and creates the class that it
        /// names, and calls OnSubModuleLoad.
        /// </summary>
        public static MBSubModuleBase Load()
        {
            // Only the first SubModule element counts; a missing DLLName or SubModuleClassType
            // element, or a missing value attribute, ends in a NullReferenceException here or on
            // the next lines.
            XElement subModule = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "SubModule.xml")).Descendants("SubModule").First();
            Assembly dll = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, subModule.Element("DLLName").Attribute("value").Value));
            // When the DLL has no type of that name, GetType gives null and CreateInstance throws
            // before any module code runs.
            var module = (MBSubModuleBase)Activator.CreateInstance(dll.GetType(subModule.Element("SubModuleClassType").Attribute("value").Value));
            // The module reads its settings here, so they exist before a caller (the tests)
            // changes them and before Launch starts a game.
            module.OnSubModuleLoad();
            return module;
        }

        /// <summary>
        /// Starts a campaign in a new world and launches the session, as the game does.
        /// </summary>
        public static CampaignGameStarter Launch(MBSubModuleBase module, int gold, int influence, int skill)
        {
            // Each new Campaign becomes Campaign.Current, and CampaignEvents reads its events from
            // it, so listeners from an earlier launch are dropped and each launch starts with a
            // fresh world.
            var campaign = new Campaign();
            BuildWorld(campaign, gold, influence, skill);
            var starter = new CampaignGameStarter();
            // The module adds its behaviors to the starter here; they are only listed until the
            // loop below has them register their listeners.
            module.OnGameStart(new Game(campaign), starter);
            foreach (CampaignBehaviorBase behavior in starter.CampaignBehaviors)
            {
                behavior.RegisterEvents();
            }
            // The menus must exist before the session-launched event fires, because adding an
            // option looks its menu up by id and throws KeyNotFoundException for an id not added.
            foreach (string menu in GameMenus)
            {
                // The text names the menu from its id, so town_keep reads "You are at town keep.";
                // no init delegate is given.
                starter.AddGameMenu(menu, "You are at " + menu.Replace('_', ' ') + ".", null);
            }
            CampaignEvents.OnSessionLaunchedEvent.Invoke(starter);
            return starter;
        }

        private static void BuildWorld(Campaign campaign, int gold, int influence, int skill)
        {
            var northmark = new Kingdom { Name = new TextObject("Northmark") };
            var southreach = new Kingdom { Name = new TextObject("Southreach") };
            // The main hero's clan belongs to Northmark, so Oakford is of the hero's faction and
            // Redwall is not; Charm and Roguery get the same value.
            campaign.MainHero = new Hero { Name = new TextObject("You"), Gold = gold, Clan = new Clan { Influence = influence, MapFaction = northmark } };
            campaign.MainHero.SetSkillValue(DefaultSkills.Charm, skill);
            campaign.MainHero.SetSkillValue(DefaultSkills.Roguery, skill);
            campaign.MainParty = new MobileParty { Name = new TextObject("Your party") };

            // Adds each troop to the campaign's list, which CharacterObject.FindAll searches, and
            // returns it so that calls can nest as upgrade targets.
            CharacterObject Troop(string name, int tier, Occupation occupation, params CharacterObject[] upgrades)
            {
                var troop = new CharacterObject { Name = new TextObject(name), Tier = tier, Occupation = occupation, UpgradeTargets = upgrades };
                campaign.Characters.Add(troop);
                return troop;
            }
            // Nested calls run innermost first, so Champion is added before Knight and Lancer
            // before Squire; the Squire upgrades to Lancer and Sergeant, both of tier 3, and every
            // settlement shares this culture.
            var culture = new CultureObject
            {
                EliteBasicTroop = Troop("Squire", 2, Occupation.Soldier,
                    Troop("Lancer", 3, Occupation.Soldier, Troop("Knight", 4, Occupation.Soldier, Troop("Champion", 5, Occupation.Soldier))),
                    Troop("Sergeant", 3, Occupation.Soldier, Troop("Man-at-arms", 4, Occupation.Soldier, Troop("Bannerman", 5, Occupation.Soldier))))
            };
            // Mercenaries of tiers 2 to 5, gangsters of tiers 2 to 4 and a tier 2 militia; the
            // Wanderer is a hero and so not regular.
            Troop("Sellsword", 2, Occupation.Mercenary);
            Troop("Caravan Guard", 3, Occupation.Mercenary);
            Troop("Hired Blade", 4, Occupation.Mercenary);
            Troop("Free Captain", 5, Occupation.Mercenary);
            Troop("Thug", 2, Occupation.Gangster);
            Troop("Enforcer", 3, Occupation.Gangster);
            Troop("Gang Boss", 4, Occupation.Gangster);
            Troop("Militia", 2, Occupation.Soldier);
            Troop("Wanderer", 4, Occupation.Mercenary).IsHero = true;

            // Notables are new heroes held only by the settlement, not added to the campaign's
            // characters.
            Settlement Place(string name, Kingdom faction, float x, float y, params string[] notables)
            {
                var settlement = new Settlement { Name = new TextObject(name), MapFaction = faction, Culture = culture, Position2D = new Vec2(x, y) };
                settlement.Notables.AddRange(notables.Select(notable => new Hero { Name = new TextObject(notable) }));
                campaign.Settlements.Add(settlement);
                return settlement;
            }
            Place("Oakford", northmark, 100, 100);
            Place("Redwall", southreach, -100, 100);
            // The hideout has no faction and starts spotted; every settlement is visible until
            // something hides it.
            Settlement hideout = Place("Hideout", null, 0, 0);
            hideout.Hideout = new Hideout { IsSpotted = true };
            foreach (string party in new[] { "Forest Bandits", "Hill Bandits", "Lost Pilgrims" })
            {
                // A party counts as bandit only by its name ending in "Bandits", so two of the
                // three are bandits and Lost Pilgrims is not.
                hideout.Parties.Add(new MobileParty { Name = new TextObject(party), IsBandit = party.EndsWith("Bandits"), CurrentSettlement = hideout });
            }
            // From the hideout at (0, 0), Millbrook's squared distance is 900, Stonefield's 800
            // and Farwater's 3600; Stonefield has no notable. Villages can't be entered by a typed
            // line.
            Place("Millbrook", northmark, 30, 0, "Headman Aldo").IsVillage = true;
            Place("Stonefield", northmark, 20, 20).IsVillage = true;
            Place("Farwater", northmark, 60, 0, "Elder Brann").IsVillage = true;
        }

        /// <summary>
        /// Puts the main party at a settlement, as the current one, with no menu open.
        /// </summary>
        public static void Enter(Settlement settlement)
        {
            MobileParty party = MobileParty.MainParty;
            // Leaving first takes the party out of the old settlement's list, so it is never
            // listed in two places; entering the same settlement again also leaves and re-adds it.
            if (party.CurrentSettlement != null)
            {
                PlayerEncounter.LeaveSettlement();
            }
            party.CurrentSettlement = settlement;
            settlement.Parties.Add(party);
            // Both the party and the campaign record the settlement; clearing the menu makes Show
            // print where the party is rather than a menu.
            Campaign.Current.CurrentSettlement = settlement;
            Campaign.Current.CurrentMenu = null;
        }

        public static void Main(string[] args)
        {
            // The arguments are gold, influence and skill, in that order, with 20000, 100 and 50
            // as defaults; an argument that isn't a number makes int.Parse throw.
            int Argument(int index, int fallback) => args.Length > index ? int.Parse(args[index]) : fallback;
            CampaignGameStarter starter = Launch(Load(), Argument(0, 20000), Argument(1, 100), Argument(2, 50));
            Campaign campaign = Campaign.Current;
            Show(starter);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                // Names match exactly after trimming, case included; villages are never matched.
                Settlement settlement = campaign.Settlements.FirstOrDefault(s => !s.IsVillage && s.Name.ToString() == line);
                Settlement current = campaign.CurrentSettlement;
                if (settlement != null)
                {
                    if (settlement.IsVisible)
                        Enter(settlement);
                    else
                        Console.WriteLine(line + " can't be entered.");
                }
                else if (GameMenus.Contains(line))
                {
                    // The two sides of the comparison must agree: at Oakford, town_keep gives
                    // false == false and opens, while hideout_place gives true == false and is
                    // refused.
                    if (current != null && (line == "hideout_place") == (current.Hideout != null))
                        GameMenu.SwitchToMenu(line);
                    else
                        Console.WriteLine("There is no " + line + " here.");
                }
                else if (int.TryParse(line, out int choice) && campaign.CurrentMenu != null)
                {
                    // Numbers count the options shown now, from 1, in the order Show printed them;
                    // a number out of range does nothing, and a number typed with no menu open
                    // falls through to the help line.
                    List<GameMenuOption> shown = starter.Menus[campaign.CurrentMenu].ShownOptions();
                    if (choice >= 1 && choice <= shown.Count)
                        shown[choice - 1].Run();
                }
                else if (line == "day")
                {
                    // Runs every daily listener that the behaviors of this launch registered.
                    CampaignEvents.DailyTickEvent.Invoke();
                }
                else
                {
                    Console.WriteLine("Type a settlement (Oakford, Redwall, Hideout), a menu (" + string.Join(", ", GameMenus) + "), an option's number or day.");
                }
                // The state is printed after every line, even one that did nothing.
                Show(starter);
            }
        }

        private static void Show(CampaignGameStarter starter)
        {
            Campaign campaign = Campaign.Current;
            if (campaign.CurrentMenu != null)
            {
                GameMenu menu = starter.Menus[campaign.CurrentMenu];
                Console.WriteLine("== " + menu.Text);
                int number = 1;
                // Conditions are checked again on each call, so an option can vanish after a
                // change such as a spent daily limit.
                foreach (GameMenuOption option in menu.ShownOptions())
                {
                    Console.WriteLine("  " + number++ + ". " + option.Text);
                }
            }
            else
            {
                Console.WriteLine(campaign.CurrentSettlement == null ? "Your party is on the map." : "You are at " + campaign.CurrentSettlement.Name + ".");
            }
            // Each troop shows as its name, a star and its count, as "Lancer*4".
            string troops = string.Join(" ", MobileParty.MainParty.MemberRoster.Select(troop => troop.Key.Name + "*" + troop.Value));
            string status = "[Gold " + Hero.MainHero.Gold + " | Influence " + Hero.MainHero.Clan.Influence + " | Troops: " + troops;
            if (campaign.CurrentSettlement != null)
            {
                status += " | Parties here: " + string.Join(", ", campaign.CurrentSettlement.Parties.Select(party => party.Name));
            }
            Console.WriteLine(status + "]");
        }
    }
}
