/*
 * Holds the constant coefficient data for CumulativeTables as static readonly arrays: two
 * ascending step arrays, twenty-four cumulative integer tables and one angle coefficient table.
 * Each cumulative table has 18 rows of 9 ints, split into three blocks of six rows. The first row
 * of each block is all zeros, and the five rows after it match the five ScaleFactors entries in
 * count, while the nine columns match the nine RateSteps entries. AngleCoefficientTable has five
 * blocks of seven rows, again five to match ScaleFactors. Taken in consecutive trios (01–03, 04–06
 * and so on), the first table of each trio has the largest block 0 end values and the third the
 * smallest, for example 859, 607 and 438 for Tables 01 to 03. All fields are static, so every
 * instance shares one copy, built once by the field initializers.
 */
namespace Routing
{
    public partial class CumulativeTables : IWaveResponseModel
    {
        /// <summary>
        /// Five ascending values from 0.1 to 0.3 in steps of 0.05. The count matches the five data
        /// rows in each block of every cumulative table and the five blocks of
        /// AngleCoefficientTable. Because the field is static readonly it cannot be reassigned, but
        /// its elements can still be written, and any such write would reach every instance.
        /// </summary>
        private static readonly double[] ScaleFactors = new double[]
		{
			0.1,
			0.15,
			0.2,
			0.25,
			0.3
		};

        /// <summary>
        /// Nine ascending values with uneven spacing: 0.0, then 0.015 to 0.03 in steps of 0.005,
        /// then 0.04 and 0.05, then 0.075 and 0.1. The count equals the nine columns of every
        /// cumulative row, and the leading 0.0 sits at the same position as column 0, which is 0 in
        /// every row. Positions are therefore not evenly spaced in value: the gap between entries 1
        /// and 2 is 0.005, while the gap between entries 7 and 8 is 0.025.
        /// </summary>
        private static readonly double[] RateSteps = new double[]
		{
			0.0,
			0.015,
			0.02,
			0.025,
			0.03,
			0.04,
			0.05,
			0.075,
			0.1
		};

