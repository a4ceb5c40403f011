/*
 * Named unsigned integer constants whose values equal the number in each name, so Code7 is 7 and
 * Code20484 is 20484. There are no methods, fields with state, or ordering rules, and callers read
 * the constants directly. Being const, each value is fixed at compile time and copied into every
 * place that uses it. The values fall into separate groups: a full run from 1 to 192, then 300 to
 * 304, then 400 to 402, then a large block from 20484 to 20722 with a few gaps, then a small block
 * near 22484, plus one value declared last.
 */
namespace Routing {
    /// <summary>
    /// Being static, the class cannot be instantiated or derived from, and being internal, its
    /// constants are visible only inside this assembly or one granted access to its internals.
    /// Because const values are copied into callers when they are built, changing a number here
    /// takes effect in a caller only once that caller is rebuilt.
    /// </summary>
    internal static class StatusCodes {
        /// <summary>
        /// Every constant is a uint, so none can be negative. Passing one where an int is expected
        /// needs an explicit cast, because C# has no implicit conversion from a uint constant to
        /// int. Mixing one with an int in arithmetic or a comparison promotes both operands to
        /// long. All values shown are below 32768, so casting any of them to int, short or ushort
        /// keeps the exact number.
        /// </summary>
        public const uint Code1 = 1;
        /// <summary>
        /// The first group runs without a break from Code1 up to Code192, so a test such as value
        /// &gt;= Code1 &amp;&amp; value &lt;= Code192 matches only values that have a name in this
        /// run.
        /// </summary>
        public const uint Code2 = 2;
        public const uint Code3 = 3;
        public const uint Code4 = 4;
        public const uint Code5 = 5;
        public const uint Code6 = 6;
        public const uint Code7 = 7;
        public const uint Code8 = 8;
        public const uint Code9 = 9;
        public const uint Code10 = 10;
        public const uint Code11 = 11;
        public const uint Code12 = 12;
        public const uint Code13 = 13;
        public const uint Code14 = 14;
        public const uint Code15 = 15;
        public const uint Code16 = 16;
        public const uint Code17 = 17;
        public const uint Code18 = 18;
        public const uint Code19 = 19;
        public const uint Code20 = 20;
        public const uint Code21 = 21;
        public const uint Code22 = 22;
        public const uint Code23 = 23;
        public const uint Code24 = 24;
        public const uint Code25 = 25;
        public const uint Code26 = 26;
        public const uint Code27 = 27;
        public const uint Code28 = 28;
        public const uint Code29 = 29;
        public const uint Code30 = 30;
        public const uint Code31 = 31;
        public const uint Code32 = 32;
        public const uint Code33 = 33;
        public const uint Code34 = 34;
        public const uint Code35 = 35;
        public const uint Code36 = 36;
        public const uint Code37 = 37;
        public const uint Code38 = 38;
        public const uint Code39 = 39;
        public const uint Code40 = 40;
        public const uint Code41 = 41;
        public const uint Code42 = 42;
        public const uint Code43 = 43;
        public const uint Code44 = 44;
        public const uint Code45 = 45;
        public const uint Code46 = 46;
        public const uint Code47 = 47;
        public const uint Code48 = 48;
        public const uint Code49 = 49;
        public const uint Code50 = 50;
        public const uint Code51 = 51;
        public const uint Code52 = 52;
        public const uint Code53 = 53;
        public const uint Code54 = 54;
        public const uint Code55 = 55;
        public const uint Code56 = 56;
        public const uint Code57 = 57;
        public const uint Code58 = 58;
        public const uint Code59 = 59;
        public const uint Code60 = 60;
        public const uint Code61 = 61;
        public const uint Code62 = 62;
        public const uint Code63 = 63;
        public const uint Code64 = 64;
        public const uint Code65 = 65;
        public const uint Code66 = 66;
        public const uint Code67 = 67;
        public const uint Code68 = 68;
        public const uint Code69 = 69;
        public const uint Code70 = 70;
        public const uint Code71 = 71;
        public const uint Code72 = 72;
        public const uint Code73 = 73;
        public const uint Code74 = 74;
        public const uint Code75 = 75;
        public const uint Code76 = 76;
        public const uint Code77 = 77;
        public const uint Code78 = 78;
        public const uint Code79 = 79;
        public const uint Code80 = 80;
        public const uint Code81 = 81;
        public const uint Code82 = 82;
        public const uint Code83 = 83;
        public const uint Code84 = 84;
        public const uint Code85 = 85;
        public const uint Code86 = 86;
        public const uint Code87 = 87;
        public const uint Code88 = 88;
        public const uint Code89 = 89;
        public const uint Code90 = 90;
        public const uint Code91 = 91;
        public const uint Code92 = 92;
        public const uint Code93 = 93;
        public const uint Code94 = 94;
        public const uint Code95 = 95;
        public const uint Code96 = 96;
        public const uint Code97 = 97;
        public const uint Code98 = 98;
        public const uint Code99 = 99;
        /// <summary>
        /// Code100 keeps the same pattern of name and value. Any new entry should also keep its
        /// value equal to its suffix, so a reader never sees a name that reads as one number but
        /// holds another.
        /// </summary>
        public const uint Code100 = 100;
        public const uint Code101 = 101;
        public const uint Code102 = 102;
        public const uint Code103 = 103;
        public const uint Code104 = 104;
        public const uint Code105 = 105;
        public const uint Code106 = 106;
        public const uint Code107 = 107;
        public const uint Code108 = 108;
        public const uint Code109 = 109;
        public const uint Code110 = 110;
        public const uint Code111 = 111;
        public const uint Code112 = 112;
        public const uint Code113 = 113;
        public const uint Code114 = 114;
        public const uint Code115 = 115;
        public const uint Code116 = 116;
        public const uint Code117 = 117;
        public const uint Code118 = 118;
        public const uint Code119 = 119;
        public const uint Code120 = 120;
        public const uint Code121 = 121;
        public const uint Code122 = 122;
        public const uint Code123 = 123;
        public const uint Code124 = 124;
        public const uint Code125 = 125;
        public const uint Code126 = 126;
        public const uint Code127 = 127;
        public const uint Code128 = 128;
        public const uint Code129 = 129;
        public const uint Code130 = 130;
        public const uint Code131 = 131;
        public const uint Code132 = 132;
        public const uint Code133 = 133;
        public const uint Code134 = 134;
        public const uint Code135 = 135;
        public const uint Code136 = 136;
        public const uint Code137 = 137;
        public const uint Code138 = 138;
        public const uint Code139 = 139;
        public const uint Code140 = 140;
        public const uint Code141 = 141;
        public const uint Code142 = 142;
        public const uint Code143 = 143;
        public const uint Code144 = 144;
        public const uint Code145 = 145;
        public const uint Code146 = 146;
        public const uint Code147 = 147;
        public const uint Code148 = 148;
        public const uint Code149 = 149;
        public const uint Code150 = 150;
        public const uint Code151 = 151;
        public const uint Code152 = 152;
        public const uint Code153 = 153;
        public const uint Code154 = 154;
        public const uint Code155 = 155;
        public const uint Code156 = 156;
        public const uint Code157 = 157;
        public const uint Code158 = 158;
        public const uint Code159 = 159;
        public const uint Code160 = 160;
        public const uint Code161 = 161;
        public const uint Code162 = 162;
        public const uint Code163 = 163;
        public const uint Code164 = 164;
        public const uint Code166 = 166;
        public const uint Code167 = 167;
        /// <summary>
        /// Code165 is declared after Code166 and Code167, but field order has no effect on the
        /// value of a const. The run from 1 to 192 therefore still has no missing number, even
        /// though reading top to bottom does not give ascending order here.
        /// </summary>
        public const uint Code165 = 165;
        public const uint Code168 = 168;
        public const uint Code169 = 169;
        public const uint Code170 = 170;
        public const uint Code171 = 171;
        public const uint Code172 = 172;
        public const uint Code173 = 173;
        public const uint Code174 = 174;
        public const uint Code175 = 175;
        public const uint Code176 = 176;
        public const uint Code177 = 177;
        public const uint Code178 = 178;
        public const uint Code179 = 179;
        public const uint Code180 = 180;
        public const uint Code181 = 181;
        public const uint Code182 = 182;
        public const uint Code183 = 183;
        public const uint Code184 = 184;
        public const uint Code185 = 185;
        public const uint Code186 = 186;
        public const uint Code187 = 187;
        public const uint Code188 = 188;
        public const uint Code189 = 189;
        public const uint Code190 = 190;
        public const uint Code191 = 191;
        /// <summary>
        /// The first group stops at 192 and the next begins at 300. Values 193 through 299 have no
        /// constant in this class, so a range check that runs past Code192 would accept numbers
        /// with no name.
        /// </summary>
        public const uint Code192 = 192;

