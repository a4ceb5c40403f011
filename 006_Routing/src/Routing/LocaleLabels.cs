/*
 * Maps the same twenty resource-string keys to two sets of labels, primary and secondary, for
 * lookup by key. Both dictionaries list the keys in the same order. Every key is also in
 * WordWeights.Words, which has one extra word, so looking up that word through the indexer throws
 * KeyNotFoundException and TryGetValue returns false. Several keys share a label, so a label
 * cannot be mapped back to a single key. Keys compare with the default ordinal, case-sensitive
 * string comparer.
 */
namespace Routing
{
    #pragma warning disable
    using System.Collections.Generic;

    #pragma warning restore
    internal class LocaleLabels
    {
        /// <summary>
        /// The collection initializer calls Add for each pair, so if two resource ids resolved to
        /// equal strings the type initializer would throw and LocaleLabels would be unusable. The
        /// first key maps to an empty string instead of a resource, and three keys share the label
        /// from 365178. Both dictionaries are public and mutable, so a change made by any caller is
        /// seen by all callers.
        /// </summary>
        public static Dictionary<string, string> PrimaryLabels = new Dictionary<string, string>(){

            {ResourceStrings.GetString(98770), ""},
            {ResourceStrings.GetString(98588), ResourceStrings.GetString(364562)},
            {ResourceStrings.GetString(149939), ResourceStrings.GetString(364722)},
            {ResourceStrings.GetString(150191), ResourceStrings.GetString(364841)},
            {ResourceStrings.GetString(150056), ResourceStrings.GetString(364950)},
            {ResourceStrings.GetString(98570), ResourceStrings.GetString(365080)},
            {ResourceStrings.GetString(151980), ResourceStrings.GetString(365149)},
            {ResourceStrings.GetString(151962), ResourceStrings.GetString(365178)},
            {ResourceStrings.GetString(151971), ResourceStrings.GetString(365178)},
            {ResourceStrings.GetString(151989), ResourceStrings.GetString(365199)},
            {ResourceStrings.GetString(358471), ResourceStrings.GetString(365230)},
            {ResourceStrings.GetString(151998), ResourceStrings.GetString(365259)},
            {ResourceStrings.GetString(358507), ResourceStrings.GetString(365300)},
            {ResourceStrings.GetString(98579), ResourceStrings.GetString(365329)},
            {ResourceStrings.GetString(155355), ResourceStrings.GetString(365178)},
            {ResourceStrings.GetString(155364), ResourceStrings.GetString(365368)},
            {ResourceStrings.GetString(361134), ResourceStrings.GetString(365419)},
            {ResourceStrings.GetString(155442), ResourceStrings.GetString(365448)},
            {ResourceStrings.GetString(155451), ResourceStrings.GetString(365469)},
            {ResourceStrings.GetString(361143), ResourceStrings.GetString(365500)},


        };

        /// <summary>
        /// Every key gets a resource label here, including the key whose primary label is empty.
        /// The label from 365842 is shared by three keys, and the label from 365884 is shared by
        /// four.
        /// </summary>
        public static Dictionary<string, string> SecondaryLabels = new Dictionary<string, string>(){

            {ResourceStrings.GetString(98770), ResourceStrings.GetString(365529)},
            {ResourceStrings.GetString(98588), ResourceStrings.GetString(365540)},
            {ResourceStrings.GetString(149939), ResourceStrings.GetString(365631)},
            {ResourceStrings.GetString(150191), ResourceStrings.GetString(365684)},
            {ResourceStrings.GetString(150056), ResourceStrings.GetString(365707)},
            {ResourceStrings.GetString(98570), ResourceStrings.GetString(365768)},
            {ResourceStrings.GetString(151980), ResourceStrings.GetString(365815)},
            {ResourceStrings.GetString(151962), ResourceStrings.GetString(365842)},
            {ResourceStrings.GetString(151971), ResourceStrings.GetString(365842)},
            {ResourceStrings.GetString(151989), ResourceStrings.GetString(365857)},
            {ResourceStrings.GetString(358471), ResourceStrings.GetString(365884)},
            {ResourceStrings.GetString(151998), ResourceStrings.GetString(365905)},
            {ResourceStrings.GetString(358507), ResourceStrings.GetString(365884)},
            {ResourceStrings.GetString(98579), ResourceStrings.GetString(365930)},
            {ResourceStrings.GetString(155355), ResourceStrings.GetString(365842)},
            {ResourceStrings.GetString(155364), ResourceStrings.GetString(365965)},
            {ResourceStrings.GetString(361134), ResourceStrings.GetString(365884)},
            {ResourceStrings.GetString(155442), ResourceStrings.GetString(365990)},
            {ResourceStrings.GetString(155451), ResourceStrings.GetString(366003)},
            {ResourceStrings.GetString(361143), ResourceStrings.GetString(365884)},


        };


    }
}
