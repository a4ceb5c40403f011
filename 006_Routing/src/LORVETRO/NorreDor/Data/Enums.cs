/*
 * Gives each measured or derived quantity a fixed integer id, grouped into numeric blocks by where
 * the value comes from. Sentence readings use 1 to 73, inclinometer text uses 101 and 102, and the
 * two AIS blocks start at 201 and 301. Shaft and engine values start at 401, and flows, densities
 * and totals run from 450 to 689. Room and cargo temperatures start at 700, and derived distances
 * use 511 to 522. Every member has an explicit number, so reordering or inserting members leaves
 * existing values alone, but changing a number changes which quantity a stored integer refers to.
 * A second enum is a two-state subscription flag with display text.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
    /// <summary>
    /// ComVisible(false) keeps this enum out of COM exposure. Numbers between blocks, such as 74 to
    /// 100, are left unassigned.
    /// </summary>
    [ComVisible(false)]
    public enum StatId
    {
        /// <summary>
        /// default(StatId) and any uninitialised StatId field hold 0, which matches no member. The
        /// -1 marker has to be assigned explicitly, so a test against Stat_NA alone does not catch
        /// the zero case.
        /// </summary>
        Stat_NA = -1,
        /// <summary>
        /// Members 1 to 73 are named by the sentence prefix their value comes from, so one quantity
        /// can have several ids. True heading, for example, is HDG 13, HDT 15, OSD 32, THS 55 and
        /// VHW 64. A caller selects the source by choosing the member.
        /// </summary>
        DBK_DepthBelowKeel = 1,
        DBS_DepthBelowSurface = 2,
        DBT_DepthBelowTransducer = 3,
        DPT_DepthBelowTransducer = 4,
        DPT_DepthBelowWaterline = 5,
        DPT_DepthBelowKeel = 6,
        /// <summary>
        /// Each position is split into a LAT and a LON member with consecutive numbers, LAT first:
        /// GGA 7/8, GLL 9/10, GNS 11/12 and RMC 33/34.
        /// </summary>
        GGA_PositionLAT = 7,
        GGA_PositionLON = 8,
        GLL_PositionLAT = 9,
        GLL_PositionLON = 10,
        GNS_PositionLAT = 11,
        GNS_PositionLON = 12,
        HDG_HeadingTrue = 13,
        HDM_HeadingMagnetic = 14,
        HDT_HeadingTrue = 15,
        MWD_WindDirectionTrue = 16,
        MWD_WindSpeedTrue = 17,
        MWV_WindDirectionTrue = 18,
        MWV_WindDirectionRelative = 19,
        MWV_WindSpeedTrue = 20,
        MWV_WindSpeedRelative = 21,
        MDA_BaroPressure = 22,
        MDA_AirTemperature = 23,
        MDA_WaterTemperature = 24,
        MDA_RelativeHumidity = 25,
        MDA_AbsoluteHumidity = 26,
        MDA_DewPoint = 27,
        MDA_WindDirectionTrue = 28,
        MDA_WindSpeedTrue = 29,
        MTA_AirTemperature = 30,
        MTW_WaterTemperature = 31,
        OSD_HeadingTrue = 32,
        RMC_PositionLAT = 33,
        RMC_PositionLON = 34,
        RMC_SpeedOverGround = 35,
        RMC_CourseOverGround = 36,
        ROT_RateOfTurn = 37,
        /// <summary>
        /// RPM values come in three runs indexed 0 to 4: shaft speed at 38 + k, engine speed at 43
        /// + k and propeller pitch at 48 + k. For example, RPM_EngineSpeed_Num3 = 43 + 3 = 46.
        /// </summary>
        RPM_ShaftSpeed_Num0 = 38,
        RPM_ShaftSpeed_Num1 = 39,
        RPM_ShaftSpeed_Num2 = 40,
        RPM_ShaftSpeed_Num3 = 41,
        RPM_ShaftSpeed_Num4 = 42,
        RPM_EngineSpeed_Num0 = 43,
        RPM_EngineSpeed_Num1 = 44,
        RPM_EngineSpeed_Num2 = 45,
        RPM_EngineSpeed_Num3 = 46,
        RPM_EngineSpeed_Num4 = 47,
        RPM_PropellerPitch_Num0 = 48,
        RPM_PropellerPitch_Num1 = 49,
        RPM_PropellerPitch_Num2 = 50,
        RPM_PropellerPitch_Num3 = 51,
        RPM_PropellerPitch_Num4 = 52,
        RSA_RudderAngleStarboardRelative = 53,
        RSA_RudderAnglePortRelative = 54,
        THS_HeadingTrue = 55,
        VBW_LongitudinalWaterSpeed = 56,
        VBW_TransverseWaterSpeed = 57,
        VBW_LongitudinalGroundSpeed = 58,
        VBW_TransverseGroundSpeed = 59,
        VBW_SternTransverseWaterSpeed = 60,
        VBW_SternTransverseGroundSpeed = 61,
        VDR_CurrentDirectionTrue = 62,
        VDR_CurrentSpeed = 63,
        VHW_HeadingTrue = 64,
        VHW_SpeedThroughWater = 65,
        VLW_DistanceThroughWater = 66,
        VLW_DistanceOverGround = 67,
        VWR_WindDirectionRelative = 68,
        VWR_WindSpeedRelative = 69,
        MWH_WaveHeight = 70,
        MWS_SeaState = 71,
        YWS_Salinity = 72,
        YWS_Chlorinity = 73,

        /// <summary>
        /// Pitch and roll open their own block at 101, well clear of the sentence block that ends
        /// at 73.
        /// </summary>
        TXT_Inclinometer_Pitch = 101,
        TXT_Inclinometer_Roll = 102,

        /// <summary>
        /// VDM fields fill 201 to 235 in message-number order, and each message lists only the
        /// fields it carries. Message 04 has only a position, and message 05 has only a draught.
        /// </summary>
        VDM_AISmsg01_RateOfTurn = 201,
        VDM_AISmsg01_SpeedOverGround = 202,
        VDM_AISmsg01_PositionLAT = 203,
        VDM_AISmsg01_PositionLON = 204,
        VDM_AISmsg01_CourseOverGround = 205,
        VDM_AISmsg01_HeadingTrue = 206,

        VDM_AISmsg02_RateOfTurn = 207,
        VDM_AISmsg02_SpeedOverGround = 208,
        VDM_AISmsg02_PositionLAT = 209,
        VDM_AISmsg02_PositionLON = 210,
        VDM_AISmsg02_CourseOverGround = 211,
        VDM_AISmsg02_HeadingTrue = 212,

        VDM_AISmsg03_RateOfTurn = 213,
        VDM_AISmsg03_SpeedOverGround = 214,
        VDM_AISmsg03_PositionLAT = 215,
        VDM_AISmsg03_PositionLON = 216,
        VDM_AISmsg03_CourseOverGround = 217,
        VDM_AISmsg03_HeadingTrue = 218,

        VDM_AISmsg04_PositionLAT = 219,
        VDM_AISmsg04_PositionLON = 220,

        VDM_AISmsg05_MaxPresentStaticDraught = 221,

        VDM_AISmsg11_PositionLAT = 222,
        VDM_AISmsg11_PositionLON = 223,

        VDM_AISmsg18_SpeedOverGround = 224,
        VDM_AISmsg18_PositionLAT = 225,
        VDM_AISmsg18_PositionLON = 226,
        VDM_AISmsg18_CourseOverGround = 227,
        VDM_AISmsg18_HeadingTrue = 228,

        VDM_AISmsg19_SpeedOverGround = 229,
        VDM_AISmsg19_PositionLAT = 230,
        VDM_AISmsg19_PositionLON = 231,
        VDM_AISmsg19_CourseOverGround = 232,
        VDM_AISmsg19_HeadingTrue = 233,

        VDM_AISmsg21_PositionLAT = 234,
        VDM_AISmsg21_PositionLON = 235,

        /// <summary>
        /// Each VDO member equals its VDM counterpart plus 100, in the same order.
        /// VDM_AISmsg18_PositionLAT is 225 and VDO_AISmsg18_PositionLAT is 325. Adding or moving a
        /// field in one block without the other breaks this offset.
        /// </summary>
        VDO_AISmsg01_RateOfTurn = 301,
        VDO_AISmsg01_SpeedOverGround = 302,
        VDO_AISmsg01_PositionLAT = 303,
        VDO_AISmsg01_PositionLON = 304,
        VDO_AISmsg01_CourseOverGround = 305,
        VDO_AISmsg01_HeadingTrue = 306,

        VDO_AISmsg02_RateOfTurn = 307,
        VDO_AISmsg02_SpeedOverGround = 308,
        VDO_AISmsg02_PositionLAT = 309,
        VDO_AISmsg02_PositionLON = 310,
        VDO_AISmsg02_CourseOverGround = 311,
        VDO_AISmsg02_HeadingTrue = 312,

        VDO_AISmsg03_RateOfTurn = 313,
        VDO_AISmsg03_SpeedOverGround = 314,
        VDO_AISmsg03_PositionLAT = 315,
        VDO_AISmsg03_PositionLON = 316,
        VDO_AISmsg03_CourseOverGround = 317,
        VDO_AISmsg03_HeadingTrue = 318,

        VDO_AISmsg04_PositionLAT = 319,
        VDO_AISmsg04_PositionLON = 320,

        VDO_AISmsg05_MaxPresentStaticDraught = 321,

        VDO_AISmsg11_PositionLAT = 322,
        VDO_AISmsg11_PositionLON = 323,

        VDO_AISmsg18_SpeedOverGround = 324,
        VDO_AISmsg18_PositionLAT = 325,
        VDO_AISmsg18_PositionLON = 326,
        VDO_AISmsg18_CourseOverGround = 327,
        VDO_AISmsg18_HeadingTrue = 328,

        VDO_AISmsg19_SpeedOverGround = 329,
        VDO_AISmsg19_PositionLAT = 330,
        VDO_AISmsg19_PositionLON = 331,
        VDO_AISmsg19_CourseOverGround = 332,
        VDO_AISmsg19_HeadingTrue = 333,

        VDO_AISmsg21_PositionLAT = 334,
        VDO_AISmsg21_PositionLON = 335,

        /// <summary>
        /// Three groups of six share one fixed order: shaft speed, engine speed, shaft torque,
        /// shaft power, engine power, shaft thrust. Group n starts at 401 + 6n, so S_ShaftPower2 =
        /// 401 + 12 + 3 = 416. Group 0 has no numeric suffix.
        /// </summary>
        S_ShaftSpeed = 401,
        S_EngineSpeed = 402,
        S_ShaftTorque = 403,
        S_ShaftPower = 404,
        S_EnginePower = 405,
        S_ShaftThrust = 406,
        S_ShaftSpeed1 = 407,
        S_EngineSpeed1 = 408,
        S_ShaftTorque1 = 409,
        S_ShaftPower1 = 410,
        S_EnginePower1 = 411,
        S_ShaftThrust1 = 412,
        S_ShaftSpeed2 = 413,
        S_EngineSpeed2 = 414,
        S_ShaftTorque2 = 415,
        S_ShaftPower2 = 416,
        S_EnginePower2 = 417,
        S_ShaftThrust2 = 418,

        /// <summary>
        /// Mass flows 0 to 19 use 450 + n. Mass flows 20 to 39 resume at 490 + (n − 20), after the
        /// volume-flow block at 470 to 489, so F_MassFlow_25 = 495. Subtracting 450 gives the index
        /// only for 0 to 19.
        /// </summary>
        F_MassFlow_0 = 450,
        F_MassFlow_1 = 451,
        F_MassFlow_2 = 452,
        F_MassFlow_3 = 453,
        F_MassFlow_4 = 454,
        F_MassFlow_5 = 455,
        F_MassFlow_6 = 456,
        F_MassFlow_7 = 457,
        F_MassFlow_8 = 458,
        F_MassFlow_9 = 459,
        F_MassFlow_10 = 460,
        F_MassFlow_11 = 461,
        F_MassFlow_12 = 462,
        F_MassFlow_13 = 463,
        F_MassFlow_14 = 464,
        F_MassFlow_15 = 465,
        F_MassFlow_16 = 466,
        F_MassFlow_17 = 467,
        F_MassFlow_18 = 468,
        F_MassFlow_19 = 469,
        F_MassFlow_20 = 490,
        F_MassFlow_21 = 491,
        F_MassFlow_22 = 492,
        F_MassFlow_23 = 493,
        F_MassFlow_24 = 494,
        F_MassFlow_25 = 495,
        F_MassFlow_26 = 496,
        F_MassFlow_27 = 497,
        F_MassFlow_28 = 498,
        F_MassFlow_29 = 499,
        F_MassFlow_30 = 500,
        F_MassFlow_31 = 501,
        F_MassFlow_32 = 502,
        F_MassFlow_33 = 503,
        F_MassFlow_34 = 504,
        F_MassFlow_35 = 505,
        F_MassFlow_36 = 506,
        F_MassFlow_37 = 507,
        F_MassFlow_38 = 508,
        F_MassFlow_39 = 509,

        /// <summary>
        /// Volume flow n is mass flow n plus 20 for n from 0 to 19, so F_VolumeFlow_7 = 477 against
        /// F_MassFlow_7 = 457. These members are declared after the mass-flow members but numbered
        /// below the second half of them.
        /// </summary>
        F_VolumeFlow_0 = 470,
        F_VolumeFlow_1 = 471,
        F_VolumeFlow_2 = 472,
        F_VolumeFlow_3 = 473,
        F_VolumeFlow_4 = 474,
        F_VolumeFlow_5 = 475,
        F_VolumeFlow_6 = 476,
        F_VolumeFlow_7 = 477,
        F_VolumeFlow_8 = 478,
        F_VolumeFlow_9 = 479,
        F_VolumeFlow_10 = 480,
        F_VolumeFlow_11 = 481,
        F_VolumeFlow_12 = 482,
        F_VolumeFlow_13 = 483,
        F_VolumeFlow_14 = 484,
        F_VolumeFlow_15 = 485,
        F_VolumeFlow_16 = 486,
        F_VolumeFlow_17 = 487,
        F_VolumeFlow_18 = 488,
        F_VolumeFlow_19 = 489,

        /// <summary>
        /// Volume temperatures have a Celsius run at 530 + n and a Fahrenheit run 20 higher.
        /// F_VolumeTemp_F4 = 554 pairs with F_VolumeTemp_C4 = 534.
        /// </summary>
        F_VolumeTemp_C0 = 530,
        F_VolumeTemp_C1 = 531,
        F_VolumeTemp_C2 = 532,
        F_VolumeTemp_C3 = 533,
        F_VolumeTemp_C4 = 534,
        F_VolumeTemp_C5 = 535,
        F_VolumeTemp_C6 = 536,
        F_VolumeTemp_C7 = 537,
        F_VolumeTemp_C8 = 538,
        F_VolumeTemp_C9 = 539,
        F_VolumeTemp_C10 = 540,
        F_VolumeTemp_C11 = 541,
        F_VolumeTemp_C12 = 542,
        F_VolumeTemp_C13 = 543,
        F_VolumeTemp_C14 = 544,
        F_VolumeTemp_C15 = 545,
        F_VolumeTemp_C16 = 546,
        F_VolumeTemp_C17 = 547,
        F_VolumeTemp_C18 = 548,
        F_VolumeTemp_C19 = 549,

        F_VolumeTemp_F0 = 550,
        F_VolumeTemp_F1 = 551,
        F_VolumeTemp_F2 = 552,
        F_VolumeTemp_F3 = 553,
        F_VolumeTemp_F4 = 554,
        F_VolumeTemp_F5 = 555,
        F_VolumeTemp_F6 = 556,
        F_VolumeTemp_F7 = 557,
        F_VolumeTemp_F8 = 558,
        F_VolumeTemp_F9 = 559,
        F_VolumeTemp_F10 = 560,
        F_VolumeTemp_F11 = 561,
        F_VolumeTemp_F12 = 562,
        F_VolumeTemp_F13 = 563,
        F_VolumeTemp_F14 = 564,
        F_VolumeTemp_F15 = 565,
        F_VolumeTemp_F16 = 566,
        F_VolumeTemp_F17 = 567,
        F_VolumeTemp_F18 = 568,
        F_VolumeTemp_F19 = 569,

        /// <summary>
        /// Ten density ids sit at 580 + n; unlike the flow blocks, none go past index 9.
        /// </summary>
        F_FluidDensity_0 = 580,
        F_FluidDensity_1 = 581,
        F_FluidDensity_2 = 582,
        F_FluidDensity_3 = 583,
        F_FluidDensity_4 = 584,
        F_FluidDensity_5 = 585,
        F_FluidDensity_6 = 586,
        F_FluidDensity_7 = 587,
        F_FluidDensity_8 = 588,
        F_FluidDensity_9 = 589,

        /// <summary>
        /// Totals follow the flow layout: mass totals at 650 + n and volume totals 20 higher.
        /// F_MassTotal_12 = 662 and F_VolumeTotal_12 = 682.
        /// </summary>
        F_MassTotal_0 = 650,
        F_MassTotal_1 = 651,
        F_MassTotal_2 = 652,
        F_MassTotal_3 = 653,
        F_MassTotal_4 = 654,
        F_MassTotal_5 = 655,
        F_MassTotal_6 = 656,
        F_MassTotal_7 = 657,
        F_MassTotal_8 = 658,
        F_MassTotal_9 = 659,
        F_MassTotal_10 = 660,
        F_MassTotal_11 = 661,
        F_MassTotal_12 = 662,
        F_MassTotal_13 = 663,
        F_MassTotal_14 = 664,
        F_MassTotal_15 = 665,
        F_MassTotal_16 = 666,
        F_MassTotal_17 = 667,
        F_MassTotal_18 = 668,
        F_MassTotal_19 = 669,

        F_VolumeTotal_0 = 670,
        F_VolumeTotal_1 = 671,
        F_VolumeTotal_2 = 672,
        F_VolumeTotal_3 = 673,
        F_VolumeTotal_4 = 674,
        F_VolumeTotal_5 = 675,
        F_VolumeTotal_6 = 676,
        F_VolumeTotal_7 = 677,
        F_VolumeTotal_8 = 678,
        F_VolumeTotal_9 = 679,
        F_VolumeTotal_10 = 680,
        F_VolumeTotal_11 = 681,
        F_VolumeTotal_12 = 682,
        F_VolumeTotal_13 = 683,
        F_VolumeTotal_14 = 684,
        F_VolumeTotal_15 = 685,
        F_VolumeTotal_16 = 686,
        F_VolumeTotal_17 = 687,
        F_VolumeTotal_18 = 688,
        F_VolumeTotal_19 = 689,

        /// <summary>
        /// Room temperatures come in Celsius and Fahrenheit triples: engine room C 700 to 702 and F
        /// 703 to 705, bridge C 706 to 708 and F 709 to 711. Each F member is its C member plus 3.
        /// </summary>
        E_EngineRoomTemp_C0 = 700,
        E_EngineRoomTemp_C1 = 701,
        E_EngineRoomTemp_C2 = 702,

        E_EngineRoomTemp_F0 = 703,
        E_EngineRoomTemp_F1 = 704,
        E_EngineRoomTemp_F2 = 705,

        E_BridgeTemp_C0 = 706,
        E_BridgeTemp_C1 = 707,
        E_BridgeTemp_C2 = 708,

        E_BridgeTemp_F0 = 709,
        E_BridgeTemp_F1 = 710,
        E_BridgeTemp_F2 = 711,

        /// <summary>
        /// Cargo temperatures run from C0 at 712 to C10 at 722. E_CargoTemp_F3 = 726, which is
        /// E_CargoTemp_C3 (715) plus 11.
        /// </summary>
        E_CargoTemp_C0 = 712,
        E_CargoTemp_C1 = 713,
        E_CargoTemp_C2 = 714,
        E_CargoTemp_C3 = 715,
        E_CargoTemp_C4 = 716,
        E_CargoTemp_C5 = 717,
        E_CargoTemp_C6 = 718,
        E_CargoTemp_C7 = 719,
        E_CargoTemp_C8 = 720,
        E_CargoTemp_C9 = 721,
        E_CargoTemp_C10 = 722,

        E_CargoTemp_F0 = 723,
        E_CargoTemp_F1 = 724,
        E_CargoTemp_F2 = 725,
        E_CargoTemp_F3 = 726,
        E_CargoTemp_F4 = 727,
        E_CargoTemp_F5 = 728,
        E_CargoTemp_F6 = 729,
        E_CargoTemp_F7 = 730,
        E_CargoTemp_F8 = 731,
        E_CargoTemp_F9 = 732,
        E_CargoTemp_F10 = 734,

        /// <summary>
        /// These distances are derived from position fixes rather than read from a sentence. Their
        /// numbers follow the mass-flow block.
        /// </summary>
        GGA_CALCULATED_DistanceOverGround = 511,
        GLL_CALCULATED_DistanceOverGround = 512,
        GNS_CALCULATED_DistanceOverGround = 513,
        RMC_CALCULATED_DistanceOverGround = 514,

        /// <summary>
        /// The two through-water distances take 521 and 522. They sit apart from the over-ground
        /// group at 511 to 514 and below the volume-temperature block that starts at 530.
        /// </summary>
        VBW_CALCULATED_DistanceThroughWater = 521,
        VHW_CALCULATED_DistanceThroughWater = 522

    }

    /// <summary>
    /// This two-state flag is stored as a short, not an int. Its zero value, Inactive, is also what
    /// default(SubscriptionStatusType) gives.
    /// </summary>
    [ComVisible(false)]
    public enum SubscriptionStatusType : short
    {
        /// <summary>
        /// DescriptionAttribute gives display text that can be read by reflection; here it matches
        /// the member name.
        /// </summary>
        [Description("Inactive")]
        Inactive = 0,
        [Description("Active")]
        Active = 1
    }
}
