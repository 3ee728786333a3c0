/*
 * Checks that player statistics are copied from another set and updated by ID. Show casts each
 * statistic to an integer statistic and joins them as "id=value" in enumeration order, e.g.
 * "wins=3,losses=1".
 */
using System.Linq;
using Carbon.Online.Statistics;
using Systems.Online.Statistics;
using Xunit;

namespace Systems.Online.Tests
{
    public class PlayerStatisticsTests
    {
        private static string Show(IPlayerStatistics statistics)
        {
            // Cast throws InvalidCastException if any statistic is not an IIntegerStatistic.
            return string.Join(",", statistics.Statistics.Cast<IIntegerStatistic>().Select(stat => stat.Id + "=" + stat.Value));
        }

        [Fact]
        public void InitialiseCopiesAnothersStatistics()
        {
            var source = new PlayerStatisticsData();
            source.UpdateStat(new PlayerStatistic("wins", 3, StatisticUsageType.kUnknown));
            source.UpdateStat(new PlayerStatistic("losses", 1, StatisticUsageType.kUnknown));

            var copy = new PlayerStatisticsData();
            copy.Initialise(source);

            // The copy keeps the source's order: wins before losses.
            Assert.Equal("wins=3,losses=1", Show(copy));
        }

        [Fact]
        public void UpdateStatChangesPresentIdAndAddsNewOne()
        {
            var statistics = new PlayerStatisticsData();
            statistics.UpdateStat(new PlayerStatistic("wins", 3, StatisticUsageType.kUnknown));

            // An existing ID is changed where it stands, so "wins" stays first and the new "elo"
            // is added after it.
            statistics.UpdateStat(new PlayerStatistic("wins", 4, StatisticUsageType.kUnknown));
            statistics.UpdateStat(new PlayerStatistic("elo", 1500, StatisticUsageType.kUnknown));

            Assert.Equal("wins=4,elo=1500", Show(statistics));
        }
    }
}
