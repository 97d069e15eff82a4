/*
 * Running statistics for one parameter, in two passes: AddValue tracks min, max and mean, then
 * SqmCalcInit, SqmUpdate and SqmCalcDone compute the standard deviation around that mean.
 */
using System;

namespace SPUDBModule
{
    internal class SpuParamStatInfo
    {
        public SpuParamsID paramId;
        public float Mean = 0f;
        public float Max = 0f;
        public float Min = 0f;
        public float Sqm = 0f;
        public int N = 0;
        public void Reset()
        {
            N = 0;
        }
        public void AddValue(float v)
        {
            if (N == 0)
            {
                Mean = v;
                Max = v;
                Min = v;
            }
            else
            {
                if (v > Max)
                {
                    Max = v;
                }
                if (v < Min)
                {
                    Min = v;
                }
                // Incremental mean: with a mean of 10 after 2 values, adding 13 gives 10 + 3/3 =
                // 11.
                Mean += (v - Mean) / (N + 1);
            }
            N++;
        }
        public void SqmCalcInit()
        {
            N = 0;
            Sqm = 0f;
        }
        public void SqmUpdate(float v)
        {
            if (N == 0)
            {
                Sqm = ((v - Mean) * (v - Mean));
            }
            else
            {
                // Running mean of squared deviations, divided by N rather than N−1. It needs Mean
                // from a completed AddValue pass.
                Sqm += (((((v - Mean) * (v - Mean)) - Sqm)) / (N + 1));
            }
            N++;
        }
        public float SqmCalcDone()
        {
            return ((Sqm < 0f) ? Sqm : (float)System.Math.Sqrt(Sqm));
        }
    }
}
