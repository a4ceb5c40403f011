/*
 * Presents one sea-state record to the UI as a wave height and five angles by heading sector,
 * converting between stored base units and the chosen display units. Values are kept in metres and
 * degrees inside a Dimensions instance whose fields are reused for these quantities. Each setter
 * converts the entered value and stores it, and calls back the owner with false only when
 * SetProperty reports a change. The owner is called back with true when the remove-speed-limit
 * command runs, and SetWaveUnit and SetAngleUnit re-notify the bound properties so they redisplay
 * in the new unit.
 */
using System;

namespace Routing
{
    internal class SeaStateViewModel : NotifyPropertyChangedBase
    {
        private Dimensions seaState;
        /// <summary>
        /// Owner callback taking this instance and a flag: false for an edited value, true for the
        /// remove-speed-limit request.
        /// </summary>
        private readonly Action<SeaStateViewModel, bool> onChanged;
        private Length2.LengthUnit waveUnit;
        private Angle3.AngleUnit angleUnit;
        private RelayCommand2 removeSpeedLimitCommand;

        public SeaStateViewModel(Dimensions seaState, Action<SeaStateViewModel, bool> onChanged, Length2.LengthUnit waveUnit, Angle3.AngleUnit angleUnit)
        {
            this.waveUnit = waveUnit;
            this.angleUnit = angleUnit;
            this.seaState = seaState;
            this.onChanged = onChanged;
            this.RemoveSpeedLimitCommand = new RelayCommand2(new Action(this.RemoveSpeedLimit));
        }

        /// <summary>
        /// Returns the stored record, whose fields hold metres and degrees rather than display
        /// units.
        /// </summary>
        public Dimensions GetSeaState()
        {
            return this.seaState;
        }

        /// <summary>
        /// Only the display unit changes; the stored metres stay as they are, so the same height is
        /// re-read in the new unit. No owner callback is made.
        /// </summary>
        public void SetWaveUnit(Length2.LengthUnit unit)
        {
            if (this.waveUnit != unit)
            {
                this.waveUnit = unit;
                this.OnPropertyChanged(ResourceStrings.GetString(14031));
            }
        }

        /// <summary>
        /// Raises the same five property names the angle setters use, so every angle binding
        /// re-reads its value in the new unit; an unchanged unit raises nothing.
        /// </summary>
        public void SetAngleUnit(Angle3.AngleUnit unit)
        {
            if (this.angleUnit != unit)
            {
                this.angleUnit = unit;
                this.OnPropertyChanged(ResourceStrings.GetString(14058));
                this.OnPropertyChanged(ResourceStrings.GetString(14085));
                this.OnPropertyChanged(ResourceStrings.GetString(14116));
                this.OnPropertyChanged(ResourceStrings.GetString(14133));
                this.OnPropertyChanged(ResourceStrings.GetString(14160));
            }
        }

        private void NotifyChanged()
        {
            this.onChanged(this, false);
        }

        public RelayCommand2 RemoveSpeedLimitCommand
        {
            get
            {
                return this.removeSpeedLimitCommand;
            }

            private set
            {
                this.removeSpeedLimitCommand = value;
            }
        }

        /// <summary>
        /// Stored in metres in the Length field: setting 3 converts 3 of the current wave unit to
        /// metres, and the getter converts back, so a unit switch does not alter the stored height.
        /// </summary>
        public double SigWaveHeight
        {
            get
            {
                return Length2.FromNullable(new double?(this.seaState.Length)).ValueIn(
                    this.waveUnit
                );
            }

            set
            {
                Length2 new_value = new Length2(value, this.waveUnit);
                if (SetProperty(ref this.seaState.Length, new_value.Meters, ResourceStrings.GetString(14031)))
                {
                    this.NotifyChanged();
                }
            }
        }

        /// <summary>
        /// Each angle property follows one pattern with a different Dimensions field: HeadSeas uses
        /// Width, BowQuartering Height, BeamSeas Depth, SternQuartering Mass and FollowingSeas
        /// Duration, all held in degrees.
        /// </summary>
        public double HeadSeas
        {
            get
            {
                return Angle3.FromDegrees(this.seaState.Width).ValueIn(
                    this.angleUnit
                );
            }

            set
            {
                Angle3 new_value = new Angle3(value, this.angleUnit);
                // SetProperty writes through the ref and its result gates the callback, so
                // re-entering the same value does not notify the owner.
                if (SetProperty(ref this.seaState.Width, new_value.Degrees, ResourceStrings.GetString(14160)))
                {
                    this.NotifyChanged();
                }
            }
        }

        public double BowQuartering
        {
            get
            {
                return Angle3.FromDegrees(this.seaState.Height).ValueIn(
                    this.angleUnit
                );
            }

            set
            {
                Angle3 new_value = new Angle3(value, this.angleUnit);
                if (SetProperty(ref this.seaState.Height, new_value.Degrees, ResourceStrings.GetString(14133)))
                {
                    this.NotifyChanged();
                }
            }
        }

        public double BeamSeas
        {
            get
            {
                return Angle3.FromDegrees(this.seaState.Depth).ValueIn(
                    this.angleUnit
                );
            }

            set
            {
                Angle3 new_value = new Angle3(value, this.angleUnit);
                if (SetProperty(ref this.seaState.Depth, new_value.Degrees, ResourceStrings.GetString(14116)))
                {
                    this.NotifyChanged();
                }
            }
        }

        public double SternQuartering
        {
            get
            {
                return Angle3.FromDegrees(this.seaState.Mass).ValueIn(
                    this.angleUnit
                );
            }

            set
            {
                Angle3 new_value = new Angle3(value, this.angleUnit);
                if (SetProperty(ref this.seaState.Mass, new_value.Degrees, ResourceStrings.GetString(14085)))
                {
                    this.NotifyChanged();
                }
            }
        }

        public double FollowingSeas
        {
            get
            {
                return Angle3.FromDegrees(this.seaState.Duration).ValueIn(
                    this.angleUnit
                );
            }

            set
            {
                Angle3 new_value = new Angle3(value, this.angleUnit);
                if (SetProperty(ref this.seaState.Duration, new_value.Degrees, ResourceStrings.GetString(14058)))
                {
                    this.NotifyChanged();
                }
            }
        }

        /// <summary>
        /// Changes no value here; it only signals the owner with true and leaves the action to it.
        /// </summary>
        private void RemoveSpeedLimit()
        {
            this.onChanged(this, true);
        }
    }
}
