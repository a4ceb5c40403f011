/*
 * Edits a vessel's specification for weather routing and keeps it stored as VesselSettings.xml in
 * the weather-route folder. The constructor loads that file if it exists, then applies the display
 * units and validates. Every later edit goes through the same cycle: convert display units to
 * metres, write into the shared VesselSpecification, raise change notifications, then call
 * ValidateVessel, which rewrites the file only when the specification is valid. Speed-limit rows
 * are held twice, as SeaStateViewModel rows for the UI and as sea states in the specification, and
 * UpdateVesselSpeedLimits copies them from the rows into the specification. A chosen
 * vessel-masters file is copied into the folder and its copy's path is recorded in the
 * specification.
 */
#region Using Directives

using System;
using Adept.WeatherRouteOptimization;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Telerik.Windows.Data;
using System.Windows.Forms;
using System.IO;


#endregion

namespace Routing
{
    class VesselViewModel : NotifyPropertyChangedBase
    {
        #region Fields

        /// <summary>
        /// The single specification that every property reads and writes. After construction it is
        /// never null, because an empty one replaces it if loading produced none or threw.
        /// </summary>
        private VesselSpecification _vesselModel;
        /// <summary>
        /// The current display units for lengths and angles. They start at their enum defaults
        /// until the constructor calls SetMeasurementUnit and SetDirectionUnit.
        /// </summary>
        private Length2.LengthUnit _distanceUnits;
        private Angle3.AngleUnit _directionUnits;
        private EventDispatcher _eventDispatcher;
        private string _validationMessage = string.Empty;
        /// <summary>
        /// UI rows for the speed limits, kept in step with _vesselModel.SpeedLimits by
        /// UpdateVesselSpeedLimits.
        /// </summary>
        private ObservableCollection<SeaStateViewModel> _speedLimits = new ObservableCollection<SeaStateViewModel>();
        /// <summary>
        /// The folder that holds VesselSettings.xml and any copied vessel-masters file.
        /// </summary>
        private string _weatherRouteOptFolder;
        private RelayCommand2 _addNewSpeedLimitCommand;
        private RelayCommand2 _browseCommand;
        private RelayCommand2 _importVmXmlCommand;
        private string _vmXmlDetails;

        #endregion

        #region Constructors

        public VesselViewModel(LicenseManager vesselsTask, 
            Length2.LengthUnit distanceUnits,
            Angle3.AngleUnit directionUnits,
            EventDispatcher eventDispatcher)
        {
            // Any failure while loading or saving is shown in ValidationMessage and logged,
            // instead of stopping the screen from opening. An empty specification is used if none was loaded.
            try
            {
                _eventDispatcher = eventDispatcher;

                _weatherRouteOptFolder = vesselsTask != null ? vesselsTask.WeatherRouteOptFolder : ResourceStrings.GetString(15876);

                // Commands are created before loading, so they exist even if loading throws below.
                this.BrowseCommand = new RelayCommand2(this.ExecuteBrowseCommand);

                this.AddNewSpeedLimitCommand = new RelayCommand2(this.AddSpeedLimit);

                // Rows and the details label built here use the default units, because the real
                // units are only applied on the next lines. If those units differ from the
                // defaults, SetMeasurementUnit and SetDirectionUnit update every row and rebuild
                // the label.
                LoadVesselModel();

                if (_vesselModel == null)
                    _vesselModel = new VesselSpecification();

                SetMeasurementUnit(distanceUnits);
                SetDirectionUnit(directionUnits);

                // This also rewrites the settings file when the loaded or empty specification is
                // valid, but it skips the dispatcher's validation UI update.
                ValidateVessel(suppressInvalidationMessage: true);
            }
            catch (Exception ex)
            {
                ValidationMessage = ex.Message;

                if (_vesselModel == null)
                    _vesselModel = new VesselSpecification();

                CrashLogger.WriteToFile("Problem with constructing vessel details" ,ex);
            }
        }

        #endregion


        #region Commands

        public RelayCommand2 AddNewSpeedLimitCommand
        {
            get { return _addNewSpeedLimitCommand; }
            private set { _addNewSpeedLimitCommand = value; }
        }

        public RelayCommand2 BrowseCommand
        {
            get { return _browseCommand; }
            private set { _browseCommand = value; }
        }

        public RelayCommand2 ImportVmXmlCommand
        {
            get { return _importVmXmlCommand; }
            private set { _importVmXmlCommand = value; }
        }
        #endregion


