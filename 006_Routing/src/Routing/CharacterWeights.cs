/*
 * Holds 43 characters and 43 matching counts, paired by index and listed from most to least
 * frequent, with space first at 38053.
 */
namespace Routing
{
    #pragma warning disable
    using System;
    using System.Collections.Generic;

    #pragma warning restore
    internal class CharacterWeights
    {
        public CharacterWeights()
        {

        }

        static List<Char> Characters = new List<Char>(){
            ' ', 'e', 't', 'r', 'i', 'd', 'o', 'a', 'f', 'c',
            'l', 'n', '\u001E', 'u', 'F', 'b', 'D', 'p', 'R', 'I',
            '-', 's', 'S', 'V', 'C', 'A', 'j', '2', '1', 'm',
            'P', 'O', '8', '3', 'T', '/', '%', 'N', 'g', 'y',
            'E', '(', ')'
        };

        static List<Int32> Weights = new List<Int32>(){
            38053, 27109, 18486, 18172, 16139, 12642, 11934, 10368, 7391, 7062,
            6752, 6323, 4931, 3635, 2031, 1986, 1547, 1465, 1388, 1387,
            1263, 1239, 1237, 1017, 1011, 840, 794, 794, 794, 622,
            575, 397, 397, 184, 158, 130, 56, 29, 29, 28,
            28, 28, 28
        };
    }
}
