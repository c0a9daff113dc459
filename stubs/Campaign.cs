// A stand-in for the game, which can't be had here: the campaign's world and actions that the mod
// calls, doing plain work written from those calls. The host builds the world.
using System;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem
{
    public class Campaign : GameType
    {
        public Campaign()
        {
            Current = this;
        }

        public static Campaign Current { get; private set; }

        public GameModels Models { get; } = new GameModels();
        public QuestManager QuestManager { get; } = new QuestManager();

        // The world of this campaign; a new campaign starts empty, with no event listeners.
        public Hero MainHero { get; set; }
        public MobileParty MainParty { get; set; }
        public Settlement CurrentSettlement { get; set; }
        public string CurrentMenu { get; set; }
        public List<Settlement> Settlements { get; } = new List<Settlement>();
        public List<CharacterObject> Characters { get; } = new List<CharacterObject>();
        internal MbEvent<CampaignGameStarter> SessionLaunched { get; } = new MbEvent<CampaignGameStarter>();
        internal MbEvent DailyTick { get; } = new MbEvent();
    }

    public static class CampaignEvents
    {
        public static MbEvent<CampaignGameStarter> OnSessionLaunchedEvent => Campaign.Current.SessionLaunched;
        public static MbEvent DailyTickEvent => Campaign.Current.DailyTick;
    }

    /// <summary>
    /// Keeps its listeners; the host fires the event.
    /// </summary>
    public class MbEvent<T>
    {
        private readonly List<Action<T>> listeners = new List<Action<T>>();

        /// <summary>
        /// The owner is ignored in this stub, unlike the game, which keeps it with the listener so
        /// that listeners can later be removed by owner.
        /// </summary>
        public void AddNonSerializedListener(object owner, Action<T> action)
        {
            listeners.Add(action);
        }

        public void Invoke(T argument)
        {
            foreach (Action<T> listener in listeners)
            {
                listener(argument);
            }
        }
    }

    public class MbEvent : MbEvent<object>
    {
        public void AddNonSerializedListener(object owner, Action action)
        {
            AddNonSerializedListener(owner, argument => action());
        }

        public void Invoke()
        {
            Invoke(null);
        }
    }

    public interface IDataStore
    {
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();

        public abstract void SyncData(IDataStore dataStore);
    }

    public class GameModels
    {
        public PartyWageModel PartyWageModel { get; } = new PartyWageModel();
    }

    public class PartyWageModel
    {
        /// <summary>
        /// Ten gold times the square of one more than the troop's tier: tier 3 costs 160.
        /// </summary>
        public int GetTroopRecruitmentCost(CharacterObject troop, Hero buyerHero, bool withoutItemCost = false)
        {
            return 10 * (troop.Tier + 1) * (troop.Tier + 1);
        }
    }

    public class QuestManager
    {
        public List<QuestBase> Quests { get; } = new List<QuestBase>();
    }

    public abstract class QuestBase
    {
    }

    public class Kingdom
    {
        public TextObject Name { get; set; }
    }

    public class Clan
    {
        public float Influence { get; set; }
        public Kingdom MapFaction { get; set; }
    }

    public class Hero
    {
        private readonly Dictionary<SkillObject, int> skills = new Dictionary<SkillObject, int>();

        public static Hero MainHero => Campaign.Current.MainHero;

        public TextObject Name { get; set; }
        public int Gold { get; set; }
        public Clan Clan { get; set; }
        public int RelationWithPlayer { get; set; }

        public void ChangeHeroGold(int changeAmount)
        {
            Gold += changeAmount;
        }

        public int GetSkillValue(SkillObject skill)
        {
            return skills.TryGetValue(skill, out int value) ? value : 0;
        }

        public void SetSkillValue(SkillObject skill, int value)
        {
            skills[skill] = value;
        }
    }

    public enum Occupation
    {
        Soldier,
        Mercenary,
        Gangster
    }

    public class CharacterObject
    {
        public TextObject Name { get; set; }
        public int Tier { get; set; }
        public CharacterObject[] UpgradeTargets { get; set; } = new CharacterObject[0];
        public Occupation Occupation { get; set; }
        public bool IsHero { get; set; }
        public bool IsRegular => !IsHero;
        public bool IsChildTemplate { get; set; }

        public static List<CharacterObject> FindAll(Predicate<CharacterObject> predicate)
        {
            return Campaign.Current.Characters.FindAll(predicate);
        }
    }

    public class CultureObject
    {
        public CharacterObject EliteBasicTroop { get; set; }
    }

    public class Hideout
    {
        public bool IsSpotted { get; set; }
    }

    public struct Vec2
    {
        public float X;
        public float Y;

        public Vec2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float DistanceSquared(Vec2 v)
        {
            return (v.X - X) * (v.X - X) + (v.Y - Y) * (v.Y - Y);
        }
    }

    public class Settlement
    {
        public static Settlement CurrentSettlement => Campaign.Current.CurrentSettlement;
        public static List<Settlement> All => Campaign.Current.Settlements;

        public TextObject Name { get; set; }
        public Kingdom MapFaction { get; set; }
        public CultureObject Culture { get; set; }
        public Hideout Hideout { get; set; }
        public bool IsVillage { get; set; }
        public bool IsVisible { get; set; } = true;
        public Vec2 Position2D { get; set; }
        public List<MobileParty> Parties { get; } = new List<MobileParty>();
        public List<Hero> Notables { get; } = new List<Hero>();
    }

    public class MobileParty
    {
        public static MobileParty MainParty => Campaign.Current.MainParty;

        public TextObject Name { get; set; }
        public bool IsBandit { get; set; }
        public MobileParty AiBehaviorObject { get; set; }
        public Settlement CurrentSettlement { get; set; }

        /// <summary>
        /// The party's men, counted per troop.
        /// </summary>
        public Dictionary<CharacterObject, int> MemberRoster { get; } = new Dictionary<CharacterObject, int>();

        public void AddElementToMemberRoster(CharacterObject element, int numberToAdd, bool insertAtFront = false)
        {
            MemberRoster.TryGetValue(element, out int count);
            MemberRoster[element] = count + numberToAdd;
        }
    }

    public static class PlayerEncounter
    {
        public static void LeaveSettlement()
        {
            MobileParty party = MobileParty.MainParty;
            party.CurrentSettlement.Parties.Remove(party);
            party.CurrentSettlement = null;
        }

        public static void Finish(bool forcePlayerOutFromSettlement = true)
        {
            Campaign.Current.CurrentSettlement = null;
            Campaign.Current.CurrentMenu = null;
        }
    }
}