        /// <summary>
        /// Only the unit changes; stored values stay in metres. Every property that displays a
        /// length or a length-unit label is re-raised so bindings re-read it through the new unit.
        /// </summary>
        public void SetMeasurementUnit(Length2.LengthUnit units)
        {
            if (_distanceUnits != units)
            {
                _distanceUnits = units;
                OnPropertyChanged(nameof(LengthBetweenPerpendiculars));
                OnPropertyChanged(nameof(Breadth));
                OnPropertyChanged(nameof(SummerDraught));
                OnPropertyChanged(nameof(DistanceUnitSuffix));
                OnPropertyChanged(nameof(SigWaveHeightHeader));

                RefreshVmXmlDetailsLabel();

                // Each row converts its own wave height, so a loaded or added row follows the
                // current unit.
                foreach (var speedLimit in SpeedLimits)
                    speedLimit.SetWaveUnit(units);
            }
        }

        public void SetDirectionUnit(Angle3.AngleUnit units)
        {
            if (_directionUnits != units)
            {
                _directionUnits = units;
                OnPropertyChanged(nameof(HeadSeasHeader));
                OnPropertyChanged(nameof(BowQuarteringHeader));
                OnPropertyChanged(nameof(BeamSeasHeader));
                OnPropertyChanged(nameof(SternQuarteringHeader));
                OnPropertyChanged(nameof(FollowingSeasHeader));

                foreach (var speedLimit in SpeedLimits)
                    speedLimit.SetAngleUnit(units);
            }
        }

        public string DistanceUnitSuffix => Length2.UnitSymbol(_distanceUnits);

        /// <summary>
        /// Item1 of the result is the validity flag and Item2 is the message. The message is shown
        /// whether or not the specification is valid, but the file is saved, and the UI told, only
        /// when it is valid, so an invalid edit never overwrites the last good file.
        /// </summary>
        public void ValidateVessel(bool suppressInvalidationMessage = false)
        {
            var validation = _vesselModel.Validate();
            ValidationMessage = validation.Item2;

            if (validation.Item1)
            {
                SaveVesselModelFile();

                if (!suppressInvalidationMessage)
                    _eventDispatcher?.UpdateValidationUi();
            }
        }

        public bool ShowValidationMessage => !string.IsNullOrEmpty(ValidationMessage);

        public string ValidationMessage
        {
            get { return _validationMessage; }
            set
            {
                // ShowValidationMessage is derived from this value, so it is re-raised only when
                // SetProperty reports a change.
                if (SetProperty(ref _validationMessage, value, nameof(ValidationMessage)))
                    OnPropertyChanged(nameof(ShowValidationMessage));
            }
        }

        #region Vessel Details & Legend Fields
        public double SummerDraught
        {
            get
            {
                return Length2.FromNullable(_vesselModel.SummerDraughtMetres).ValueIn(_distanceUnits);
            }
            // The value arrives in the current display unit and is stored in metres. Because it is
            // converted first, a later unit change only alters what the getter shows. Equal values
            // are ignored, so rebinding does not trigger a save.
            set
            {
                Length2 sdd = new Length2(value, _distanceUnits);
                double metres = sdd.Meters;

                if (metres != _vesselModel.SummerDraughtMetres)
                {
                    _vesselModel.SummerDraughtMetres = metres;

                    OnPropertyChanged(nameof(SummerDraught));
                    ValidateVessel();
                }
            }
        }

        /// <summary>
        /// Stored and shown in tonnes with no unit conversion, unlike the length properties.
        /// </summary>
        public double DisplacementInTonnes
        {
            get
            {
                return _vesselModel.DisplacementTonnes;
            }
            set
            {
                if(value != _vesselModel.DisplacementTonnes)
                {
                    _vesselModel.DisplacementTonnes = value;

                    OnPropertyChanged(nameof(DisplacementInTonnes));
                    ValidateVessel();
                }
            }
        }


        public double LengthBetweenPerpendiculars
        {
            get
            {
                return Length2.FromNullable(_vesselModel.LengthBetweenPerpendicularsMetres).ValueIn(_distanceUnits);
            }
            set
            {
                Length2 lbp = new Length2(value, _distanceUnits);
                double metres = lbp.Meters;

                if (metres != _vesselModel.LengthBetweenPerpendicularsMetres)
                {
                    _vesselModel.LengthBetweenPerpendicularsMetres = metres;

                    OnPropertyChanged(nameof(LengthBetweenPerpendiculars));
                    ValidateVessel();
                }
            }
        }

