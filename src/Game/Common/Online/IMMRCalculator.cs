using System.Collections.Generic;
using Carbon.Core;

namespace Game.Common.Online
{
    /// <summary>
    /// Computes a player's post-match rating from the ratings of the teams in the match.
    /// </summary>
    public interface IMMRCalculator
    {
        Suid RankingStat { get; }

        void Initialise(Suid rankingStat, KeyValuePair<int, int> localPlayerMMR, Dictionary<int, int> teamMMRs);

        int CalculateMMR(int finalRank);

        void Reset();
    }
}