        /// <summary>
        /// Rows 0, 6 and 12 are new int[9], so they hold nine zeros. Rows 1–5, 7–11 and 13–17 carry
        /// the data, and the row index is block times six plus the position within the block. For
        /// example, Table01[8] is block 1, position 2, {0, 9, 32, 65, 103, ...}, and its element 4
        /// is 103, at the same position as RateSteps[4] = 0.03. In block 0 the second column falls
        /// from 7 to 1 down the rows while the last column rises from 359 to 859, so the rows cross
        /// rather than scale evenly.
        /// </summary>
        private static readonly int[][] CumulativeTable01 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				7,
				29,
				63,
				104,
				176,
				236,
				314,
				359
			},
			new int[]
			{
				0,
				5,
				23,
				59,
				105,
				203,
				278,
				412,
				496
			},
			new int[]
			{
				0,
				3,
				17,
				56,
				107,
				229,
				321,
				509,
				632
			},
			new int[]
			{
				0,
				2,
				13,
				45,
				97,
				229,
				358,
				590,
				745
			},
			new int[]
			{
				0,
				1,
				9,
				34,
				88,
				229,
				394,
				670,
				859
			},
			new int[9],
			new int[]
			{
				0,
				11,
				32,
				61,
				91,
				148,
				191,
				248,
				282
			},
			new int[]
			{
				0,
				9,
				32,
				65,
				103,
				175,
				234,
				332,
				405
			},
			new int[]
			{
				0,
				7,
				31,
				70,
				116,
				202,
				277,
				416,
				528
			},
			new int[]
			{
				0,
				6,
				26,
				68,
				121,
				233,
				325,
				507,
				643
			},
			new int[]
			{
				0,
				4,
				21,
				65,
				126,
				265,
				373,
				598,
				757
			},
			new int[9],
			new int[]
			{
				0,
				13,
				34,
				60,
				88,
				140,
				179,
				231,
				262
			},
			new int[]
			{
				0,
				12,
				34,
				65,
				99,
				161,
				214,
				305,
				377
			},
			new int[]
			{
				0,
				11,
				35,
				70,
				110,
				182,
				249,
				379,
				491
			},
			new int[]
			{
				0,
				9,
				34,
				73,
				121,
				212,
				296,
				458,
				597
			},
			new int[]
			{
				0,
				8,
				33,
				76,
				131,
				242,
				343,
				538,
				703
			}
		};

        /// <summary>
        /// This is the second table of the first trio. Read down block 0, the final column runs
        /// 222, 322, 421, 514, 607, about 100 per row and roughly 60 to 70 percent of Table01's
        /// matching row (607 against 859 at position 5). Block 2 ends lower still, at 172 to 472.
        /// As in every table here, the final column rises down each block, so a later position
        /// within a block gives a larger end value.
        /// </summary>
        private static readonly int[][] CumulativeTable02 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				8,
				26,
				51,
				77,
				120,
				155,
				199,
				222
			},
			new int[]
			{
				0,
				6,
				25,
				54,
				88,
				147,
				196,
				272,
				322
			},
			new int[]
			{
				0,
				5,
				25,
				58,
				99,
				174,
				237,
				344,
				421
			},
			new int[]
			{
				0,
				3,
				19,
				54,
				99,
				197,
				273,
				417,
				514
			},
			new int[]
			{
				0,
				2,
				13,
				50,
				99,
				220,
				308,
				489,
				607
			},
			new int[9],
			new int[]
			{
				0,
				10,
				25,
				44,
				63,
				99,
				124,
				158,
				178
			},
			new int[]
			{
				0,
				9,
				27,
				51,
				76,
				120,
				157,
				217,
				262
			},
			new int[]
			{
				0,
				8,
				29,
				57,
				88,
				141,
				190,
				275,
				346
			},
			new int[]
			{
				0,
				7,
				29,
				61,
				99,
				169,
				230,
				340,
				430
			},
			new int[]
			{
				0,
				6,
				28,
				65,
				110,
				196,
				270,
				405,
				513
			},
			new int[9],
			new int[]
			{
				0,
				12,
				27,
				44,
				63,
				96,
				120,
				153,
				172
			},
			new int[]
			{
				0,
				11,
				28,
				49,
				71,
				112,
				146,
				203,
				250
			},
			new int[]
			{
				0,
				10,
				29,
				53,
				79,
				128,
				171,
				254,
				328
			},
			new int[]
			{
				0,
				9,
				30,
				59,
				92,
				151,
				205,
				309,
				400
			},
			new int[]
			{
				0,
				9,
				31,
				65,
				106,
				174,
				240,
				365,
				472
			}
		};

        /// <summary>
        /// This is the third table of the first trio and the smallest of the three: block 0 ends at
        /// 144 through 438, against 359 through 859 in Table01. Blocks 1 and 2 are nearly alike
        /// here. Their final columns run 122, 182, 242, 303, 363 and 120, 178, 236, 287, 337,
        /// differing by at most 26, at position 5.
        /// </summary>
        private static readonly int[][] CumulativeTable03 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				7,
				21,
				37,
				53,
				83,
				103,
				129,
				144
			},
			new int[]
			{
				0,
				7,
				23,
				45,
				67,
				107,
				138,
				186,
				219
			},
			new int[]
			{
				0,
				6,
				25,
				52,
				82,
				131,
				173,
				244,
				294
			},
			new int[]
			{
				0,
				5,
				23,
				52,
				89,
				153,
				210,
				302,
				366
			},
			new int[]
			{
				0,
				4,
				21,
				52,
				96,
				176,
				246,
				360,
				438
			},
			new int[9],
			new int[]
			{
				0,
				9,
				20,
				33,
				46,
				69,
				86,
				109,
				122
			},
			new int[]
			{
				0,
				8,
				22,
				38,
				55,
				86,
				110,
				150,
				182
			},
			new int[]
			{
				0,
				8,
				24,
				44,
				64,
				102,
				134,
				192,
				242
			},
			new int[]
			{
				0,
				7,
				26,
				50,
				78,
				124,
				166,
				241,
				303
			},
			new int[]
			{
				0,
				7,
				27,
				57,
				92,
				146,
				198,
				290,
				363
			},
			new int[9],
			new int[]
			{
				0,
				10,
				21,
				34,
				47,
				70,
				86,
				108,
				120
			},
			new int[]
			{
				0,
				10,
				23,
				38,
				53,
				82,
				105,
				145,
				178
			},
			new int[]
			{
				0,
				9,
				24,
				41,
				60,
				94,
				124,
				183,
				236
			},
			new int[]
			{
				0,
				9,
				25,
				47,
				69,
				112,
				149,
				221,
				287
			},
			new int[]
			{
				0,
				9,
				27,
				52,
				78,
				129,
				174,
				260,
				337
			}
		};

        /// <summary>
        /// This table opens the second trio and follows Table01's layout with slightly larger
        /// values: block 0's fifth row ends at 895 against 859. For example, Table04[15] is block 2
        /// (rows 12–17), position 3, {0, 11, 35, 71, 113, 192, 266, 414, 546}, so Table04[15][8] is
        /// 546.
        /// </summary>
        private static readonly int[][] CumulativeTable04 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				6,
				29,
				64,
				107,
				182,
				242,
				325,
				372
			},
			new int[]
			{
				0,
				5,
				23,
				60,
				107,
				208,
				287,
				427,
				516
			},
			new int[]
			{
				0,
				3,
				16,
				56,
				108,
				234,
				331,
				528,
				660
			},
			new int[]
			{
				0,
				2,
				13,
				44,
				98,
				233,
				368,
				611,
				777
			},
			new int[]
			{
				0,
				1,
				9,
				33,
				88,
				232,
				405,
				694,
				895
			},
			new int[9],
			new int[]
			{
				0,
				11,
				32,
				62,
				95,
				155,
				201,
				263,
				300
			},
			new int[]
			{
				0,
				9,
				32,
				66,
				106,
				181,
				244,
				352,
				434
			},
			new int[]
			{
				0,
				7,
				31,
				70,
				117,
				208,
				288,
				441,
				568
			},
			new int[]
			{
				0,
				6,
				26,
				67,
				121,
				238,
				335,
				533,
				685
			},
			new int[]
			{
				0,
				4,
				21,
				65,
				126,
				269,
				383,
				625,
				802
			},
			new int[9],
			new int[]
			{
				0,
				14,
				35,
				64,
				94,
				152,
				194,
				253,
				289
			},
			new int[]
			{
				0,
				12,
				35,
				67,
				103,
				172,
				230,
				334,
				418
			},
			new int[]
			{
				0,
				11,
				35,
				71,
				113,
				192,
				266,
				414,
				546
			},
			new int[]
			{
				0,
				9,
				33,
				73,
				123,
				221,
				313,
				496,
				655
			},
			new int[]
			{
				0,
				8,
				32,
				75,
				132,
				250,
				359,
				578,
				764
			}
		};

        /// <summary>
        /// This is the middle table of the second trio, in Table02's place. Blocks 1 and 2 cross
        /// here. At position 1 the final column is 194 in block 1 and 195 in block 2, but by
        /// position 5 block 1 leads with 547 against 522, so neither block bounds the other across
        /// all rows.
        /// </summary>
        private static readonly int[][] CumulativeTable05 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				8,
				26,
				51,
				77,
				122,
				158,
				203,
				229
			},
			new int[]
			{
				0,
				6,
				25,
				54,
				88,
				149,
				200,
				279,
				334
			},
			new int[]
			{
				0,
				4,
				24,
				58,
				99,
				176,
				242,
				355,
				439
			},
			new int[]
			{
				0,
				3,
				18,
				54,
				99,
				200,
				279,
				430,
				537
			},
			new int[]
			{
				0,
				2,
				13,
				50,
				100,
				223,
				315,
				505,
				634
			},
			new int[9],
			new int[]
			{
				0,
				10,
				26,
				46,
				67,
				106,
				134,
				172,
				194
			},
			new int[]
			{
				0,
				9,
				27,
				52,
				78,
				126,
				166,
				233,
				285
			},
			new int[]
			{
				0,
				8,
				29,
				57,
				89,
				146,
				198,
				294,
				377
			},
			new int[]
			{
				0,
				7,
				28,
				61,
				100,
				173,
				238,
				360,
				462
			},
			new int[]
			{
				0,
				6,
				28,
				65,
				110,
				200,
				279,
				426,
				547
			},
			new int[9],
			new int[]
			{
				0,
				13,
				29,
				49,
				69,
				107,
				135,
				173,
				195
			},
			new int[]
			{
				0,
				12,
				29,
				52,
				76,
				122,
				160,
				228,
				283
			},
			new int[]
			{
				0,
				10,
				30,
				55,
				83,
				137,
				186,
				283,
				372
			},
			new int[]
			{
				0,
				9,
				30,
				60,
				95,
				160,
				220,
				340,
				447
			},
			new int[]
			{
				0,
				8,
				31,
				65,
				107,
				182,
				254,
				397,
				522
			}
		};

        /// <summary>
        /// This is the last table of the second trio. Block 0's final column climbs 151, 229, 307,
        /// 382, 457. Blocks 1 and 2 cross as in Table05: block 2 is ahead at positions 1 to 3 (139,
        /// 206, 273 against 137, 203, 268) and behind at positions 4 and 5 (326, 379 against 330,
        /// 391).
        /// </summary>
        private static readonly int[][] CumulativeTable06 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				7,
				21,
				38,
				54,
				85,
				106,
				135,
				151
			},
			new int[]
			{
				0,
				6,
				22,
				44,
				68,
				108,
				141,
				193,
				229
			},
			new int[]
			{
				0,
				5,
				24,
				51,
				82,
				131,
				175,
				251,
				307
			},
			new int[]
			{
				0,
				4,
				22,
				52,
				89,
				154,
				213,
				311,
				382
			},
			new int[]
			{
				0,
				4,
				20,
				52,
				96,
				177,
				251,
				371,
				457
			},
			new int[9],
			new int[]
			{
				0,
				9,
				21,
				36,
				50,
				77,
				96,
				122,
				137
			},
			new int[]
			{
				0,
				9,
				23,
				40,
				58,
				92,
				119,
				165,
				203
			},
			new int[]
			{
				0,
				8,
				24,
				45,
				66,
				107,
				142,
				208,
				268
			},
			new int[]
			{
				0,
				7,
				25,
				50,
				79,
				128,
				173,
				258,
				330
			},
			new int[]
			{
				0,
				6,
				26,
				56,
				92,
				149,
				205,
				308,
				391
			},
			new int[9],
			new int[]
			{
				0,
				11,
				24,
				38,
				53,
				80,
				99,
				125,
				139
			},
			new int[]
			{
				0,
				11,
				24,
				41,
				58,
				92,
				118,
				167,
				206
			},
			new int[]
			{
				0,
				10,
				25,
				44,
				64,
				104,
				138,
				208,
				273
			},
			new int[]
			{
				0,
				9,
				26,
				48,
				73,
				120,
				162,
				248,
				326
			},
			new int[]
			{
				0,
				9,
				27,
				53,
				81,
				136,
				187,
				288,
				379
			}
		};

        /// <summary>
        /// This table opens the third trio, and the first-of-trio pattern holds. Block 0's fifth
        /// row starts 0, 1, 9, 31, below its first row (0, 6, 29, 65) in the early columns, yet
        /// ends at 943, more than twice the first row's 385. At column 4, position 5 holds 88
        /// against 109 at position 1.
        /// </summary>
        private static readonly int[][] CumulativeTable07 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				6,
				29,
				65,
				109,
				187,
				249,
				336,
				385
			},
			new int[]
			{
				0,
				4,
				22,
				61,
				109,
				214,
				297,
				446,
				541
			},
			new int[]
			{
				0,
				3,
				15,
				56,
				109,
				242,
				344,
				555,
				697
			},
			new int[]
			{
				0,
				2,
				12,
				43,
				99,
				239,
				382,
				642,
				820
			},
			new int[]
			{
				0,
				1,
				9,
				31,
				88,
				235,
				420,
				729,
				943
			},
			new int[9],
			new int[]
			{
				0,
				11,
				32,
				63,
				96,
				159,
				207,
				271,
				310
			},
			new int[]
			{
				0,
				9,
				31,
				66,
				107,
				186,
				252,
				366,
				455
			},
			new int[]
			{
				0,
				7,
				31,
				70,
				118,
				213,
				298,
				461,
				599
			},
			new int[]
			{
				0,
				5,
				25,
				67,
				122,
				244,
				347,
				559,
				724
			},
			new int[]
			{
				0,
				4,
				20,
				64,
				126,
				275,
				396,
				656,
				849
			},
			new int[9],
			new int[]
			{
				0,
				14,
				36,
				65,
				97,
				159,
				204,
				267,
				306
			},
			new int[]
			{
				0,
				12,
				35,
				68,
				106,
				178,
				240,
				352,
				445
			},
			new int[]
			{
				0,
				10,
				34,
				71,
				115,
				197,
				276,
				437,
				584
			},
			new int[]
			{
				0,
				9,
				33,
				73,
				124,
				228,
				325,
				523,
				699
			},
			new int[]
			{
				0,
				7,
				31,
				75,
				134,
				258,
				373,
				610,
				813
			}
		};

        /// <summary>
        /// This is the middle of the third trio. Block 2 starts above block 1 in the final column
        /// (210 against 204) and ends below it (558 against 577). Column 4 of block 0 sits at 100
        /// for positions 3, 4 and 5, so values need not grow strictly down a column.
        /// </summary>
        private static readonly int[][] CumulativeTable08 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				7,
				25,
				50,
				76,
				123,
				158,
				205,
				231
			},
			new int[]
			{
				0,
				6,
				25,
				54,
				88,
				151,
				203,
				286,
				344
			},
			new int[]
			{
				0,
				4,
				24,
				57,
				100,
				180,
				249,
				368,
				457
			},
			new int[]
			{
				0,
				3,
				18,
				54,
				100,
				204,
				287,
				448,
				563
			},
			new int[]
			{
				0,
				2,
				12,
				50,
				100,
				227,
				325,
				528,
				668
			},
			new int[9],
			new int[]
			{
				0,
				10,
				26,
				47,
				68,
				110,
				139,
				179,
				204
			},
			new int[]
			{
				0,
				9,
				27,
				52,
				79,
				129,
				171,
				243,
				300
			},
			new int[]
			{
				0,
				8,
				28,
				57,
				90,
				148,
				203,
				307,
				397
			},
			new int[]
			{
				0,
				7,
				27,
				60,
				100,
				176,
				246,
				376,
				487
			},
			new int[]
			{
				0,
				5,
				27,
				64,
				111,
				204,
				288,
				446,
				577
			},
			new int[9],
			new int[]
			{
				0,
				13,
				30,
				51,
				73,
				115,
				145,
				186,
				210
			},
			new int[]
			{
				0,
				12,
				30,
				53,
				79,
				128,
				169,
				243,
				306
			},
			new int[]
			{
				0,
				10,
				29,
				55,
				84,
				141,
				193,
				300,
				401
			},
			new int[]
			{
				0,
				9,
				30,
				60,
				96,
				164,
				228,
				359,
				479
			},
			new int[]
			{
				0,
				8,
				30,
				65,
				108,
				187,
				262,
				419,
				558
			}
		};

        /// <summary>
        /// This table closes the third trio. Block 2's first data row ends at 154, above block 0's
        /// 153, while by position 5 block 0 leads with 477 against 407. For example, Table09[13] is
        /// block 2, position 1, and Table09[13][1] is 12.
        /// </summary>
        private static readonly int[][] CumulativeTable09 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				7,
				20,
				37,
				53,
				85,
				107,
				136,
				153
			},
			new int[]
			{
				0,
				6,
				22,
				44,
				68,
				108,
				142,
				196,
				235
			},
			new int[]
			{
				0,
				5,
				24,
				51,
				82,
				132,
				178,
				257,
				317
			},
			new int[]
			{
				0,
				4,
				22,
				51,
				90,
				157,
				218,
				322,
				397
			},
			new int[]
			{
				0,
				3,
				19,
				52,
				97,
				182,
				259,
				387,
				477
			},
			new int[9],
			new int[]
			{
				0,
				10,
				22,
				37,
				53,
				82,
				102,
				131,
				147
			},
			new int[]
			{
				0,
				9,
				23,
				41,
				59,
				95,
				124,
				174,
				216
			},
			new int[]
			{
				0,
				8,
				23,
				44,
				66,
				108,
				145,
				218,
				284
			},
			new int[]
			{
				0,
				7,
				25,
				50,
				79,
				130,
				178,
				269,
				349
			},
			new int[]
			{
				0,
				6,
				26,
				56,
				92,
				152,
				210,
				321,
				413
			},
			new int[9],
			new int[]
			{
				0,
				12,
				25,
				41,
				57,
				87,
				108,
				137,
				154
			},
			new int[]
			{
				0,
				11,
				25,
				43,
				61,
				97,
				127,
				181,
				226
			},
			new int[]
			{
				0,
				10,
				25,
				45,
				66,
				108,
				146,
				224,
				299
			},
			new int[]
			{
				0,
				9,
				26,
				49,
				74,
				123,
				169,
				264,
				353
			},
			new int[]
			{
				0,
				8,
				27,
				53,
				82,
				139,
				193,
				304,
				407
			}
		};

        /// <summary>
        /// This table opens the fourth trio, with block 0's fifth row ending at 977. Blocks 1 and 2
        /// tie at 475 in the final column at position 2, and block 1 leads from position 3 on (628,
        /// 759, 890 against 626, 744, 863).
        /// </summary>
        private static readonly int[][] CumulativeTable10 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				6,
				29,
				65,
				110,
				192,
				255,
				346,
				397
			},
			new int[]
			{
				0,
				4,
				21,
				60,
				109,
				218,
				303,
				460,
				561
			},
			new int[]
			{
				0,
				2,
				14,
				54,
				108,
				244,
				351,
				573,
				725
			},
			new int[]
			{
				0,
				2,
				11,
				41,
				97,
				238,
				388,
				662,
				851
			},
			new int[]
			{
				0,
				1,
				8,
				27,
				87,
				233,
				424,
				751,
				977
			},
			new int[9],
			new int[]
			{
				0,
				10,
				32,
				63,
				97,
				163,
				213,
				281,
				322
			},
			new int[]
			{
				0,
				8,
				31,
				66,
				108,
				190,
				259,
				380,
				475
			},
			new int[]
			{
				0,
				7,
				29,
				68,
				118,
				216,
				305,
				479,
				628
			},
			new int[]
			{
				0,
				5,
				24,
				65,
				121,
				247,
				355,
				580,
				759
			},
			new int[]
			{
				0,
				4,
				18,
				62,
				123,
				277,
				404,
				680,
				890
			},
			new int[9],
			new int[]
			{
				0,
				14,
				37,
				68,
				101,
				167,
				216,
				283,
				325
			},
			new int[]
			{
				0,
				12,
				35,
				69,
				108,
				185,
				251,
				372,
				475
			},
			new int[]
			{
				0,
				10,
				34,
				71,
				116,
				202,
				286,
				461,
				626
			},
			new int[]
			{
				0,
				8,
				31,
				72,
				124,
				233,
				335,
				551,
				744
			},
			new int[]
			{
				0,
				7,
				29,
				73,
				133,
				263,
				385,
				640,
				863
			}
		};

        /// <summary>
        /// This is the middle of the fourth trio. Block 0's final column runs 233 to 695, and the
        /// matching rows of block 2 run 228 to 600. Block 1 stays below block 2 until position 5,
        /// where it ends at 607 against 600.
        /// </summary>
        private static readonly int[][] CumulativeTable11 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				7,
				25,
				50,
				75,
				123,
				159,
				207,
				233
			},
			new int[]
			{
				0,
				6,
				24,
				53,
				87,
				152,
				206,
				292,
				353
			},
			new int[]
			{
				0,
				4,
				23,
				56,
				99,
				181,
				253,
				377,
				472
			},
			new int[]
			{
				0,
				3,
				17,
				53,
				98,
				204,
				291,
				461,
				583
			},
			new int[]
			{
				0,
				2,
				11,
				49,
				97,
				226,
				329,
				544,
				695
			},
			new int[9],
			new int[]
			{
				0,
				10,
				27,
				48,
				70,
				114,
				145,
				188,
				214
			},
			new int[]
			{
				0,
				9,
				26,
				50,
				76,
				127,
				174,
				263,
				322
			},
			new int[]
			{
				0,
				8,
				27,
				56,
				90,
				150,
				208,
				319,
				419
			},
			new int[]
			{
				0,
				6,
				27,
				61,
				102,
				179,
				249,
				387,
				502
			},
			new int[]
			{
				0,
				5,
				26,
				62,
				110,
				207,
				296,
				464,
				607
			},
			new int[9],
			new int[]
			{
				0,
				14,
				32,
				54,
				78,
				123,
				156,
				201,
				228
			},
			new int[]
			{
				0,
				12,
				30,
				55,
				82,
				135,
				179,
				261,
				332
			},
			new int[]
			{
				0,
				10,
				29,
				56,
				86,
				146,
				202,
				321,
				436
			},
			new int[]
			{
				0,
				9,
				29,
				60,
				97,
				169,
				237,
				382,
				518
			},
			new int[]
			{
				0,
				8,
				30,
				65,
				108,
				192,
				272,
				443,
				600
			}
		};

        /// <summary>
        /// This table closes the fourth trio. Block 2 tops block 0 at the first three positions
        /// (170, 249, 329 against 155, 241, 327) but falls behind at positions 4 and 5 (386, 444
        /// against 410, 493). Block 1's first data row also ends above block 0's, at 158.
        /// </summary>
        private static readonly int[][] CumulativeTable12 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				7,
				20,
				36,
				53,
				85,
				107,
				137,
				155
			},
			new int[]
			{
				0,
				6,
				21,
				43,
				67,
				108,
				143,
				200,
				241
			},
			new int[]
			{
				0,
				5,
				23,
				50,
				82,
				131,
				179,
				262,
				327
			},
			new int[]
			{
				0,
				4,
				20,
				50,
				89,
				158,
				221,
				331,
				410
			},
			new int[]
			{
				0,
				3,
				18,
				50,
				96,
				186,
				263,
				400,
				493
			},
			new int[9],
			new int[]
			{
				0,
				10,
				23,
				39,
				56,
				87,
				110,
				140,
				158
			},
			new int[]
			{
				0,
				9,
				23,
				42,
				61,
				99,
				129,
				185,
				231
			},
			new int[]
			{
				0,
				8,
				23,
				44,
				66,
				110,
				149,
				229,
				304
			},
			new int[]
			{
				0,
				7,
				24,
				49,
				79,
				132,
				182,
				282,
				371
			},
			new int[]
			{
				0,
				6,
				25,
				55,
				91,
				155,
				215,
				335,
				438
			},
			new int[9],
			new int[]
			{
				0,
				13,
				27,
				44,
				62,
				95,
				118,
				151,
				170
			},
			new int[]
			{
				0,
				11,
				26,
				45,
				65,
				104,
				136,
				197,
				249
			},
			new int[]
			{
				0,
				10,
				25,
				46,
				68,
				113,
				154,
				243,
				329
			},
			new int[]
			{
				0,
				9,
				26,
				49,
				76,
				128,
				178,
				284,
				386
			},
			new int[]
			{
				0,
				8,
				26,
				52,
				83,
				143,
				202,
				326,
				444
			}
		};

        /// <summary>
        /// This table opens the fifth trio and is the first whose values pass 1000: block 0's fifth
        /// row ends at 1027. Its block 2 rows end at 355, 525, 695, 818, 942. That puts block 2
        /// above block 1 at positions 1 to 4 (818 against 814 at position 4) and below it at
        /// position 5 (942 against 951).
        /// </summary>
        private static readonly int[][] CumulativeTable13 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				6,
				28,
				66,
				111,
				197,
				261,
				358,
				411
			},
			new int[]
			{
				0,
				4,
				21,
				60,
				109,
				222,
				312,
				478,
				588
			},
			new int[]
			{
				0,
				2,
				14,
				54,
				107,
				247,
				362,
				599,
				765
			},
			new int[]
			{
				0,
				2,
				10,
				40,
				97,
				241,
				398,
				691,
				896
			},
			new int[]
			{
				0,
				1,
				7,
				26,
				86,
				235,
				433,
				783,
				1027
			},
			new int[9],
			new int[]
			{
				0,
				10,
				32,
				64,
				99,
				169,
				221,
				295,
				340
			},
			new int[]
			{
				0,
				8,
				30,
				66,
				108,
				195,
				268,
				401,
				508
			},
			new int[]
			{
				0,
				6,
				28,
				67,
				118,
				221,
				315,
				507,
				676
			},
			new int[]
			{
				0,
				5,
				23,
				64,
				120,
				251,
				366,
				612,
				814
			},
			new int[]
			{
				0,
				4,
				17,
				62,
				122,
				281,
				417,
				718,
				951
			},
			new int[9],
			new int[]
			{
				0,
				14,
				38,
				70,
				106,
				178,
				231,
				307,
				355
			},
			new int[]
			{
				0,
				12,
				35,
				70,
				111,
				193,
				265,
				404,
				525
			},
			new int[]
			{
				0,
				10,
				33,
				70,
				117,
				209,
				300,
				500,
				695
			},
			new int[]
			{
				0,
				8,
				31,
				71,
				125,
				240,
				351,
				594,
				818
			},
			new int[]
			{
				0,
				7,
				28,
				72,
				134,
				272,
				402,
				688,
				942
			}
		};

        /// <summary>
        /// This is the middle of the fifth trio. Block 2 starts highest of the three blocks, at 255
        /// against 238 and 231. It ends between the other two: 664, against block 0's 731 and block
        /// 1's 652.
        /// </summary>
        private static readonly int[][] CumulativeTable14 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				7,
				24,
				49,
				74,
				123,
				160,
				210,
				238
			},
			new int[]
			{
				0,
				5,
				23,
				52,
				86,
				153,
				209,
				300,
				367
			},
			new int[]
			{
				0,
				4,
				22,
				55,
				98,
				183,
				258,
				390,
				495
			},
			new int[]
			{
				0,
				3,
				16,
				52,
				97,
				205,
				298,
				479,
				613
			},
			new int[]
			{
				0,
				2,
				10,
				48,
				96,
				228,
				337,
				569,
				731
			},
			new int[9],
			new int[]
			{
				0,
				10,
				27,
				50,
				73,
				120,
				154,
				202,
				231
			},
			new int[]
			{
				0,
				9,
				27,
				52,
				81,
				136,
				184,
				271,
				345
			},
			new int[]
			{
				0,
				7,
				26,
				55,
				90,
				152,
				214,
				340,
				458
			},
			new int[]
			{
				0,
				6,
				26,
				58,
				100,
				182,
				260,
				416,
				555
			},
			new int[]
			{
				0,
				5,
				25,
				61,
				110,
				211,
				307,
				492,
				652
			},
			new int[9],
			new int[]
			{
				0,
				14,
				33,
				57,
				83,
				134,
				170,
				223,
				255
			},
			new int[]
			{
				0,
				12,
				31,
				57,
				85,
				143,
				192,
				288,
				375
			},
			new int[]
			{
				0,
				10,
				29,
				56,
				87,
				151,
				214,
				354,
				494
			},
			new int[]
			{
				0,
				9,
				29,
				60,
				98,
				175,
				250,
				417,
				579
			},
			new int[]
			{
				0,
				7,
				29,
				64,
				108,
				198,
				285,
				480,
				664
			}
		};

        /// <summary>
        /// This table closes the fifth trio. The blocks start in the order 160, 175, 193 for blocks
        /// 0, 1 and 2, but end in a different order: 518, 475, 500. The ordering between blocks in
        /// the final column therefore depends on the row position.
        /// </summary>
        private static readonly int[][] CumulativeTable15 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				7,
				19,
				36,
				52,
				85,
				109,
				141,
				160
			},
			new int[]
			{
				0,
				6,
				21,
				42,
				66,
				108,
				144,
				205,
				251
			},
			new int[]
			{
				0,
				4,
				22,
				48,
				80,
				131,
				180,
				270,
				343
			},
			new int[]
			{
				0,
				4,
				20,
				49,
				88,
				160,
				224,
				344,
				430
			},
			new int[]
			{
				0,
				3,
				17,
				49,
				96,
				190,
				269,
				418,
				518
			},
			new int[9],
			new int[]
			{
				0,
				10,
				24,
				42,
				60,
				94,
				119,
				154,
				175
			},
			new int[]
			{
				0,
				9,
				23,
				42,
				63,
				103,
				137,
				201,
				256
			},
			new int[]
			{
				0,
				7,
				22,
				43,
				66,
				112,
				155,
				247,
				337
			},
			new int[]
			{
				0,
				6,
				23,
				48,
				78,
				135,
				189,
				302,
				406
			},
			new int[]
			{
				0,
				5,
				24,
				54,
				91,
				158,
				222,
				356,
				475
			},
			new int[9],
			new int[]
			{
				0,
				13,
				29,
				47,
				67,
				105,
				132,
				170,
				193
			},
			new int[]
			{
				0,
				12,
				27,
				47,
				69,
				112,
				149,
				221,
				286
			},
			new int[]
			{
				0,
				10,
				25,
				47,
				70,
				119,
				166,
				272,
				380
			},
			new int[]
			{
				0,
				9,
				25,
				49,
				77,
				134,
				190,
				315,
				440
			},
			new int[]
			{
				0,
				8,
				25,
				52,
				84,
				148,
				213,
				358,
				500
			}
		};

        /// <summary>
        /// This table opens the sixth trio. All three blocks pass 1000 at position 5 (1086, 1042,
        /// 1073), and blocks 0 and 2 both hold 949 at position 4. For example, Table16[11] is block
        /// 1, position 5, with Table16[11][8] equal to 1042.
        /// </summary>
        private static readonly int[][] CumulativeTable16 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				6,
				28,
				65,
				111,
				198,
				263,
				371,
				427
			},
			new int[]
			{
				0,
				4,
				20,
				59,
				109,
				224,
				318,
				499,
				620
			},
			new int[]
			{
				0,
				2,
				13,
				53,
				107,
				250,
				372,
				627,
				812
			},
			new int[]
			{
				0,
				2,
				10,
				39,
				96,
				245,
				408,
				722,
				949
			},
			new int[]
			{
				0,
				1,
				7,
				25,
				85,
				239,
				443,
				818,
				1086
			},
			new int[9],
			new int[]
			{
				0,
				11,
				33,
				66,
				102,
				175,
				231,
				323,
				376
			},
			new int[]
			{
				0,
				8,
				30,
				66,
				110,
				201,
				280,
				436,
				566
			},
			new int[]
			{
				0,
				6,
				27,
				66,
				117,
				226,
				328,
				549,
				756
			},
			new int[]
			{
				0,
				5,
				22,
				64,
				120,
				257,
				382,
				661,
				899
			},
			new int[]
			{
				0,
				4,
				17,
				61,
				123,
				288,
				436,
				772,
				1042
			},
			new int[9],
			new int[]
			{
				0,
				15,
				40,
				76,
				114,
				196,
				258,
				356,
				417
			},
			new int[]
			{
				0,
				13,
				36,
				73,
				116,
				208,
				290,
				462,
				621
			},
			new int[]
			{
				0,
				10,
				33,
				70,
				118,
				219,
				323,
				569,
				825
			},
			new int[]
			{
				0,
				8,
				30,
				71,
				127,
				252,
				376,
				667,
				949
			},
			new int[]
			{
				0,
				7,
				27,
				72,
				135,
				285,
				429,
				766,
				1073
			}
		};

        /// <summary>
        /// This is the middle of the sixth trio. Block 2 overtakes block 0 at the bottom: position
        /// 5 ends at 778 against 777. Block 1 ties block 0 at position 3 with 528, and its fifth
        /// row ends at 725.
        /// </summary>
        private static readonly int[][] CumulativeTable17 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				7,
				23,
				47,
				73,
				122,
				159,
				217,
				248
			},
			new int[]
			{
				0,
				5,
				22,
				50,
				84,
				153,
				210,
				312,
				388
			},
			new int[]
			{
				0,
				4,
				21,
				54,
				96,
				183,
				261,
				406,
				528
			},
			new int[]
			{
				0,
				3,
				16,
				51,
				96,
				207,
				304,
				502,
				653
			},
			new int[]
			{
				0,
				2,
				10,
				48,
				96,
				231,
				348,
				598,
				777
			},
			new int[9],
			new int[]
			{
				0,
				11,
				28,
				53,
				78,
				129,
				167,
				230,
				267
			},
			new int[]
			{
				0,
				9,
				27,
				53,
				83,
				142,
				195,
				303,
				397
			},
			new int[]
			{
				0,
				7,
				25,
				54,
				89,
				156,
				224,
				376,
				528
			},
			new int[]
			{
				0,
				6,
				25,
				57,
				100,
				187,
				273,
				456,
				626
			},
			new int[]
			{
				0,
				5,
				24,
				60,
				111,
				218,
				321,
				536,
				725
			},
			new int[9],
			new int[]
			{
				0,
				15,
				36,
				63,
				92,
				151,
				195,
				265,
				309
			},
			new int[]
			{
				0,
				13,
				32,
				60,
				91,
				157,
				216,
				341,
				459
			},
			new int[]
			{
				0,
				10,
				29,
				57,
				90,
				162,
				236,
				416,
				609
			},
			new int[]
			{
				0,
				9,
				28,
				60,
				100,
				185,
				272,
				480,
				694
			},
			new int[]
			{
				0,
				7,
				28,
				64,
				110,
				208,
				308,
				545,
				778
			}
		};

        /// <summary>
        /// This table closes the sixth trio. Block 0 is now the lowest block at position 1 (173
        /// against 208 and 239). Yet block 1 still ends below it at position 5 (539 against 554),
        /// while block 2 ends at 603.
        /// </summary>
        private static readonly int[][] CumulativeTable18 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				7,
				19,
				36,
				53,
				86,
				111,
				151,
				173
			},
			new int[]
			{
				0,
				5,
				20,
				41,
				65,
				108,
				146,
				216,
				271
			},
			new int[]
			{
				0,
				4,
				21,
				46,
				77,
				129,
				180,
				281,
				370
			},
			new int[]
			{
				0,
				4,
				19,
				47,
				86,
				161,
				228,
				360,
				462
			},
			new int[]
			{
				0,
				3,
				17,
				48,
				95,
				192,
				275,
				439,
				554
			},
			new int[9],
			new int[]
			{
				0,
				11,
				26,
				45,
				65,
				105,
				134,
				180,
				208
			},
			new int[]
			{
				0,
				9,
				24,
				44,
				66,
				111,
				150,
				231,
				305
			},
			new int[]
			{
				0,
				7,
				22,
				42,
				66,
				116,
				166,
				281,
				403
			},
			new int[]
			{
				0,
				6,
				22,
				48,
				78,
				139,
				200,
				337,
				471
			},
			new int[]
			{
				0,
				5,
				23,
				53,
				90,
				162,
				233,
				392,
				539
			},
			new int[9],
			new int[]
			{
				0,
				14,
				31,
				52,
				75,
				120,
				153,
				206,
				239
			},
			new int[]
			{
				0,
				12,
				28,
				50,
				75,
				125,
				171,
				268,
				361
			},
			new int[]
			{
				0,
				10,
				26,
				48,
				74,
				131,
				188,
				329,
				483
			},
			new int[]
			{
				0,
				9,
				25,
				50,
				80,
				144,
				211,
				373,
				543
			},
			new int[]
			{
				0,
				8,
				25,
				52,
				86,
				157,
				233,
				416,
				603
			}
		};

        /// <summary>
        /// This table opens the seventh trio, and block 2 leads at every position: 465, 683, 901,
        /// 1024, 1148, against block 0's 433, 625, 817, 952, 1088. Block 0's fifth row has 1 in
        /// column 1, as in each first-of-trio table.
        /// </summary>
        private static readonly int[][] CumulativeTable19 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				6,
				27,
				64,
				109,
				198,
				263,
				375,
				433
			},
			new int[]
			{
				0,
				4,
				20,
				57,
				106,
				221,
				315,
				501,
				625
			},
			new int[]
			{
				0,
				2,
				12,
				50,
				102,
				243,
				368,
				627,
				817
			},
			new int[]
			{
				0,
				2,
				9,
				37,
				92,
				237,
				399,
				720,
				952
			},
			new int[]
			{
				0,
				1,
				7,
				23,
				81,
				231,
				431,
				813,
				1088
			},
			new int[9],
			new int[]
			{
				0,
				11,
				33,
				68,
				106,
				183,
				242,
				343,
				399
			},
			new int[]
			{
				0,
				9,
				30,
				66,
				110,
				203,
				286,
				453,
				592
			},
			new int[]
			{
				0,
				6,
				26,
				63,
				114,
				224,
				329,
				563,
				785
			},
			new int[]
			{
				0,
				5,
				21,
				61,
				116,
				253,
				383,
				676,
				931
			},
			new int[]
			{
				0,
				3,
				16,
				58,
				118,
				282,
				436,
				789,
				1076
			},
			new int[9],
			new int[]
			{
				0,
				17,
				42,
				81,
				123,
				211,
				277,
				395,
				465
			},
			new int[]
			{
				0,
				13,
				37,
				75,
				120,
				217,
				305,
				501,
				683
			},
			new int[]
			{
				0,
				10,
				32,
				69,
				117,
				223,
				333,
				607,
				901
			},
			new int[]
			{
				0,
				8,
				29,
				69,
				125,
				255,
				386,
				707,
				1024
			},
			new int[]
			{
				0,
				7,
				26,
				69,
				133,
				287,
				439,
				807,
				1148
			}
		};

        /// <summary>
        /// This is the middle of the seventh trio. Block 0 starts lowest, at 252 against 292 and
        /// 355. By position 5 it lies between block 1 (763) and block 2 (860), at 788.
        /// </summary>
        private static readonly int[][] CumulativeTable20 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				7,
				23,
				46,
				72,
				121,
				159,
				219,
				252
			},
			new int[]
			{
				0,
				5,
				21,
				48,
				82,
				150,
				208,
				312,
				392
			},
			new int[]
			{
				0,
				4,
				20,
				51,
				92,
				178,
				257,
				405,
				532
			},
			new int[]
			{
				0,
				3,
				15,
				48,
				92,
				201,
				300,
				504,
				660
			},
			new int[]
			{
				0,
				2,
				10,
				45,
				92,
				224,
				343,
				602,
				788
			},
			new int[9],
			new int[]
			{
				0,
				12,
				30,
				56,
				82,
				138,
				179,
				251,
				292
			},
			new int[]
			{
				0,
				9,
				27,
				54,
				85,
				147,
				203,
				322,
				429
			},
			new int[]
			{
				0,
				7,
				24,
				52,
				87,
				156,
				227,
				393,
				565
			},
			new int[]
			{
				0,
				6,
				23,
				55,
				97,
				187,
				276,
				475,
				664
			},
			new int[]
			{
				0,
				5,
				22,
				58,
				108,
				218,
				325,
				557,
				763
			},
			new int[9],
			new int[]
			{
				0,
				16,
				38,
				69,
				100,
				166,
				214,
				303,
				355
			},
			new int[]
			{
				0,
				13,
				33,
				63,
				96,
				167,
				232,
				381,
				524
			},
			new int[]
			{
				0,
				10,
				28,
				57,
				91,
				168,
				250,
				459,
				693
			},
			new int[]
			{
				0,
				9,
				28,
				59,
				100,
				190,
				285,
				524,
				776
			},
			new int[]
			{
				0,
				7,
				27,
				62,
				108,
				213,
				321,
				589,
				860
			}
		};

        /// <summary>
        /// This table closes the seventh trio. Block 0 stays below both other blocks at every
        /// position, starting at 180 against 235 and 281 and ending at 565 against 581 and 688.
        /// </summary>
        private static readonly int[][] CumulativeTable21 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				7,
				19,
				36,
				53,
				88,
				114,
				157,
				180
			},
			new int[]
			{
				0,
				5,
				19,
				39,
				63,
				106,
				145,
				219,
				278
			},
			new int[]
			{
				0,
				4,
				19,
				43,
				73,
				125,
				176,
				281,
				376
			},
			new int[]
			{
				0,
				3,
				17,
				44,
				83,
				158,
				224,
				363,
				471
			},
			new int[]
			{
				0,
				3,
				15,
				46,
				92,
				191,
				272,
				445,
				565
			},
			new int[9],
			new int[]
			{
				0,
				12,
				28,
				49,
				70,
				113,
				145,
				202,
				235
			},
			new int[]
			{
				0,
				9,
				24,
				45,
				68,
				116,
				158,
				252,
				341
			},
			new int[]
			{
				0,
				7,
				21,
				42,
				66,
				118,
				172,
				303,
				446
			},
			new int[]
			{
				0,
				6,
				21,
				46,
				77,
				141,
				205,
				358,
				514
			},
			new int[]
			{
				0,
				5,
				22,
				51,
				87,
				163,
				238,
				413,
				581
			},
			new int[9],
			new int[]
			{
				0,
				15,
				33,
				57,
				83,
				133,
				170,
				240,
				281
			},
			new int[]
			{
				0,
				13,
				30,
				53,
				80,
				136,
				187,
				308,
				425
			},
			new int[]
			{
				0,
				10,
				26,
				49,
				77,
				138,
				204,
				375,
				569
			},
			new int[]
			{
				0,
				9,
				25,
				50,
				82,
				151,
				226,
				419,
				628
			},
			new int[]
			{
				0,
				7,
				24,
				51,
				87,
				163,
				248,
				463,
				688
			}
		};

        /// <summary>
        /// This table opens the eighth trio and holds the largest value in all twenty-four tables,
        /// 1155, at block 2, position 5. Its block 0 fifth row ends at 1066, below Table19's 1088,
        /// so the first-of-trio end values do not keep rising from table to table.
        /// </summary>
        private static readonly int[][] CumulativeTable22 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				6,
				26,
				64,
				110,
				205,
				274,
				392,
				454
			},
			new int[]
			{
				0,
				4,
				19,
				55,
				102,
				219,
				317,
				510,
				634
			},
			new int[]
			{
				0,
				2,
				11,
				46,
				95,
				233,
				360,
				628,
				814
			},
			new int[]
			{
				0,
				2,
				8,
				33,
				85,
				226,
				382,
				708,
				940
			},
			new int[]
			{
				0,
				1,
				5,
				19,
				74,
				219,
				404,
				788,
				1066
			},
			new int[9],
			new int[]
			{
				0,
				11,
				34,
				70,
				110,
				189,
				249,
				354,
				410
			},
			new int[]
			{
				0,
				8,
				29,
				65,
				111,
				206,
				290,
				459,
				594
			},
			new int[]
			{
				0,
				6,
				24,
				61,
				112,
				224,
				331,
				563,
				778
			},
			new int[]
			{
				0,
				5,
				19,
				58,
				111,
				248,
				380,
				676,
				926
			},
			new int[]
			{
				0,
				3,
				14,
				54,
				110,
				272,
				429,
				789,
				1074
			},
			new int[9],
			new int[]
			{
				0,
				17,
				43,
				84,
				128,
				218,
				287,
				410,
				479
			},
			new int[]
			{
				0,
				13,
				37,
				76,
				122,
				221,
				311,
				511,
				693
			},
			new int[]
			{
				0,
				9,
				31,
				68,
				117,
				225,
				335,
				611,
				906
			},
			new int[]
			{
				0,
				8,
				27,
				67,
				123,
				256,
				387,
				712,
				1031
			},
			new int[]
			{
				0,
				6,
				24,
				67,
				130,
				287,
				439,
				814,
				1155
			}
		};

        /// <summary>
        /// This is the middle of the eighth trio. Block 0's final column runs 258 to 788, the same
        /// 788 that Table20 holds at that spot. Down block 0, column 4 reads 91, 87, 84 at
        /// positions 3 to 5, so a column can fall as well as rise within a block.
        /// </summary>
        private static readonly int[][] CumulativeTable23 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				7,
				23,
				47,
				74,
				124,
				164,
				226,
				258
			},
			new int[]
			{
				0,
				5,
				20,
				48,
				82,
				151,
				211,
				317,
				393
			},
			new int[]
			{
				0,
				3,
				18,
				48,
				91,
				178,
				259,
				409,
				529
			},
			new int[]
			{
				0,
				2,
				13,
				45,
				87,
				196,
				296,
				508,
				658
			},
			new int[]
			{
				0,
				1,
				9,
				41,
				84,
				213,
				334,
				606,
				788
			},
			new int[9],
			new int[]
			{
				0,
				12,
				30,
				57,
				85,
				142,
				184,
				259,
				300
			},
			new int[]
			{
				0,
				9,
				27,
				54,
				86,
				150,
				207,
				328,
				434
			},
			new int[]
			{
				0,
				6,
				24,
				52,
				87,
				157,
				229,
				396,
				568
			},
			new int[]
			{
				0,
				5,
				22,
				53,
				97,
				189,
				278,
				481,
				669
			},
			new int[]
			{
				0,
				5,
				20,
				55,
				107,
				221,
				328,
				566,
				770
			},
			new int[9],
			new int[]
			{
				0,
				17,
				39,
				71,
				100,
				173,
				224,
				319,
				373
			},
			new int[]
			{
				0,
				13,
				34,
				64,
				98,
				172,
				239,
				395,
				544
			},
			new int[]
			{
				0,
				10,
				28,
				56,
				92,
				170,
				254,
				471,
				715
			},
			new int[]
			{
				0,
				8,
				27,
				59,
				100,
				193,
				291,
				537,
				798
			},
			new int[]
			{
				0,
				7,
				26,
				61,
				108,
				216,
				327,
				604,
				882
			}
		};

        /// <summary>
        /// This table closes the last trio. Blocks 1 and 2 both lead block 0 at every position;
        /// block 2 runs 302, 452, 601, 660, 718, against block 0's 182, 279, 376, 472, 569. Block
        /// 2's column 5 holds 141 at positions 1, 2 and 3.
        /// </summary>
        private static readonly int[][] CumulativeTable24 = new int[][]
		{
			new int[9],
			new int[]
			{
				0,
				7,
				19,
				36,
				54,
				89,
				116,
				159,
				182
			},
			new int[]
			{
				0,
				5,
				19,
				39,
				63,
				109,
				147,
				221,
				279
			},
			new int[]
			{
				0,
				4,
				18,
				42,
				72,
				128,
				177,
				283,
				376
			},
			new int[]
			{
				0,
				3,
				16,
				43,
				80,
				162,
				225,
				368,
				472
			},
			new int[]
			{
				0,
				2,
				13,
				43,
				89,
				195,
				273,
				453,
				569
			},
			new int[9],
			new int[]
			{
				0,
				12,
				28,
				50,
				72,
				117,
				150,
				210,
				243
			},
			new int[]
			{
				0,
				9,
				24,
				46,
				69,
				118,
				162,
				260,
				350
			},
			new int[]
			{
				0,
				7,
				21,
				41,
				66,
				119,
				174,
				309,
				456
			},
			new int[]
			{
				0,
				6,
				21,
				46,
				77,
				143,
				208,
				366,
				525
			},
			new int[]
			{
				0,
				5,
				21,
				50,
				87,
				167,
				243,
				423,
				594
			},
			new int[9],
			new int[]
			{
				0,
				16,
				35,
				60,
				87,
				141,
				182,
				258,
				302
			},
			new int[]
			{
				0,
				13,
				30,
				55,
				82,
				141,
				196,
				325,
				452
			},
			new int[]
			{
				0,
				10,
				26,
				49,
				77,
				141,
				210,
				392,
				601
			},
			new int[]
			{
				0,
				8,
				25,
				50,
				82,
				154,
				232,
				436,
				660
			},
			new int[]
			{
				0,
				7,
				24,
				51,
				88,
				167,
				255,
				481,
				718
			}
		};

        /// <summary>
        /// Thirty-five rows of three doubles. Element 0 steps from 0 to 180 by 30, and elements 1
        /// and 2 are two coefficients for that angle. The seven-row sweep repeats five times, so
        /// row = block * 7 + angle / 30. For example, block 2 at 90 is row 2 * 7 + 3 = 17, giving
        /// {90.0, 0.27, 0.73}. Block 0 is all 1.0, and each block's 0 row is 1.0, 1.0. Coefficients
        /// can exceed 1 (block 2 at 30 holds 1.18), and element 1 can exceed element 2 (block 4 at
        /// 120 holds 0.22 and 0.21).
        /// </summary>
        private static readonly double[][] AngleCoefficientTable = new double[][]
		{
			new double[]
			{
				0.0,
				1.0,
				1.0
			},
			new double[]
			{
				30.0,
				1.0,
				1.0
			},
			new double[]
			{
				60.0,
				1.0,
				1.0
			},
			new double[]
			{
				90.0,
				1.0,
				1.0
			},
			new double[]
			{
				120.0,
				1.0,
				1.0
			},
			new double[]
			{
				150.0,
				1.0,
				1.0
			},
			new double[]
			{
				180.0,
				1.0,
				1.0
			},
			new double[]
			{
				0.0,
				1.0,
				1.0
			},
			new double[]
			{
				30.0,
				0.89,
				0.98
			},
			new double[]
			{
				60.0,
				0.59,
				0.93
			},
			new double[]
			{
				90.0,
				0.39,
				0.48
			},
			new double[]
			{
				120.0,
				0.98,
				0.98
			},
			new double[]
			{
				150.0,
				0.99,
				0.99
			},
			new double[]
			{
				180.0,
				0.99,
				0.99
			},
			new double[]
			{
				0.0,
				1.0,
				1.0
			},
			new double[]
			{
				30.0,
				0.68,
				1.18
			},
			new double[]
			{
				60.0,
				0.41,
				0.77
			},
			new double[]
			{
				90.0,
				0.27,
				0.73
			},
			new double[]
			{
				120.0,
				0.28,
				0.73
			},
			new double[]
			{
				150.0,
				0.45,
				1.14
			},
			new double[]
			{
				180.0,
				0.23,
				0.73
			},
			new double[]
			{
				0.0,
				1.0,
				1.0
			},
			new double[]
			{
				30.0,
				0.75,
				1.16
			},
			new double[]
			{
				60.0,
				0.41,
				0.79
			},
			new double[]
			{
				90.0,
				0.27,
				0.61
			},
			new double[]
			{
				120.0,
				0.2,
				0.59
			},
			new double[]
			{
				150.0,
				0.41,
				0.6
			},
			new double[]
			{
				180.0,
				0.2,
				0.57
			},
			new double[]
			{
				0.0,
				1.0,
				1.0
			},
			new double[]
			{
				30.0,
				0.85,
				1.0
			},
			new double[]
			{
				60.0,
				0.58,
				0.67
			},
			new double[]
			{
				90.0,
				0.33,
				0.33
			},
			new double[]
			{
				120.0,
				0.22,
				0.21
			},
			new double[]
			{
				150.0,
				0.27,
				0.25
			},
			new double[]
			{
				180.0,
				0.17,
				0.18
			}
		};
    }
}