        public double Breadth
        {
            get
            {
                return Length2.FromNullable(_vesselModel.BreadthMetres).ValueIn(_distanceUnits);
            }
            set
            {
                Length2 bd = new Length2(value, _distanceUnits);
                double metres = bd.Meters;

                if (metres != _vesselModel.BreadthMetres)
                {
                    _vesselModel.BreadthMetres = metres;

                    OnPropertyChanged(nameof(Breadth));
                    ValidateVessel();
                }
            }
        }

        public IEnumerable<EnumMemberViewModel> VesselTypes => EnumDataSource.FromType<VesselType>();

        public VesselType VesselType
        {
            get
            {
                return _vesselModel.VesselType;
            }
            set
            {
                if (value != _vesselModel.VesselType)
                {
                    _vesselModel.VesselType = value;

                    OnPropertyChanged(nameof(VesselType));
                    ValidateVessel();
                }
            }
        }

        #endregion


        private void ExecuteBrowseCommand()
        {
            try
            {
                // The dialog starts on the name "vm" and filters for vm.xml, with an all-files
                // fallback.
                var d = new OpenFileDialog()
                {
                    FileName = "vm",
                    Filter = "Veristar VesselMasters (VM.xml)|vm.xml|All files (*.*)|*.*",
                    Title = "Find VesselMasters file"
                };

                if(d.ShowDialog() == DialogResult.OK)
                {
                    var selected = d.FileName;

                    // The file is checked before anything is copied, so an invalid choice leaves
                    // the folder and specification untouched and only sets the message.
                    bool fileIsValid = ValidateVmFile(selected);

                    if(fileIsValid)
                    {
                        // Copies the file, records its path and validates. The flag is set
                        // afterwards, so when it changes its setter validates and saves again with
                        // the file now active.
                        SaveAndActivateNewVmXmlFile(d.FileName);

                        UseVmXmlFile = true;

                        RefreshVmXmlDetailsLabel();
                    }
                    else
                    {
                        ValidationMessage = "The vm file is not a valid vessel master file : " + selected;
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the constructor, failures here are logged but not shown in
                // ValidationMessage.
                CrashLogger.LogCritical("Problem with VM.xml download" ,ex);
            }
        }


        public bool UseVmXmlFile
        {
            get
            {
                return _vesselModel.UseVsXml;
            }
            set
            {
                // EnterManually is the inverse of this flag, so both are raised from this one
                // setter.
                if(_vesselModel.UseVsXml != value)
                {
                    _vesselModel.UseVsXml = value;

                    OnPropertyChanged(nameof(UseVmXmlFile));
                    OnPropertyChanged(nameof(EnterManually));

                    ValidateVessel();

                    RefreshVmXmlDetailsLabel();
                }
            }
        }


        public bool EnterManually
        {
            get { return !UseVmXmlFile; }
            // Writes through UseVmXmlFile, so validation, saving and the label refresh happen
            // there.
            set { UseVmXmlFile = !value; }
        }


        public string VmXmlDetails
        {
            get { return _vmXmlDetails; }
            set
            {
                bool changed = SetProperty(ref _vmXmlDetails, value, nameof(VmXmlDetails));
            }
        }

        /// <summary>
        /// The report text comes from the specification and is formatted in the current length
        /// unit. It is rebuilt after loading, on unit changes, on flag changes and after a file is
        /// chosen.
        /// </summary>
        private void RefreshVmXmlDetailsLabel()
        {
            VmXmlDetails = _vesselModel.BuildReport(_distanceUnits);
        }

        public string SigWaveHeightHeader
        {
            get { return "Sig. wave height (" + Length2.UnitSymbol(_distanceUnits) + ")"; }
        }

        public string HeadSeasHeader
        {
            get { return "Head seas (" + Angle3.UnitName(_directionUnits) + ")"; }
        }
        public string BowQuarteringHeader
        {
            get { return "Bow quartering (" + Angle3.UnitName(_directionUnits) + ")"; }
        }

        public string BeamSeasHeader
        {
            get { return "Beam seas (" + Angle3.UnitName(_directionUnits) + ")"; }
        }
        public string SternQuarteringHeader
        {
            get { return "Stern quartering (" + Angle3.UnitName(_directionUnits) + ")"; }
        }

        public string FollowingSeasHeader
        {
            get { return "Following seas (" + Angle3.UnitName(_directionUnits) + ")"; }
        }


        public bool AnySpeedLimits => SpeedLimits.Any();


        public void AddSpeedLimit()
        {
            // The new row starts from a default sea state. Its remove callback is
            // RemoveSpeedLimit, so the row itself asks this class to drop it.
            SpeedLimits.Add(new SeaStateViewModel(default(Dimensions), RemoveSpeedLimit, _distanceUnits, _directionUnits));

            UpdateVesselSpeedLimits();
        }

        /// <summary>
        /// The model is re-synced and revalidated even when deletion is not confirmed.
        /// </summary>
        public void RemoveSpeedLimit(SeaStateViewModel settings, bool userConfirmsDelete)
        {
            if (userConfirmsDelete)
            {
                bool removed = SpeedLimits.Remove(settings);
            }

            UpdateVesselSpeedLimits();
        }


        void UpdateVesselSpeedLimits()
        {
            // The rows are pushed into the specification first, so Validate checks what the user
            // currently sees.
            _vesselModel.SpeedLimits = SpeedLimits.Select(a => a.GetSeaState()).ToList();

            // Rows are sorted only when the whole specification is valid. For example, rows at
            // heights 4, 2 and 3 become 2, 3 and 4, while an invalid or half-filled set keeps the
            // order it was entered in. A new collection instance is assigned so SetProperty raises
            // a change, and the sea states are pushed again so the specification's order matches
            // the sorted rows.
            if (_vesselModel.Validate().Item1)
            {
                SpeedLimits = new ObservableCollection<SeaStateViewModel>(SpeedLimits.OrderBy(s => s.SigWaveHeight));

                _vesselModel.SpeedLimits = SpeedLimits.Select(a => a.GetSeaState()).ToList();
            }

            OnPropertyChanged(nameof(AnySpeedLimits));
            OnPropertyChanged(nameof(SpeedLimits));
            // Validation, saving and the UI update run here, after both lists agree.
            ValidateVessel(suppressInvalidationMessage: false);
        }


        public ObservableCollection<SeaStateViewModel> SpeedLimits
        {
            get
            {
                return _speedLimits;
            }
            set
            {
                SetProperty(ref _speedLimits, value, nameof(SpeedLimits));
            }
        }

        /// <summary>
        /// The settings file always sits directly in the weather-route folder.
        /// </summary>
        private string VesselSettingPath => Path.Combine(_weatherRouteOptFolder, "VesselSettings.xml");

        private void LoadVesselModel()
        {
            // The folder is created if missing, so a first run simply finds no settings file and
            // leaves _vesselModel null.
            var dir = Directory.CreateDirectory(_weatherRouteOptFolder);

            if (File.Exists(VesselSettingPath))
            {
                string fileText = File.ReadAllText(VesselSettingPath);

                _vesselModel = VesselSpecification.FromXml(fileText);

                // Each stored sea state becomes a UI row wired to RemoveSpeedLimit.
                SpeedLimits = new ObservableCollection<SeaStateViewModel>(_vesselModel.SpeedLimits.Select(x => new SeaStateViewModel(x, RemoveSpeedLimit, _distanceUnits, _directionUnits)));

                RefreshVmXmlDetailsLabel();
            }
        }


        private void SaveVesselModelFile()
        {
            string saved = _vesselModel.ToXml();
            // The folder is created again before writing, in case it was removed after loading;
            // this does nothing if it exists.
            Directory.CreateDirectory(_weatherRouteOptFolder);
            File.WriteAllText(VesselSettingPath, saved);
        }

        private void SaveAndActivateNewVmXmlFile(string original)
        {
            var dir = Directory.CreateDirectory(_weatherRouteOptFolder);

            string fileName = Path.GetFileName(original);

            string copyPath = Path.Combine(_weatherRouteOptFolder, fileName);

            // The copy keeps the source's file name, so choosing another file with the same name
            // replaces the earlier copy.
            File.Copy(original, copyPath, overwrite: true);

            _vesselModel.VmXmlPath = copyPath;

            //Clear the read-only attribute of the copied file.

            var attr = File.GetAttributes(copyPath);
            // Clearing read-only lets a later overwrite of this copy succeed, since File.Copy with
            // overwrite fails on a read-only destination.
            attr &= ~FileAttributes.ReadOnly;
            File.SetAttributes(copyPath, attr);

            ValidateVessel();
        }


        private bool ValidateVmFile(string original)
        {
            return VesselSpecification.IsValidVmXml(original);
        }
    }
}
