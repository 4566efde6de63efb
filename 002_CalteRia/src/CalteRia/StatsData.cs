/*
 * Lists stats as id and type pairs; STAT_INFO holds a single float stat, STAT_TIMEPLAYED.
 */
namespace CalteRia
{
    public struct StatInfo
    {
        public string ID;

        public StatType SType;

        public StatInfo(string i_id, StatType i_stype)
        {
            ID = i_id;
            SType = i_stype;
        }
    }

    internal class StatsData
    {

        public static readonly StatInfo[] STAT_INFO = { new StatInfo("STAT_TIMEPLAYED", StatType.Float) };


    }
}
