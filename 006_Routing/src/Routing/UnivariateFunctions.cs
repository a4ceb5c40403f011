/*
 * Builds Transform delegates for simple function algebra. Each factory stores its inputs in a
 * small closure object and wraps that object's Evaluate method. The combined function is worked
 * out only when the delegate is invoked, by calling the stored Transforms in turn. GetIdentity
 * instead hands out one cached delegate.
 */
namespace Routing {
    internal static class UnivariateFunctions {
        /// <summary>
        /// The identity delegate is built on the first call and kept in a static field, and later
        /// calls reuse it.
        /// </summary>
        public static Transform GetIdentity()
        {
            Transform identity = UnivariateFunctions.IdentityCache.CachedIdentity;

            if (identity == null) {
                identity = new Transform(UnivariateFunctions.IdentityCache.Shared.Identity);
                UnivariateFunctions.IdentityCache.CachedIdentity = identity;
            }

            return identity;
        }

        public static Transform Constant(double value)
        {
            ConstantClosure closure = new ConstantClosure();

            closure.Value = value;
            return new Transform(closure.Evaluate);
        }

        /// <summary>
        /// Null arguments are stored as given and fail only when the result is invoked. Evaluation
        /// calls first and then second and adds their results.
        /// </summary>
        public static Transform Add(Transform first, Transform second)
        {
            SumClosure closure = new SumClosure();
            closure.First = first;
            closure.Second = second;
            return new Transform(closure.Evaluate);
        }

        public static Transform Scale(Transform function, double factor)
        {
            ScaleClosure closure = new ScaleClosure();
            closure.Factor = factor;
            closure.Function = function;
            return new Transform(closure.Evaluate);
        }

        public static Transform Negate(Transform function)
        {
            NegateClosure closure = new NegateClosure();
            closure.Function = function;
            return new Transform(closure.Evaluate);
        }

        /// <summary>
        /// Subtract(f, Constant(k)) is zero exactly where f equals k, which turns a target value
        /// into a root that a solver can look for.
        /// </summary>
        public static Transform Subtract(Transform first, Transform second)
        {
            DifferenceClosure closure = new DifferenceClosure();
            closure.First = first;
            closure.Second = second;
            return new Transform(closure.Evaluate);
        }

        /// <summary>
        /// Inner is evaluated first and its result is fed to outer, so Compose(Scale(GetIdentity(),
        /// 2), Constant(3)) returns 6 for any x.
        /// </summary>
        public static Transform Compose(Transform outer, Transform inner)
        {
            CompositionClosure closure = new CompositionClosure();
            closure.Outer = outer;
            closure.Inner = inner;
            return new Transform(closure.Evaluate);
        }

        [System.Serializable]
        sealed class IdentityCache {
            /// <summary>
            /// Shared supplies the instance whose Identity method backs the cached delegate;
            /// CachedIdentity stays null until the first GetIdentity call.
            /// </summary>
            public static readonly UnivariateFunctions.IdentityCache Shared = new UnivariateFunctions.IdentityCache();
            public static Transform CachedIdentity;

            internal double Identity(double x)
            {
                return x;
            }
        }

        /// <summary>
        /// Evaluate ignores its argument, so the delegate returns Value for every input.
        /// </summary>
        sealed class ConstantClosure {
            public double Value;

            internal double Evaluate(double x)
            {
                return Value;
            }
        }

        sealed class SumClosure {
            public Transform First;
            public Transform Second;

            internal double Evaluate(double x)
            {
                return First.Invoke(x) + Second.Invoke(x);
            }
        }

        sealed class ScaleClosure {
            public double Factor;
            public Transform Function;

            internal double Evaluate(double x)
            {
                return Factor * Function.Invoke(x);
            }
        }

        sealed class NegateClosure {
            public Transform Function;

            internal double Evaluate(double x)
            {
                return -Function.Invoke(x);
            }
        }

        sealed class DifferenceClosure {
            public Transform First;
            public Transform Second;

            internal double Evaluate(double x)
            {
                return First.Invoke(x) - Second.Invoke(x);
            }
        }

        sealed class CompositionClosure {
            public Transform Outer;
            public Transform Inner;

            internal double Evaluate(double x)
            {
                double inner = Inner.Invoke(x);
                return Outer.Invoke(inner);
            }
        }
    }
}
