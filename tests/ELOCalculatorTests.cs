/*
 * Tests ELOCalculator's rating update for a two-team match with the local player on team 0. Each
 * case builds a fresh calculator through one helper and checks the rating that CalculateMMR
 * returns for the team passed in.
 */
using System.Collections.Generic;
using Carbon.Core;
using Systems.Online.Common.Utility;
using Xunit;

namespace Systems.Online.Tests
{
    public class ELOCalculatorTests
    {
        private static ELOCalculator Calculator(int minMMR, int localMMR, Dictionary<int, int> teamMMRs)
        {
            var calculator = new ELOCalculator(minMMR, 32);
            calculator.Initialise(Suid.Empty, new KeyValuePair<int, int>(0, localMMR), teamMMRs);
            return calculator;
        }

        [Fact]
        public void EqualRatingsMoveBySixteen()
        {
            var teams = new Dictionary<int, int> { { 0, 1500 }, { 1, 1500 } };

            // Passing the local team 0 gives 1500 + 16 = 1516, and passing team 1 gives 1500 - 16
            // = 1484. The same inputs move the rating by the same 16 either way.
            Assert.Equal(1516, Calculator(0, 1500, teams).CalculateMMR(0));
            Assert.Equal(1484, Calculator(0, 1500, teams).CalculateMMR(1));
        }

        [Fact]
        public void LossStopsAtMinimum()
        {
            var teams = new Dictionary<int, int> { { 0, 1500 }, { 1, 1500 } };

            // The loss alone would give 1484, as in the test above, but a minimum of 1490 holds
            // the result at 1490.
            Assert.Equal(1490, Calculator(1490, 1500, teams).CalculateMMR(1));
        }

        [Fact]
        public void UnsetRatingOrOtherTeamCountGivesMinusOne()
        {
            // A rating is only produced for exactly two teams with a set local rating: a local
            // rating of -1, one team or three teams each return -1.
            Assert.Equal(-1, Calculator(0, -1, new Dictionary<int, int> { { 0, 1500 }, { 1, 1500 } }).CalculateMMR(0));
            Assert.Equal(-1, Calculator(0, 1500, new Dictionary<int, int> { { 0, 1500 } }).CalculateMMR(0));
            Assert.Equal(-1, Calculator(0, 1500, new Dictionary<int, int> { { 0, 1500 }, { 1, 1500 }, { 2, 1500 } }).CalculateMMR(0));
        }
    }
}
