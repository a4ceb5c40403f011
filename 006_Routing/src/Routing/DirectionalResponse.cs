using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    /// <summary>
    /// Represents the responses for a single direction.
    /// </summary>
    public sealed class DirectionalResponse : IComparable<DirectionalResponse>
    {
        private double dir;
        private MotionResponse[] response;

        #region Public Properties

        ///<summary>Gets and sets the direction at which to evaluate the motion.</summary>
        public double Dir
        {
            get { return this.dir; }
            set { this.dir = value; }
        }

        ///<summary>Gets and sets the array of motion responses.</summary>
        public MotionResponse[] Response
        {
            get { return this.response; }
            set { this.response = value; }
        } 
        #endregion

        #region Public Methods
        /// <summary>
        /// Copy of the DirectionalResponse object with its own response array
        /// </summary>
        /// <returns>Copy of the instance</returns>
        public DirectionalResponse Clone()
        {
            // Only the array is new. Its elements are copied as they stand, so if MotionResponse
            // is a reference type the clone and the original share the same response objects.
            var clone = new DirectionalResponse { Dir = Dir, Response = new MotionResponse[Response.Length] };
            Array.Copy(Response, clone.Response, Response.Length);

            return clone;
        }
        #endregion

        #region Operators

        /// <summary>
        /// Adds two DirectionalResponse objects together on a term by term basis
        /// </summary>
        /// <param name="a">First response set</param>
        /// <param name="b">Second response set</param>
        /// <returns>a + b</returns>
        public static DirectionalResponse Add(DirectionalResponse a, DirectionalResponse b)
        {
            return new DirectionalResponse
            {
                Dir = a.Dir + b.Dir,
                Response = AddResponses(a.Response, b.Response)
            };
        }

        /// <summary>
        /// Scales a response set by a given constant
        /// </summary>
        /// <param name="a">Scaling factor</param>
        /// <param name="b">Response set</param>
        /// <returns>a*b</returns>
        public static DirectionalResponse Scale(double a, DirectionalResponse b)
        {
            return new DirectionalResponse
            {
                Dir = a * b.Dir,
                Response = ScaleResponses(a, b.Response)
            };
        } 
        #endregion

        #region Private Methods

        /// <summary>
        /// Element by element addition when both arrays are of the same length
        /// </summary>
        /// <param name="a">Responses</param>
        /// <param name="b">Responses to add</param>
        /// <returns>a + b</returns>
        private static MotionResponse[] AddResponses(ICollection<MotionResponse> a, IList<MotionResponse> b)
        {
            // Only equal lengths are enforced; entries are paired by index, so both arrays should
            // share the same order.
            if (a.Count != b.Count)
            {
                throw new ArgumentException("Lists not the same size");
            }

            // The result length equals a.Count, and each element comes from MotionResponse.Add
            // applied to the pair at that index.
            return a.Select((t, i) => t + b[i]).ToList().ToArray();
        }

        /// <summary>
        /// Element by element multiplication
        /// </summary>
        /// <param name="a">Constant</param>
        /// <param name="b">Responses to be multiplied</param>
        /// <returns>a*b</returns>
        private static MotionResponse[] ScaleResponses(double a, IEnumerable<MotionResponse> b)
        {
            // Dir is scaled together with the responses in Scale, so callers that keep headings
            // fixed must restore Dir afterwards.
            return b.Select(t => a * t).ToList().ToArray();
        } 
        #endregion

        #region Implementation of IComparable<in DirectionalResponse>

        /// <summary>
        /// Sorts data by angle
        /// </summary>
        /// <param name="other">DirectionalResponse to compare</param>
        public int CompareTo(DirectionalResponse other)
        {
            // A null other sorts after this instance, which places nulls last when sorting in
            // ascending order.
            if (other != null)
            {
                // Uses double.CompareTo, so a NaN heading sorts before every number rather than
                // causing the sort to throw.
                return Dir.CompareTo(other.Dir); 
            }

            return -1;
        }

        /// <summary>
        /// Sorts the responses
        /// </summary>
        internal void SortResponse()
        {
            // Sorts a copy and then replaces the array, so any caller still holding the old
            // Response array keeps the old order.
            var listOfResponses = new List<MotionResponse>(Response);
            // Relies on the default comparer for MotionResponse; if no ordering is defined for it,
            // the sort throws an InvalidOperationException.
            listOfResponses.Sort();

            Response = listOfResponses.ToArray();
        } 
        #endregion
    }
}