        /// <summary>
        /// The second group is five consecutive values, 300 to 304. Values 305 through 399 are not
        /// named.
        /// </summary>
        public const uint Code300 = 300;
        public const uint Code301 = 301;
        public const uint Code302 = 302;
        public const uint Code303 = 303;
        public const uint Code304 = 304;
        
        /// <summary>
        /// The third group is three consecutive values, 400 to 402. After it, nothing up to 20483
        /// has a constant, so the next group starts far above this one.
        /// </summary>
        public const uint Code400 = 400;
        public const uint Code401 = 401;
        public const uint Code402 = 402;

        /// <summary>
        /// The largest group starts here at 20484 and ends at 20722, but it is not contiguous.
        /// Values 20498, 20509, 20539, 20580, 20609, 20684 and 20717 have no constant. A test that
        /// only checks a value lies between Code20484 and Code20722 therefore also accepts those
        /// seven unnamed numbers.
        /// </summary>
        public const uint Code20484 = 20484;
        public const uint Code20485 = 20485;
        public const uint Code20486 = 20486;
        public const uint Code20487 = 20487;
        public const uint Code20488 = 20488;
        public const uint Code20489 = 20489;
        public const uint Code20490 = 20490;
        public const uint Code20491 = 20491;
        public const uint Code20492 = 20492;
        public const uint Code20493 = 20493;
        public const uint Code20494 = 20494;
        public const uint Code20495 = 20495;
        public const uint Code20496 = 20496;
        public const uint Code20497 = 20497;
        /// <summary>
        /// The group skips 20498, going from Code20497 straight to Code20499.
        /// </summary>
        public const uint Code20499 = 20499;
        public const uint Code20500 = 20500;
        public const uint Code20501 = 20501;
        public const uint Code20502 = 20502;
        public const uint Code20503 = 20503;
        public const uint Code20504 = 20504;
        public const uint Code20505 = 20505;
        public const uint Code20506 = 20506;
        public const uint Code20507 = 20507;
        public const uint Code20508 = 20508;
        /// <summary>
        /// The group skips 20509 between Code20508 and Code20510.
        /// </summary>
        public const uint Code20510 = 20510;
        public const uint Code20511 = 20511;
        public const uint Code20512 = 20512;
        public const uint Code20513 = 20513;
        public const uint Code20514 = 20514;
        public const uint Code20515 = 20515;
        public const uint Code20516 = 20516;
        public const uint Code20517 = 20517;
        public const uint Code20518 = 20518;
        public const uint Code20519 = 20519;
        public const uint Code20520 = 20520;
        public const uint Code20521 = 20521;
        public const uint Code20522 = 20522;
        public const uint Code20523 = 20523;
        public const uint Code20524 = 20524;
        public const uint Code20525 = 20525;
        public const uint Code20526 = 20526;
        public const uint Code20527 = 20527;
        public const uint Code20528 = 20528;
        public const uint Code20529 = 20529;
        public const uint Code20530 = 20530;
        public const uint Code20531 = 20531;
        public const uint Code20532 = 20532;
        public const uint Code20533 = 20533;
        public const uint Code20534 = 20534;
        public const uint Code20535 = 20535;
        public const uint Code20536 = 20536;
        public const uint Code20537 = 20537;
        public const uint Code20538 = 20538;
        /// <summary>
        /// The group skips 20539 between Code20538 and Code20540.
        /// </summary>
        public const uint Code20540 = 20540;
        public const uint Code20541 = 20541;
        public const uint Code20542 = 20542;
        public const uint Code20543 = 20543;
        public const uint Code20544 = 20544;
        public const uint Code20545 = 20545;
        public const uint Code20546 = 20546;
        public const uint Code20547 = 20547;
        public const uint Code20548 = 20548;
        public const uint Code20549 = 20549;
        public const uint Code20550 = 20550;
        public const uint Code20551 = 20551;
        public const uint Code20552 = 20552;
        public const uint Code20553 = 20553;
        public const uint Code20554 = 20554;
        public const uint Code20555 = 20555;
        public const uint Code20556 = 20556;
        public const uint Code20557 = 20557;
        public const uint Code20558 = 20558;
        public const uint Code20559 = 20559;
        public const uint Code20560 = 20560;
        public const uint Code20561 = 20561;
        public const uint Code20562 = 20562;
        public const uint Code20563 = 20563;
        public const uint Code20564 = 20564;
        public const uint Code20565 = 20565;
        public const uint Code20566 = 20566;
        public const uint Code20567 = 20567;
        public const uint Code20568 = 20568;
        public const uint Code20569 = 20569;
        public const uint Code20570 = 20570;
        public const uint Code20571 = 20571;
        public const uint Code20572 = 20572;
        public const uint Code20573 = 20573;
        public const uint Code20574 = 20574;
        public const uint Code20575 = 20575;
        public const uint Code20576 = 20576;
        public const uint Code20577 = 20577;
        public const uint Code20578 = 20578;
        public const uint Code20579 = 20579;
        /// <summary>
        /// The group skips 20580 between Code20579 and Code20581.
        /// </summary>
        public const uint Code20581 = 20581;
        public const uint Code20582 = 20582;
        public const uint Code20583 = 20583;
        public const uint Code20584 = 20584;
        public const uint Code20585 = 20585;
        public const uint Code20586 = 20586;
        public const uint Code20587 = 20587;
        public const uint Code20588 = 20588;
        public const uint Code20589 = 20589;
        public const uint Code20590 = 20590;
        public const uint Code20591 = 20591;
        public const uint Code20592 = 20592;
        public const uint Code20593 = 20593;
        public const uint Code20594 = 20594;
        public const uint Code20595 = 20595;
        public const uint Code20596 = 20596;
        public const uint Code20597 = 20597;
        public const uint Code20598 = 20598;
        public const uint Code20599 = 20599;
        public const uint Code20600 = 20600;
        public const uint Code20601 = 20601;
        public const uint Code20602 = 20602;
        public const uint Code20603 = 20603;
        public const uint Code20604 = 20604;
        public const uint Code20605 = 20605;
        public const uint Code20606 = 20606;
        public const uint Code20607 = 20607;
        public const uint Code20608 = 20608;
        /// <summary>
        /// The group skips 20609 between Code20608 and Code20610.
        /// </summary>
        public const uint Code20610 = 20610;
        public const uint Code20611 = 20611;
        public const uint Code20612 = 20612;
        public const uint Code20613 = 20613;
        public const uint Code20614 = 20614;
        public const uint Code20615 = 20615;
        public const uint Code20616 = 20616;
        public const uint Code20617 = 20617;
        public const uint Code20618 = 20618;
        public const uint Code20619 = 20619;
        public const uint Code20620 = 20620;
        public const uint Code20621 = 20621;
        public const uint Code20622 = 20622;
        public const uint Code20623 = 20623;
        public const uint Code20624 = 20624;
        public const uint Code20625 = 20625;
        public const uint Code20626 = 20626;
        public const uint Code20627 = 20627;
        public const uint Code20628 = 20628;
        public const uint Code20629 = 20629;
        public const uint Code20630 = 20630;
        public const uint Code20631 = 20631;
        public const uint Code20632 = 20632;
        public const uint Code20633 = 20633;
        public const uint Code20634 = 20634;
        public const uint Code20635 = 20635;
        public const uint Code20636 = 20636;
        public const uint Code20637 = 20637;
        public const uint Code20638 = 20638;
        public const uint Code20639 = 20639;
        public const uint Code20640 = 20640;
        public const uint Code20641 = 20641;
        public const uint Code20642 = 20642;
        public const uint Code20643 = 20643;
        public const uint Code20644 = 20644;
        public const uint Code20645 = 20645;
        public const uint Code20646 = 20646;
        public const uint Code20647 = 20647;
        public const uint Code20648 = 20648;
        public const uint Code20649 = 20649;
        public const uint Code20650 = 20650;
        public const uint Code20651 = 20651;
        public const uint Code20652 = 20652;
        public const uint Code20653 = 20653;
        public const uint Code20654 = 20654;
        public const uint Code20655 = 20655;
        public const uint Code20656 = 20656;
        public const uint Code20657 = 20657;
        public const uint Code20658 = 20658;
        public const uint Code20659 = 20659;
        public const uint Code20660 = 20660;
        public const uint Code20661 = 20661;
        public const uint Code20662 = 20662;
        public const uint Code20663 = 20663;
        public const uint Code20664 = 20664;
        public const uint Code20665 = 20665;
        public const uint Code20666 = 20666;
        public const uint Code20667 = 20667;
        public const uint Code20668 = 20668;
        public const uint Code20669 = 20669;
        public const uint Code20670 = 20670;
        public const uint Code20671 = 20671;
        public const uint Code20672 = 20672;
        public const uint Code20673 = 20673;
        public const uint Code20674 = 20674;
        public const uint Code20675 = 20675;
        public const uint Code20676 = 20676;
        public const uint Code20677 = 20677;
        public const uint Code20678 = 20678;
        public const uint Code20679 = 20679;
        public const uint Code20680 = 20680;
        public const uint Code20681 = 20681;
        public const uint Code20682 = 20682;
        public const uint Code20683 = 20683;
        /// <summary>
        /// The group skips 20684 between Code20683 and Code20685.
        /// </summary>
        public const uint Code20685 = 20685;
        public const uint Code20686 = 20686;
        public const uint Code20687 = 20687;
        public const uint Code20688 = 20688;
        public const uint Code20689 = 20689;
        public const uint Code20690 = 20690;
        public const uint Code20691 = 20691;
        public const uint Code20692 = 20692;
        public const uint Code20693 = 20693;
        public const uint Code20694 = 20694;
        public const uint Code20695 = 20695;
        public const uint Code20696 = 20696;
        public const uint Code20697 = 20697;
        public const uint Code20698 = 20698;
        public const uint Code20699 = 20699;
        public const uint Code20700 = 20700;
        public const uint Code20701 = 20701;
        public const uint Code20702 = 20702;
        public const uint Code20703 = 20703;
        public const uint Code20704 = 20704;
        public const uint Code20705 = 20705;
        public const uint Code20706 = 20706;
        public const uint Code20707 = 20707;
        public const uint Code20708 = 20708;
        public const uint Code20709 = 20709;
        public const uint Code20710 = 20710;
        public const uint Code20711 = 20711;
        public const uint Code20712 = 20712;
        public const uint Code20713 = 20713;
        public const uint Code20714 = 20714;
        public const uint Code20715 = 20715;
        public const uint Code20716 = 20716;
        /// <summary>
        /// The group skips 20717 between Code20716 and Code20718. Above Code20722 the next named
        /// value is Code22284, declared at the end of the class.
        /// </summary>
        public const uint Code20718 = 20718;
        public const uint Code20719 = 20719;
        public const uint Code20720 = 20720;
        public const uint Code20721 = 20721;
        public const uint Code20722 = 20722;

        /// <summary>
        /// The last group starts at 22484 and runs to 22491, with 22486 and 22487 unnamed. A check
        /// for "between Code22484 and Code22491" therefore matches two values that have no
        /// constant.
        /// </summary>
        public const uint Code22484 = 22484;
        public const uint Code22485 = 22485;
        /// <summary>
        /// Code22488 follows Code22485 directly, leaving out 22486 and 22487.
        /// </summary>
        public const uint Code22488 = 22488;
        public const uint Code22489 = 22489;
        public const uint Code22490 = 22490;
        public const uint Code22491 = 22491;
        /// <summary>
        /// Code22284 is declared last but is 200 below Code22484. It is the only named value
        /// between 20723 and 22483, so the last declared constant is not the largest. Because every
        /// value equals its own suffix, no two constants share a number. Adding one that repeated
        /// an existing value would make case labels collide if both were used in the same switch,
        /// which C# rejects at compile time.
        /// </summary>
        public const uint Code22284 = 22284;
    }
}