namespace TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors
{
    public class HideoutCampaignBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Registers nothing in this stub, unlike the game's behavior, which adds the hideout
        /// menus; the host adds hideout_place instead.
        /// </summary>
        public override void RegisterEvents()
        {
        }

        public override void SyncData(IDataStore dataStore)
        {
        }
    }
}

namespace TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors.Towns
{
    public class PlayerTownVisitCampaignBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Registers nothing in this stub, unlike the game's behavior, which adds the town menus;
        /// the host adds town_backstreet and town_keep instead.
        /// </summary>
        public override void RegisterEvents()
        {
        }

        public override void SyncData(IDataStore dataStore)
        {
        }
    }
}

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class DestroyPartyAction
    {
        public static void Apply(MobileParty destroyerParty, MobileParty destroyedParty)
        {
            destroyedParty.CurrentSettlement?.Parties.Remove(destroyedParty);
            destroyedParty.CurrentSettlement = null;
            // Writes to standard output, which the game's action does not.
            Console.WriteLine(destroyedParty.Name + " was destroyed.");
        }
    }

    public static class ChangeRelationAction
    {
        public static void ApplyPlayerRelation(Hero gainedRelationWith, int relation, bool affectRelatives = true, bool showQuickNotification = true)
        {
            gainedRelationWith.RelationWithPlayer += relation;
            Console.WriteLine("Your relation with " + gainedRelationWith.Name + " is now " + gainedRelationWith.RelationWithPlayer + ".");
        }
    }
}
