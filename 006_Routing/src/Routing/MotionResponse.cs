using System;
using System.Runtime.CompilerServices;

namespace Routing
{
    public partial class CumulativeTables
    {
        public enum HeadingCase : ushort
        {
            Low = 0,
            Medium = 1,
            High = 2,            
        }
    }

    /// <summary>
    /// Motion, drift and phase responses for all six axes at one wave frequency. Instances sort by
    /// Omega.
    /// </summary>
    public struct MotionResponse : IComparable<MotionResponse>
    {
        /// <summary>Частота волнения</summary>
        public double Omega { get; set; }
        /// <summary>ЛПХ смещения качки по оси TC-X</summary>        
        public double SurgeRAO { get; set; }
        /// <summary>ЛПХ смещения качки по оси TC-Y</summary>        
        public double SwayRAO { get; set; }
        /// <summary>ЛПХ смещения качки по оси TC-Z</summary>        
        public double HeaveRAO { get; set; }
        /// <summary>ЛПХ поворота качки по оси X</summary>        
        public double RollRAO { get; set; }
        /// <summary>ЛПХ поворота качки по оси Y</summary>        
        public double PitchRAO { get; set; }
        /// <summary>ЛПХ поворота качки по оси Z</summary>        
        public double YawRAO { get; set; }
        /// <summary>ЛПХ волнового дрейфа смещения качки по оси TC-X</summary>
        public double SurgeWaveDriftRAO { get; set; }
        /// <summary>ЛПХ волнового дрейфа смещения качки по оси TC-Y</summary>
        public double SwayWaveDriftRAO { get; set; }
        /// <summary>ЛПХ волнового дрейфа смещения качки по оси TC-Z</summary>
        public double HeaveWaveDriftRAO { get; set; }
        /// <summary>ЛПХ волнового дрейфа поворота качки по оси X</summary>        
        public double RollWaveDriftRAO { get; set; }
        /// <summary>ЛПХ волнового дрейфа поворота качки по оси Y</summary>        
        public double PitchWaveDriftRAO { get; set; }
        /// <summary>ЛПХ волнового дрейфа поворота качки по оси Z</summary>        
        public double YawWaveDriftRAO { get; set; }

        /// <summary>Фаза частоты качки по оси TC-X</summary>
        public double SurgePhase { get; set; }
        /// <summary>Фаза частоты качки по оси TC-Y</summary>
        public double SwayPhase { get; set; }
        /// <summary>Фаза частоты качки по оси TC-Z</summary>
        public double HeavePhase { get; set; }
        /// <summary>Фаза частоты качки по оси X</summary>
        public double RollPhase { get; set; }
        /// <summary>Фаза частоты качки по оси Y</summary>
        public double PitchPhase { get; set; }
        /// <summary>Фаза частоты качки по оси Z</summary>
        public double YawPhase { get; set; }

        /// <summary>
        /// Adds every field, Omega and the phases included, so a weighted blend such as w·a +
        /// (1-w)·b also blends the frequency. Phases are added as plain numbers with no
        /// wrap-around.
        /// </summary>
        public static MotionResponse operator +(MotionResponse a, MotionResponse b)
        {
            return new MotionResponse
            {
                Omega = a.Omega + b.Omega,
                SurgeRAO = a.SurgeRAO + b.SurgeRAO,
                SwayRAO = a.SwayRAO + b.SwayRAO,
                HeaveRAO = a.HeaveRAO + b.HeaveRAO,
                RollRAO = a.RollRAO + b.RollRAO,
                PitchRAO = a.PitchRAO + b.PitchRAO,
                YawRAO = a.YawRAO + b.YawRAO,
                SurgeWaveDriftRAO = a.SurgeWaveDriftRAO + b.SurgeWaveDriftRAO,
                SwayWaveDriftRAO = a.SwayWaveDriftRAO + b.SwayWaveDriftRAO,
                HeaveWaveDriftRAO = a.HeaveWaveDriftRAO + b.HeaveWaveDriftRAO,
                RollWaveDriftRAO = a.RollWaveDriftRAO + b.RollWaveDriftRAO,
                PitchWaveDriftRAO = a.PitchWaveDriftRAO + b.PitchWaveDriftRAO,
                YawWaveDriftRAO = a.YawWaveDriftRAO + b.YawWaveDriftRAO,

                SurgePhase = a.SurgePhase + b.SurgePhase,
                SwayPhase = a.SwayPhase + b.SwayPhase,
                HeavePhase = a.HeavePhase + b.HeavePhase,
                RollPhase = a.RollPhase + b.RollPhase,
                PitchPhase = a.PitchPhase + b.PitchPhase,
                YawPhase = a.YawPhase + b.YawPhase,
            };
        }

        /// <summary>
        /// Scales every field by the same factor, including Omega and the phases. Together with +
        /// this lets two responses be linearly interpolated, for example 0.25·a + 0.75·b.
        /// </summary>
        public static MotionResponse operator *(double a, MotionResponse b)
        {
            return new MotionResponse
            {
                Omega = a * b.Omega,
                SurgeRAO = a * b.SurgeRAO,
                SwayRAO = a * b.SwayRAO,
                HeaveRAO = a * b.HeaveRAO,
                RollRAO = a * b.RollRAO,
                PitchRAO = a * b.PitchRAO,
                YawRAO = a * b.YawRAO,
                SurgeWaveDriftRAO = a * b.SurgeWaveDriftRAO,
                SwayWaveDriftRAO = a * b.SwayWaveDriftRAO,
                HeaveWaveDriftRAO = a * b.HeaveWaveDriftRAO,
                RollWaveDriftRAO = a * b.RollWaveDriftRAO,
                PitchWaveDriftRAO = a * b.PitchWaveDriftRAO,
                YawWaveDriftRAO = a * b.YawWaveDriftRAO,

                SurgePhase = a * b.SurgePhase,
                SwayPhase = a * b.SwayPhase,
                HeavePhase = a * b.HeavePhase,
                RollPhase = a * b.RollPhase,
                PitchPhase = a * b.PitchPhase,
                YawPhase = a * b.YawPhase,
            };
        }

        /// <summary>
        /// Orders by Omega only. Two responses with equal frequency compare as 0 even when their
        /// other fields differ.
        /// </summary>
        public int CompareTo(MotionResponse other)
        {
            return Omega.CompareTo(other.Omega);
        }
    }
}
