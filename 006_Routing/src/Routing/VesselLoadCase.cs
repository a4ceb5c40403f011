using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    /// <summary>
    /// Represents a vessel loading condition together with its responses for each direction.
    /// </summary>
    public class VesselLoadCase
    {
        #region Fields

        private double draught;
        private double trim;
        private double kg;
        private double kmt;
        private double kml;
        private double kxx;
        private double kyy;
        private double kzz;
        private double speed;
        private List<DirectionalResponse> direction; 

        #endregion

        #region Public Properties

        ///<summary>Gets and sets the draught.</summary>
        public double Draught
        {
            get { return this.draught; }
            set { this.draught = value; }
        }

        ///<summary>Gets and sets the trim.</summary>
        public double Trim
        {
            get { return this.trim; }
            set { this.trim = value; }
        }

        ///<summary>Gets and sets the vertical centre of gravity (KG).</summary>
        public double Kg
        {
            get { return this.kg; }
            set { this.kg = value; }
        }

        ///<summary>Gets and sets the transverse metacentric height (KMt).</summary>
        public double Kmt
        {
            get { return this.kmt; }
            set { this.kmt = value; }
        }

        ///<summary>Gets and sets the longitudinal metacentric height (KMl).</summary>
        public double Kml
        {
            get { return this.kml; }
            set { this.kml = value; }
        }

        ///<summary>Gets and sets the Kxx.</summary>
        public double Kxx
        {
            get { return this.kxx; }
            set { this.kxx = value; }
        }

        ///<summary>Gets and sets the Kyy.</summary>
        public double Kyy
        {
            get { return this.kyy; }
            set { this.kyy = value; }
        }

        ///<summary>Gets and sets the Kzz.</summary>
        public double Kzz
        {
            get { return this.kzz; }
            set { this.kzz = value; }
        }

        ///<summary>Gets and sets the vessel speed.</summary>
        public double Speed
        {
            get { return this.speed; }
            set { this.speed = value; }
        }

        ///<summary>Gets and sets the list of responses for each direction.</summary>
        public List<DirectionalResponse> Direction
        {
            get { return this.direction; }
            set { this.direction = value; }
        } 
        #endregion

        #region Public Methods

        /// <summary>
        /// Sorts data by direction.
        /// </summary>
        public void SortDirections()
        {
            // Headings are ordered first, then each heading orders its own responses; the two
            // sorts are independent, so the order of these calls does not change the result.
            Direction.Sort();
            // Throws a NullReferenceException if any entry in Direction is null or has a null
            // Response array.
            Direction.ForEach(a=> a.SortResponse());
        }

        #endregion

        #region Operators

        /// <summary>
        /// Adds two VesselLoadCase objects together on a term by term basis
        /// </summary>
        /// <param name="a">First load case</param>
        /// <param name="b">Second load case</param>
        /// <returns>a + b</returns>
        public static VesselLoadCase Add(VesselLoadCase a, VesselLoadCase b)
        {
            // Every scalar is summed, heading included, so adding two cases that are each at 30
            // degrees gives a case at 60 degrees; averaging needs a following Scale, e.g.
            // Scale(0.5, Add(a, b)).
            return new VesselLoadCase
                {
                    Draught = a.Draught + b.Draught,
                    Kg = a.Kg + b.Kg,
                    Kml = a.Kml + b.Kml,
                    Kmt = a.Kmt + b.Kmt,
                    Kxx = a.Kxx + b.Kxx,
                    Kyy = a.Kyy + b.Kyy,
                    Kzz = a.Kzz + b.Kzz,
                    Speed = a.Speed + b.Speed,
                    Trim = a.Trim + b.Trim,
                    Direction = AddDirections(a.Direction, b.Direction)
                };
        }

        /// <summary>
        /// Scales a responses by a given constant
        /// </summary>
        /// <param name="factor">Scaling factor</param>
        /// <param name="loadCase">Set of responses</param>
        /// <returns>New VesselLoadCase instance with results multipled by constant</returns>
        public static VesselLoadCase Scale(double factor, VesselLoadCase loadCase)
        {
            // Every field is multiplied, including Speed and the heading in each
            // DirectionalResponse, so a factor of 2 turns a 45 degree heading into 90 degrees.
            return new VesselLoadCase
                {
                    Draught = factor * loadCase.Draught,
                    Kg = factor * loadCase.Kg,
                    Kml = factor * loadCase.Kml,
                    Kmt = factor * loadCase.Kmt,
                    Kxx = factor * loadCase.Kxx,
                    Kyy = factor * loadCase.Kyy,
                    Kzz = factor * loadCase.Kzz,
                    Speed = factor * loadCase.Speed,
                    Trim = factor * loadCase.Trim,
                    Direction = ScaleDirections(factor, loadCase.Direction)
                };
        } 


        #endregion

        #region Private Methods

        /// <summary>
        /// Element by element addition when both arrays are of the same length
        /// </summary>
        /// <param name="a">Array of computed responses</param>
        /// <param name="b">Array of responses to add</param>
        /// <returns>a + b</returns>
        /// <exception cref="ArgumentException">If the arrays are not the same length</exception>
        public static List<DirectionalResponse> AddDirections(List<DirectionalResponse> a, List<DirectionalResponse> b)
        {
            // Only the counts are checked; matching positions with different headings are still
            // added without complaint.
            if (a.Count != b.Count)
            {
                throw new ArgumentException("Lists not the same size");
            }

            // The result has the same length as a, and each entry is a new DirectionalResponse.
            // Two empty lists give an empty list.
            return a.Select((t, i) => DirectionalResponse.Add(t, b[i])).ToList();
        }

        /// <summary>
        /// Element by element multiplication
        /// </summary>
        /// <param name="factor">Constant</param>
        /// <param name="responses">Array to be multiplied</param>
        /// <returns>factor*responses</returns>
        private static List<DirectionalResponse> ScaleDirections(double factor, IEnumerable<DirectionalResponse> responses)
        {
            // An empty input gives an empty list; a null entry fails inside
            // DirectionalResponse.Scale.
            return responses.Select(t => DirectionalResponse.Scale(factor, t)).ToList();
        } 
        #endregion
    }
}
