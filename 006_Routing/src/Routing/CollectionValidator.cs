/*
 * Provides a small validation framework. ValidatorBase holds hard and soft invalid flags, a null
 * flag and a message. Validator2 adds the item under test and check helpers that set those flags.
 * CollectionValidator runs a list of element validators over each element of a collection and
 * gathers their flags and messages. It reuses the element validators, reassigning their Item for
 * each element before calling Validate.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Routing
{
    /// <summary>
    /// Validate reads neither the Item nor the IsMandatory passed to the base; it checks only the
    /// elements given to the constructor.
    /// </summary>
    [ComVisible(false)]
    public class CollectionValidator<T, TElement> : Validator2<T>
    {
        private readonly ICollection<TElement> elements;

        private ICollection<ValidatorBase> validators;

        public CollectionValidator(T item, ICollection<TElement> elements, bool isMandatory)
            : base(item, isMandatory)
        {
            this.elements = elements;
        }

        public ICollection<ValidatorBase> Validators
        {
            get
            {
                return validators;
            }

            set
            {
                validators = value;
            }
        }

        public override bool Validate()
        {
            // A null collection counts as valid and returns before ClearInvalid, so flags from an
            // earlier run are left as they were.
            if (elements == null)
            {
                return true;
            }

            ClearInvalid();

            bool isValid = true;
            bool isFirst = true;

            var errors = new System.Text.StringBuilder();

            foreach (TElement element in elements)
            {
                // Each entry must be a Validator2 of TElement, or Cast throws InvalidCastException
                // during enumeration; a null Validators throws ArgumentNullException.
                foreach (var v in System.Linq.Enumerable.Cast<Validator2<TElement>>(Validators))
                {
                    v.Item = element;

                    // The &= does not short-circuit, so every validator runs on every element even
                    // after a failure. The returned value follows Validate's results, while
                    // IsInvalid and IsSoftInvalid follow the flags.
                    isValid &= v.Validate();
                    if (v.IsInvalid)
                    {
                        // Messages after the first get a leading ';', and each ends with <br> and
                        // a newline. For example, failures A then B give "A<br>", newline,
                        // ";B<br>", newline. A validator that is both hard and soft invalid adds
                        // its message twice.
                        errors.AppendLine((isFirst ? string.Empty : ";") + v.ErrorMessage + "<br>");
                        isFirst = false;
                        IsInvalid = true;
                    }

                    if (v.IsSoftInvalid)
                    {
                        errors.AppendLine((isFirst ? string.Empty : ";") + v.ErrorMessage + "<br>");
                        isFirst = false;
                        IsSoftInvalid = true;
                    }
                }
            }

            ErrorMessage = errors.ToString();

            return isValid;
        }
    }

    /// <summary>
    /// Both flags can be set only inside this assembly or through the protected helpers, while
    /// IsNull and ErrorMessage are publicly writable.
    /// </summary>
    [ComVisible(false)]
    public abstract class ValidatorBase
    {
        private bool isNull;

        private bool isInvalid;

        private bool isSoftInvalid;

        private string errorMessage;

        public abstract bool Validate();

        protected ValidatorBase()
        {
            IsInvalid = false;
            IsSoftInvalid = false;
        }

        public bool IsNull
        {
            get
            {
                return isNull;
            }

            set
            {
                isNull = value;
            }
        }

        public bool IsInvalid
        {
            get
            {
                return isInvalid;
            }

            internal set
            {
                isInvalid = value;
            }
        }

        public bool IsSoftInvalid
        {
            get
            {
                return isSoftInvalid;
            }

            internal set
            {
                isSoftInvalid = value;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }

            set
            {
                errorMessage = value;
            }
        }

        protected void SetSoftInvalid()
        {
            IsSoftInvalid = true;
        }

        /// <summary>
        /// Clears both flags but keeps IsNull and ErrorMessage.
        /// </summary>
        protected void ClearInvalid()
        {
            IsSoftInvalid = false;
            IsInvalid = false;
        }

        protected void SetInvalid()
        {
            IsInvalid = true;
        }
    }

    /// <summary>
    /// Item has a public setter, so one instance can check many values in turn; IsMandatory is
    /// fixed at construction.
    /// </summary>
    [ComVisible(false)]
    public abstract class Validator2<T> : ValidatorBase
    {
        private T item;

        private readonly bool isMandatory;

        protected Validator2(T item, bool isMandatory)
        {
            Item = item;
            this.isMandatory = isMandatory;
        }

        public T Item
        {
            get
            {
                return item;
            }

            set
            {
                item = value;
            }
        }

        public bool IsMandatory
        {
            get
            {
                return isMandatory;
            }
        }

        /// <summary>
        /// Always records IsNull and fails only for a mandatory null. On success it calls
        /// ClearInvalid, which wipes flags set by earlier checks, so it must run before the range
        /// and sign checks within a Validate.
        /// </summary>
        protected bool RequireValue(bool isNull, string errorMessage)
        {
            IsNull = isNull;

            if (IsMandatory && isNull)
            {
                SetInvalid();
                ErrorMessage = errorMessage;
                return false;
            }

            ClearInvalid();
            return true;
        }

        protected bool RequireValue(bool isNull)
        {
            return RequireValue(isNull, ErrorMessage);
        }

        private void SetInvalid(bool isSoft)
        {
            if (isSoft)
            {
                SetSoftInvalid();
            }
            else
            {
                SetInvalid();
            }
        }

        /// <summary>
        /// Bounds are inclusive, and only a failure sets a flag, hard or soft according to isSoft;
        /// success leaves earlier flags alone. With allowDefault, default(G) passes regardless of
        /// range: with min 1 and max 10, 0 is accepted and 11 is rejected.
        /// </summary>
        protected bool RequireInRange<G>(G value, G minimum, G maximum, string errorMessage, bool isSoft, bool allowDefault = false) 
            where G : IComparable<G>
        {
            if (allowDefault && value.CompareTo(default(G)) == 0)
            {
                return true;
            }

            if (value.CompareTo(minimum) < 0 || value.CompareTo(maximum) > 0)
            {
                ErrorMessage = errorMessage;
                SetInvalid(isSoft);
                return false;
            }

            return true;
        }

        protected bool RequireNonNegative<G>(G value, string errorMessage, bool isSoft) 
            where G : IComparable<G>
        {
            // Zero passes; only values below default(G) fail.
            if (value.CompareTo(default(G)) < 0)
            {
                ErrorMessage = errorMessage;
                SetInvalid(isSoft);
                return false;
            }

            return true;
        }

        protected bool RequirePositive<G>(G value, string errorMessage, bool isSoft) 
            where G : IComparable<G>
        {
            // Zero fails, as do negatives.
            if (value.CompareTo(default(G)) <= 0)
            {
                ErrorMessage = errorMessage;
                SetInvalid(isSoft);
                return false;
            }

            return true;
        }

        protected bool RequireBearing(double value, string errorMessage, bool isSoft)
        {
            // Both 0 and 360 pass, and values are not wrapped.
            if (value < 0 || value > 360)
            {
                ErrorMessage = errorMessage;
                SetInvalid(isSoft);
                return false;
            }

            return true;
        }
    }
}
