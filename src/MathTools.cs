/*
 * Float extension that maps a value linearly between ranges: 5 in 0–10 mapped to 100–200 gives
 * 150.
 */
using UnityEngine;

public static class MathTools
{
    public static float Remap(this float from, float fromMin, float fromMax, float toMin, float toMax)
    {
        float fromAbs = from - fromMin;
        float fromMaxAbs = fromMax - fromMin;

        // Equal fromMin and fromMax divide by zero; inputs outside the source range extrapolate.
        float normal = fromAbs / fromMaxAbs;

        float toMaxAbs = toMax - toMin;
        float toAbs = toMaxAbs * normal;

        float to = toAbs + toMin;

        return to;
    }
}
