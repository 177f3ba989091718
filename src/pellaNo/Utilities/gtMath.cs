using System;
using UnityEngine;

// Contains math constants and helper functions
namespace pellaNo.Utilities {
    public static class gtMath {

        // The mathmatical constant PI has a long decimal expansion, truncated to 6 digits
        public const float PI = 3.141592f;

        // Here I defined EPSILON as .00001, the lowest value we want to care about. 
        // Using floating point values we want to not check for exact equality to account for rounding errors, 
        // instead only check that they're within a range of EpsilonF or Epsilon. 
        // I prefer to use the primitive types explicitly double and float to illustrate the different ranges of accuracy.
        // Unity uses float for it's Vector3 in UnityEngine but System uses double 
        public static readonly float EpsilonF = 0.00001f;
        public static readonly double Epsilon = 0.00001D;

        /// <summary>
        /// General easing function. Tween nonlinearly for more interesting effects.
        /// </summary>
        /// <param name="t">A value between 0 and 1</param>
        /// <returns>A value between 0 and 1</returns>
        public static float EaseOut(float t) {
            // Cubic ease-out; t is not clamped. A t of 0.5 gives 0.875.
            return 1f - (1f - t) * (1f - t) * (1f - t);
        }
        /// <summary>
        /// General easing function. Tween nonlinearly for more interesting effects.
        /// This has a gentler start and a sharper end
        /// </summary>
        /// <param name="t">A value between 0 and 1</param>
        /// <returns>A value between 0 and 1</returns>
        public static float EaseIn(float t) {
            // A t of 0.5 gives 0.125.
            return t * t * t;
        }

        /// <summary>
        /// General easing function. Tween nonlinearly for more interesting effects.
        /// This starts slowly, moves fastest in the middle and 
        /// glides to the stop at the end
        /// </summary>
        /// <param name="t">A value between 0 and 1</param>
        /// <returns>A value between 0 and 1</returns>
        public static float EaseInEaseOut(float t) {
            float t2 = t * t;
            float t3 = t2 * t;
            // This is smoothstep, 3t² − 2t³: a t of 0.25 gives 0.15625, and 0.5 gives 0.5.
            return -2f * t3 + 3f * t2;
        }

        //----------------------------------------------------------------------------------------

        /// <summary>
        ///  A faster alternative to Mathf.Floor that casts the float to an integer. 
        ///  This truncates toward zero, so for negative values it is not the same as C# Math.Floor
        /// </summary>
        /// <param name="n">the float to Floor</param>
        /// <returns>the integer part of n</returns>
        public static int FloatFloor(float n) {
            // Truncates toward zero, so -1.5 gives -1. Values outside the int range give no
            // meaningful result.
            return (int)n;
        }

        /// <summary>
        /// A useful function for interpolating between a and b with a ratio parameter.
        /// </summary>
        /// <param name="a"> beginning number</param>
        /// <param name="b"> destination number</param>
        /// <param name="t"> the value which represents a ratio between a and b [0,1]</param>
        /// <returns> A value that represents the interpolation between the two values a and b given a ratio t</returns>
        public static float Lerp(float a, float b, float t) {
            // t is not clamped, so values outside [0,1] extrapolate. Lerp(10, 20, 0.25) is 12.5.
            return a + t * (b - a);
        }

        /// <summary>
        /// A useful function for determining how far along the linear line between a and b the value t is
        /// </summary>
        /// <param name="a"> beginning number</param>
        /// <param name="b"> destination number</param>
        /// <param name="t"> the value which represents a place on the linear line between a and b </param>
        /// <returns> The ratio between a and b which corresponds to t</returns>
        public static float InvLerp(float a, float b, float t) {
            // InvLerp(10, 20, 12.5) is 0.25. When a equals b, this divides by zero and gives
            // infinity or NaN.
            return (t - a) / ( b - a );
        }

        /// <summary>
        /// Since  the C# double type supports 15-16 digits of accuracy after the decimal place before rounding error occurs, 
        /// it is good practice to see if doubles are really equal according to a reasonable accuracy rather than strict equality.
        /// </summary>
        /// <param name="a">a double</param>
        /// <param name="b">a double</param>
        /// <returns></returns>
        public static bool DoubleEqualityCheck(double a, double b) {
            // Uses an absolute tolerance with strict <, so a difference of exactly Epsilon counts
            // as unequal.
            return Math.Abs(a - b) < Epsilon;
        }

        /// <summary>
        /// Since  the C# float type supports 7-8 digits of accuracy after the decimal place before rounding error occurs, 
        /// it is good practice to see if floats are really equal according to a reasonable accuracy rather than strict equality.
        /// </summary>
        /// <param name="a">a float</param>
        /// <param name="b">a float</param>
        /// <returns></returns>
        public static bool FloatEqualityCheck(float a, float b) {
            // The tolerance does not scale with magnitude. Near 1000, adjacent floats are about
            // 6e-5 apart, so only identical values pass.
            return Math.Abs(a - b) < EpsilonF;
        }
    }
}
