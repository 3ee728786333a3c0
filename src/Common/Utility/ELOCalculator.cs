/*
 * Computes the local player's new Elo-style rating after a two-team match. Initialise supplies the
 * ranking stat, a pair of the local team key and the player's rating, and a map from team key to
 * team rating. CalculateMMR then finds the own and opposing team ratings, applies the rating
 * update with the configured factor, and keeps the result at or above the minimum. Reset returns
 * to the sentinel state, in which CalculateMMR returns -1.
 */
using System;
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Float;
using Carbon.Core.Numerics.Q64;
using Game.Common.Online;

namespace Systems.Online.Common.Utility
{
    public class ELOCalculator : IMMRCalculator
    {
        /// <summary>
        /// Sentinel pair meaning no player rating has been set. CalculateMMR checks only its Value
        /// of -1.
        /// </summary>
        public static readonly KeyValuePair<int,int> kInvalidPlayerMMRInfo = new KeyValuePair<int, int>(-1,-1);
        
        private Dictionary<int, int> mTeamELO;
        private KeyValuePair<int, int> mLocalPlayerELOInfo;

        private readonly int mMinELO;
        private readonly int mUpdateFactor;

        public Suid RankingStat { get; private set; }

        public ELOCalculator(int minMMR, int updateFactor)
        {
            mTeamELO = new Dictionary<int, int>();
            mLocalPlayerELOInfo = kInvalidPlayerMMRInfo;
            mMinELO = minMMR;
            mUpdateFactor = updateFactor;
        }

        public void Initialise(Suid rankingStat, KeyValuePair<int, int> localPlayerMMR, Dictionary<int, int> teamMMRs)
        {
            RankingStat = rankingStat;
            mLocalPlayerELOInfo = localPlayerMMR;
            mTeamELO = teamMMRs;
        }

        public int CalculateMMR(int finalRank)
        {
            if (mLocalPlayerELOInfo.Value == -1)
            {
                Log.Error(Log.Channel.Stats, "QZ - Failed to upload ELO because of invalid initial ELO");
                return -1;
            }

            // Exactly two teams are required. Any other count returns -1 without logging.
            if (mTeamELO.Count != 2)
            {
                return -1;
            }
            
            var victorious = finalRank == 0;
            var teammateELO = -1;
            var competitorELO = -1;
            
            if(!mTeamELO.TryGetValue(mLocalPlayerELOInfo.Key, out teammateELO))
            {
                Log.Error(Log.Channel.Stats, "QZ - Unable to find ELO for local team");
                return -1;
            }
            // The opponent is the first entry whose key differs from the local team key. With
            // exactly two teams, that is the other one.
            foreach (var ELOInfo in mTeamELO)
            {
                if(ELOInfo.Key != mLocalPlayerELOInfo.Key)
                {
                    competitorELO = ELOInfo.Value;
                    break;
                }
            }
            
            var calculatedELO = CalculateELO(mLocalPlayerELOInfo.Value, victorious, teammateELO, competitorELO, mUpdateFactor);
            
            if (calculatedELO < mMinELO)
            {
                Log.Error(Log.Channel.Stats, "QZ - player ELO {0} is smaller than min ELO {1}, reset to {1}", calculatedELO, mMinELO);
                calculatedELO = mMinELO;
            }

            return calculatedELO;
        }

        private int CalculateELO(int oldELO, bool victorious, int teammateELOSum, int competitorELOSum, int k)
        {
            // Example: teams at 1600 and 1400 give levels 10^4 and 10^3.5, so the expected win
            // rate is 1/(1+10^-0.5) ≈ 0.760. With k = 32 and an old rating of 1000, a win gives
            // 1007.68, rounded to 1008, and a loss gives 975.68, rounded to 976.
            var teammateLevel = Mathf.Pow(10, teammateELOSum/400f);
            var competitorLevel = Mathf.Pow(10, competitorELOSum/400f);
            var currWinRate = teammateLevel/(teammateLevel + competitorLevel);
            var actualMatch = victorious ? 1f : 0f;
            var newELO = Real.IntValue(Carbon.Core.Numerics.Q64.Math.Round(Real.UnsafeFromFloat(oldELO + k * (actualMatch - currWinRate))));

            // A win never lowers the rating and a loss never raises it. This still holds when k is
            // negative and would otherwise flip the direction.
            if (victorious)
            {
                if (newELO < oldELO)
                {
                    newELO = oldELO;
                }
            }
            else
            {
                if (newELO > oldELO)
                {
                    newELO = oldELO;
                }
            }
            
            if (newELO < mMinELO)
            {
                newELO = mMinELO;
            }
            
            return newELO;
        }

        public void Reset()  
        {  
            RankingStat = Suid.Empty;
            mLocalPlayerELOInfo = kInvalidPlayerMMRInfo;  
            mTeamELO.Clear();  
        }
    }
}
