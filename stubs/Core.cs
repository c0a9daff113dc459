// A stand-in for the game, which can't be had here: only the members that the mod calls, doing
// plain work written from those calls.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.Localization
{
    public class TextObject
    {
        private readonly string text;

        public TextObject(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Drops a leading {=id} and fills each {NAME} with the value set for it.
        /// </summary>
        public override string ToString()
        {
            return Regex.Replace(Regex.Replace(text, @"^\{=[^}]*\}", ""), @"\{(\w+)\}",
                m => MBTextManager.Variables.TryGetValue(m.Groups[1].Value, out string value) ? value : m.Value);
        }
    }

    public static class MBTextManager
    {
        internal static readonly Dictionary<string, string> Variables = new Dictionary<string, string>();

        public static void SetTextVariable(string variableName, int content, bool sendClients = false)
        {
            Variables[variableName] = content.ToString();
        }
    }
}

namespace TaleWorlds.Core
{
    public static class GameTexts
    {
        public static void SetVariable(string variableName, int content)
        {
            SetVariable(variableName, content.ToString());
        }

        public static void SetVariable(string variableName, string content)
        {
            MBTextManager.Variables[variableName] = content;
        }
    }

    public class InformationMessage
    {
        public InformationMessage(string information)
        {
            Information = information;
        }

        public string Information { get; }
    }

    /// <summary>
    /// The game's message log and notices: a line each on standard output.
    /// </summary>
    public static class InformationManager
    {
        public static void DisplayMessage(InformationMessage message)
        {
            Console.WriteLine(message.Information);
        }

        /// <summary>
        /// Only the message is used in this stub; the extra time, announcer and sound are ignored,
        /// and the text goes to standard output instead of the screen.
        /// </summary>
        public static void AddQuickInformation(TextObject message, int extraTimeInMs = 0, CharacterObject announcerCharacter = null, string soundEventPath = "")
        {
            Console.WriteLine(message.ToString());
        }
    }

    public class SkillObject
    {
    }

    public static class DefaultSkills
    {
        public static SkillObject Charm { get; } = new SkillObject();
        public static SkillObject Roguery { get; } = new SkillObject();
    }

    public static class Extensions
    {
        private static readonly Random random = new Random();

        public static T GetRandomElement<T>(this IReadOnlyList<T> list)
        {
            return list[random.Next(list.Count)];
        }
    }

    /// <summary>
    /// The game's statistics log: nothing to keep here.
    /// </summary>
    public static class StatisticsDataLogHelper
    {
        public enum LogAction
        {
            RecruitTroopFromVillage
        }

        public static void AddLog(LogAction action, params object[] values)
        {
        }
    }

    public interface IGameStarter
    {
    }

    public abstract class GameType
    {
    }

    public class Game
    {
        public Game(GameType gameType)
        {
            GameType = gameType;
        }

        public GameType GameType { get; }
    }
}

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad()
        {
        }

        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
        }
    }
}
