using System.Reflection;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace Tornado
{
    static class TornadoUtils
    {
        /// <summary>
        /// Shows a text in the message log, its {=id} prefix dropped and its {VARIABLES} filled in.
        /// </summary>
        public static void Print(string text)
        {
            InformationManager.DisplayMessage(new InformationMessage(new TextObject(text).ToString()));
        }

        /// <summary>
        /// Changes the main hero's gold by the amount; a negative amount pays.
        /// </summary>
        public static void ChangePlayerGold(int amount)
        {
            Hero.MainHero.ChangeHeroGold(amount);
        }

        /// <summary>
        /// Reads a non-public instance field by name; throws when the object has no such field.
        /// </summary>
        public static T ForceGet<T>(this object obj, string fieldName)
        {
            return (T)obj.GetType().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
        }
    }
}
