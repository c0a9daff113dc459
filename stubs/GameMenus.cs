// A stand-in for the game, which can't be had here: the menus that the mod adds options to, kept
// so that a host can show a menu's options whose condition holds and run a chosen one.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem
{
    public class CampaignGameStarter : IGameStarter
    {
        public List<CampaignBehaviorBase> CampaignBehaviors { get; } = new List<CampaignBehaviorBase>();
        public Dictionary<string, GameMenu> Menus { get; } = new Dictionary<string, GameMenu>();

        public void AddBehavior(CampaignBehaviorBase campaignBehavior)
        {
            CampaignBehaviors.Add(campaignBehavior);
        }

        public void AddGameMenu(string menuId, string menuText, OnInitDelegate initDelegate, GameOverlays.MenuOverlayType overlay = GameOverlays.MenuOverlayType.None, GameMenu.MenuFlags menuFlags = GameMenu.MenuFlags.None, object relatedObject = null)
        {
            // Keeps only the text in this stub; the init delegate, overlay, flags and related
            // object are ignored, unlike the game, which stores them with the menu.
            Menus[menuId] = new GameMenu(new TextObject(menuText));
        }

        /// <summary>
        /// Index 0 puts the option first, -1 last.
        /// </summary>
        public void AddGameMenuOption(string menuId, string optionId, string optionText, GameMenuOption.OnConditionDelegate condition, GameMenuOption.OnConsequenceDelegate consequence, bool isLeave = false, int index = -1, bool isRepeatable = false)
        {
            List<GameMenuOption> options = Menus[menuId].Options;
            // isLeave and isRepeatable are dropped in this stub.
            options.Insert(index < 0 ? options.Count : index, new GameMenuOption(optionId, new TextObject(optionText), condition, consequence));
        }
    }
}

namespace TaleWorlds.CampaignSystem.Overlay
{
    public static class GameOverlays
    {
        public enum MenuOverlayType
        {
            None
        }
    }
}

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public delegate void OnInitDelegate(MenuCallbackArgs args);

    public class MenuCallbackArgs
    {
        public GameMenuOption.LeaveType optionLeaveType;
    }

    public class GameMenu
    {
        public enum MenuFlags
        {
            None
        }

        public GameMenu(TextObject text)
        {
            Text = text;
        }

        public TextObject Text { get; }
        public List<GameMenuOption> Options { get; } = new List<GameMenuOption>();

        public static void SwitchToMenu(string menuId)
        {
            // Only records the id in this stub, unlike the game, which also runs the new menu's
            // init.
            Campaign.Current.CurrentMenu = menuId;
        }

        /// <summary>
        /// The options that the player sees: those whose condition holds.
        /// </summary>
        public List<GameMenuOption> ShownOptions()
        {
            return Options.Where(option => option.Condition == null || option.Condition(new MenuCallbackArgs())).ToList();
        }
    }

    public class GameMenuOption
    {
        public enum LeaveType
        {
            Default,
            Recruit,
            Leave,
            Bribe
        }

        public delegate bool OnConditionDelegate(MenuCallbackArgs args);

        public delegate void OnConsequenceDelegate(MenuCallbackArgs args);

        public GameMenuOption(string id, TextObject text, OnConditionDelegate condition, OnConsequenceDelegate consequence)
        {
            Id = id;
            Text = text;
            Condition = condition;
            Consequence = consequence;
        }

        public string Id { get; }
        public TextObject Text { get; }
        public OnConditionDelegate Condition { get; }
        public OnConsequenceDelegate Consequence { get; }

        public void Run()
        {
            Consequence?.Invoke(new MenuCallbackArgs());
        }
    }
}
