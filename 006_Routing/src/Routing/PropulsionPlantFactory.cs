using System.Collections.ObjectModel;
using System.Linq;
using LORVETRO.NorreDor.Data;

namespace Routing
{
    /// <summary>
    /// Building Class for the Propulsion Plants.
    /// </summary>
    class PropulsionPlantFactory
    {
        /// <summary>
        /// Builds a default propulsion plant as a sample 
        /// </summary>
        /// <param name="vessel">The vessel object</param>
        /// <param name="lbp">Hull Length between Perpendiculars</param>
        /// <param name="breadth">Hull Breadth</param>
        /// <param name="summerDraught">Hull Summer Draught</param>
        /// <param name="displacementVolumeAtSummerDraught">Hull displacement volume at Summer Draught</param>
        /// <param name="ballastSpFuel">Speed and fuel data for the ballast condition</param>
        /// <param name="ladenSpeedFuel">Speed and fuel data for the laden condition</param>
        /// <returns></returns>
        internal static Collection<PropulsionPlant> CreatePropulsionPlants(VesselModel vessel, double lbp, double breadth, 
            double summerDraught, double displacementVolumeAtSummerDraught, 
            FuelSpeedParameters ballastSpFuel, FuelSpeedParameters ladenSpeedFuel)
        {
            // Exactly one plant is built, so the collection always has a single element.
            var result = new Collection<PropulsionPlant>()
            {
                CreatePropulsionPlant(vessel, lbp, breadth, summerDraught, displacementVolumeAtSummerDraught, 
                ballastSpFuel, ladenSpeedFuel)
            };

            return result;
        } 

        /// <summary>
        /// Builds a default propulsion plant as a sample 
        /// </summary>
        /// <param name="vessel">vessel</param>
        /// <param name="lbp">Hull Length between Perpendiculars</param>
        /// <param name="breadth">Hull Breadth</param>
        /// <param name="summerDraught">Hull Summer Draught</param>
        /// <param name="displacementVolumeAtSummerDraught">Hull displacement volume at Summer Draught</param>
        /// <param name="ballastSpFuel">Speed and fuel data for the ballast condition</param>
        /// <param name="ladenSpeedFuel">Speed and fuel data for the laden condition</param>
        /// <returns></returns>
        static PropulsionPlant CreatePropulsionPlant(VesselModel vessel, double lbp, double breadth,
            double summerDraught, double displacementVolumeAtSummerDraught,
            FuelSpeedParameters ballastSpFuel, FuelSpeedParameters ladenSpeedFuel)
        {

            // The propeller is sized from draught alone and is also stored on the vessel, so the
            // vessel and the train share the same instance.
            Propeller propeller = PropellerFactory.CreateDefaultPropeller(summerDraught);
            vessel.Propeller = propeller;

            // Hull-based power estimation is used only when both speed-fuel sets are null; if
            // either one is given, the fuel-based path is taken.
            var engineModel = (ladenSpeedFuel == null && ballastSpFuel == null) ? EngineModelFactory.EstimateEngineModel(vessel.Type, lbp, breadth, summerDraught, displacementVolumeAtSummerDraught)
                        : EngineModelFactory.CreateFromFuelSpeed(vessel.Type, ballastSpFuel, ladenSpeedFuel);

            var propulsionTrain = new PropulsionTrain()
            {
                Propellers = new ObservableCollection<Propeller>(),
                DieselEngineModels = new ObservableCollection<DieselEngineModel>()
                

            };

            propulsionTrain.DieselEngineModels.Add(engineModel);

            // This replaces the empty collection created in the initializer above with a
            // Collection holding the single propeller.
            propulsionTrain.Propellers = new Collection<Propeller>() { propeller };

            var plant = new PropulsionPlant();
            // ID 1 and IsDefault mark this as the single default plant.
            plant.ID = 1;
            plant.Name = "Default Propulsion plant";
            plant.IsDefault = true;

            plant.PropulsionTrains = new ObservableCollection<PropulsionTrain>();
            plant.PropulsionTrains.Add(propulsionTrain);
  
            return plant;
        }

        /// <summary>
        /// Builds the propulsion plan models
        /// </summary>
        /// <param name="vessel">Our source vessel</param>
        /// <returns>Models</returns>
        internal static Collection<PropulsionPlant> ClonePropulsionPlants(Vessel vessel)
        {
            // Each plant is cloned deeply; a null PropulsionPlants list on the source throws here.
            return new Collection<PropulsionPlant>(
                (from PropulsionPlant p in vessel.PropulsionPlants 
                 select ClonePropulsionPlant(p)).ToList());
        }

        /// <summary>
        /// Clones a single propulsion plant with its trains
        /// </summary>
        /// <param name="plant">The source plant</param>
        /// <returns>The cloned plant</returns>
        static PropulsionPlant ClonePropulsionPlant(PropulsionPlant plant)
        {
            // The train collections on the clone are not assigned, so this relies on
            // PropulsionPlant and PropulsionTrain creating their own collections on construction.
            var clone = new PropulsionPlant
            {
                ID = plant.ID,
                Name = plant.Name,
                IsDefault = plant.IsDefault,
                TrainsControlMechanism = plant.TrainsControlMechanism
            };

            foreach (PropulsionTrain train in plant.PropulsionTrains)
            {
                var trainClone = new PropulsionTrain();

                foreach (Propeller propeller in train.Propellers)
                    trainClone.Propellers.Add(PropellerFactory.ClonePropeller(propeller));

                foreach (DieselEngineModel engine in train.DieselEngineModels)
                    trainClone.DieselEngineModels.Add(EngineModelFactory.CloneEngineModel(engine));

                clone.PropulsionTrains.Add(trainClone);
            }

            return clone;
        }
        
    }
}
