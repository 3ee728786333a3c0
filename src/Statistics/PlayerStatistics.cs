/*
 * Holds a player's integer statistics in a list matched by Id, filled from another
 * IPlayerStatistics and then updated one stat at a time. Statistics hands out a new list of the
 * same objects on each read.
 */
using Carbon.Online.Statistics;
using System.Collections.Generic;

namespace Systems.Online.Statistics
{
    public class PlayerStatistic : IIntegerStatistic
    {
        public string Id { get; set; }
        public int Value { get; set; }
        public StatisticUsageType Usage { get; set; }
        public StatisticValueType ValueType { get { return StatisticValueType.kInteger; } }

        public PlayerStatistic()
        {
            // Usage defaults to kUnknown, which is also what Initialise and UpdateStat leave on
            // the entries they create.
            Usage = StatisticUsageType.kUnknown;
        }

        public PlayerStatistic(string id, int value, StatisticUsageType type)
        {
            Id = id;
            Value = value;
            Usage = type;
        }
    }

    public class PlayerStatisticsData : IPlayerStatistics
    {
        public IEnumerable<IStatistic> Statistics
        {
            get
            {
                return mStatistics
                    .ConvertAll(
                        input => (IStatistic)input
                    );
            }
        }

        private List<PlayerStatistic> mStatistics;

        public PlayerStatisticsData()
        {
            mStatistics = new List<PlayerStatistic>();
        }


        /// <summary>
        /// Appends a copy of each incoming stat's Id and Value; nothing already held is cleared or
        /// matched by Id first.
        /// </summary>
        public void Initialise(IPlayerStatistics statistics)
        {
            foreach (IIntegerStatistic statistic in statistics.Statistics)
            {
                var playerStatistic = new PlayerStatistic
                {
                    Id = statistic.Id,
                    Value = statistic.Value
                };

                mStatistics.Add(playerStatistic);
            }
        }

        public void UpdateStat(IStatistic stat)
        {
            PlayerStatistic playerStatistic = null;

            // Linear search by Id; the first match wins.
            foreach (PlayerStatistic statistic in mStatistics)
            {
                if (statistic.Id == stat.Id)
                {
                    playerStatistic = statistic;
                    break;
                }
            }

            var integerStat = stat as IIntegerStatistic;

            // An unknown Id creates a new entry, so an update doubles as an insert.
            if (playerStatistic == null)
            {
                playerStatistic = new PlayerStatistic
                {
                    Id = stat.Id
                };

                mStatistics.Add(playerStatistic);
            }

            playerStatistic.Value = integerStat.Value;
        }
    }
}
