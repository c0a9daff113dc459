/*
 * Reads the mod's settings once, when the module loads, and at a campaign's start adds the
 * recruiting behavior with the daily noble limit and cost ratio taken from them, plus the hideout
 * behavior only when HideoutTrigger is set.
 */
using System.IO;
using System.Xml.Serialization;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace Tornado
{
    public class Start : MBSubModuleBase
    {
        /// <summary>
        /// Shared by every game started after the load; changing it between OnSubModuleLoad and
        /// OnGameStart changes what the behaviors receive.
        /// </summary>
        public static Settings settings;

        /// <summary>
        /// Reads Settings.xml beside the mod's DLL, so a player can change the settings by editing it.
        /// </summary>
        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
            string path = Path.Combine(Path.GetDirectoryName(typeof(Start).Assembly.Location), "Settings.xml");
            // A missing Settings.xml throws here and the module fails to load.
            using (FileStream stream = File.OpenRead(path))
            {
                settings = (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
            }
        }

        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            base.OnGameStart(game, gameStarterObject);
            // Games of any other type get no behaviors.
            if (game.GameType is Campaign)
            {
                CampaignGameStarter campaignGameStarter = (CampaignGameStarter)gameStarterObject;
                campaignGameStarter.AddBehavior(new TornadoRecruitMenu(settings.RecruitNobleDailyLimit, settings.RecruitNobleCostRatio));
                if (settings.HideoutTrigger)
                {
                    campaignGameStarter.AddBehavior(new TornadoHidoutMenu());
                }
            }
        }
    }
}
