/*
 * Describes one auxiliary engine of a vessel, with a name and the diesel engine model it uses, and
 * can clone itself with a separate model object.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class AuxiliaryEngine
    {
        public AuxiliaryEngine()
        {

        }


        /// <summary>
        /// Id - Alias until Code First works, should then be ID
        /// </summary>
        [XmlElement("Id")]
        public int ID { get; set; }
        public string Name { get; set; }

        [XmlIgnore]
        public virtual Vessel Vessel { get; set; }

        /// <summary>
        /// Serialized under the element name DieselEngine rather than the property name.
        /// </summary>
        [XmlElement("DieselEngine")]
        public virtual DieselEngineModel DieselEngineModel { get; set; }

        public AuxiliaryEngine Clone()
        {
            // The clone gets its own DieselEngineModel built property by property, so a property
            // later added to that model is lost here unless it is listed too. Vessel stays a
            // shared reference. The engine's own ID is not set, so the clone's ID is 0.
            AuxiliaryEngine engine = new AuxiliaryEngine
            {
                Name = Name,
                Vessel = Vessel,
                DieselEngineModel = DieselEngineModel == null ? null : new DieselEngineModel
                {
                    ID = DieselEngineModel.ID,
                    Name = DieselEngineModel.Name,
                    CSR = DieselEngineModel.CSR,
                    CylinderConstant = DieselEngineModel.CylinderConstant,
                    Description = DieselEngineModel.Description,
                    MCR = DieselEngineModel.MCR,
                    MinContinuousRaiting = DieselEngineModel.MinContinuousRaiting,
                    NumberOfCylinders = DieselEngineModel.NumberOfCylinders,
                    NumberOfTurbochargers = DieselEngineModel.NumberOfTurbochargers,
                    Stroke = DieselEngineModel.Stroke,
                    Transmission = DieselEngineModel.Transmission,
                    TurbochargerDiameter = DieselEngineModel.TurbochargerDiameter,
                    TurbochargerMaker = DieselEngineModel.TurbochargerMaker,
                    TurbochargerSlip = DieselEngineModel.TurbochargerSlip,
                    TurbochargerType = DieselEngineModel.TurbochargerType,

                }
            };

            return engine;
        }

    }
}
