/*
 * Mutable option set with defaults; when RecruitOnlyMercenary is false, gangster troops also join
 * the mercenary recruitment pool.
 */
namespace Tornado
{
    public class Settings
    {
        public bool HideoutTrigger { get; set; } = true;
        public bool RecruitOnlyMercenary { get; set; } = true;
        public bool LordRecruitNobleTrigger { get; set; } = false;
        public int RecruitNobleCostRatio { get; set; } = 1;
        public int RecruitNobleDailyLimit { get; set; } = 2;
    }
}
