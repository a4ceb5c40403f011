/*
 * Holds four text fields that describe one validation problem, and each field starts as an empty
 * string rather than null. The constructors chain so that each longer overload sets one more field
 * on top of the shorter one. ToString joins only the non-empty fields into one line, and Clone
 * makes a new instance and fills it through CopyFrom.
 */
using System;

namespace Routing {
    internal class ValidationIssue : ICloneable
    {
        public ValidationIssue()
        {
            Title = string.Empty;
            Cause = string.Empty;
            Details = string.Empty;
            Workaround = string.Empty;
        }

        public ValidationIssue(string cause) : this()
        {
            Cause = cause;
        }

        /// <summary>
        /// Runs this() first to empty all fields, then sets the cause, then the title; e.g. ("T",
        /// "C") gives Title "T" and Cause "C", with Details and Workaround empty.
        /// </summary>
        public ValidationIssue(string title, string cause) : this(cause)
        {
            Title = title;
        }

        public ValidationIssue(string title, string cause, string details) : this(title, cause)
        {
            Details = details;
        }

        public ValidationIssue(string title, string cause, string details, string workaround) : this(title, cause, details)
        {
            Workaround = workaround;
        }

        public string Title
        {
            get => title;
            set => title = value;
        }

        public string Cause
        {
            get => cause;
            set => cause = value;
        }

        public string Details
        {
            get => details;
            set => details = value;
        }

        public string Workaround
        {
            get => workaround;
            set => workaround = value;
        }

        /// <summary>
        /// Title is written with no prefix and each later non-empty field adds a "; Label: " part,
        /// so with only Cause "x" set the result is "; Cause: x". Null or empty fields are skipped,
        /// and if all four are empty the result is an empty string.
        /// </summary>
        public override string ToString()
        {
            var temp = string.Empty;
            if (!string.IsNullOrEmpty(Title)) temp += Title;
            if (!string.IsNullOrEmpty(Cause)) temp += "; Cause: " + Cause;
            if (!string.IsNullOrEmpty(Details)) temp += "; Details: " + Details;
            if (!string.IsNullOrEmpty(Workaround)) temp += "; Workaround: " + Workaround;
            return temp;
        }

        /// <summary>
        /// Because strings are immutable, copying the references is enough to keep this instance
        /// unaffected when other is changed later.
        /// </summary>
        public void CopyFrom(ValidationIssue other)
        {
            Title = other.Title;
            Cause = other.Cause;
            Details = other.Details;
            Workaround = other.Workaround;
        }

        public object Clone()
        {
            var f = new ValidationIssue();
            f.CopyFrom(this);
            return f;
        }

        private string title;
        private string cause;
        private string details;
        private string workaround;
    }
}
