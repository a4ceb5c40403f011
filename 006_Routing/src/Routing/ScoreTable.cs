/*
 * Maps four resource-string names to fixed integer scores.
 */
namespace Routing
{
    #pragma warning disable
    using System.Collections.Generic;

    #pragma warning restore
    internal class ScoreTable
    {
        public ScoreTable()
        {

        }

        /// <summary>
        /// Every key is also in WordWeights.Words. Indexing with any other word throws
        /// KeyNotFoundException, and two of the names share the score 9.
        /// </summary>
        internal static Dictionary<string, int> ScoreByName = new Dictionary<string, int>(){
            {ResourceStrings.GetString(150191), 36},
            {ResourceStrings.GetString(151980), 9},
            {ResourceStrings.GetString(98570), 13},
            {ResourceStrings.GetString(98579), 9},
        };
    }
}
