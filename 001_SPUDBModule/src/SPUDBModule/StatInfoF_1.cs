/*
 * Computes the mean, min, max, population standard deviation and the shares of values beyond 2,
 * 2.5 and 3 deviations for a list of floats, and writes them into a caller-provided result object.
 * The volume accumulator uses it to judge flow stability.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SPUDBModule
{
    internal class StatInfoF_1
    {
        public float Mean = float.NaN;
        public float Max = float.NaN;
        public float Min = float.NaN;
        public float Sqm = float.NaN;
        public float PartOf2sqm = float.NaN;
        public float PartOf2p5sqm = float.NaN;
        public float PartOf3sqm = float.NaN;
        public int N = 0;

        public static bool GetStatisticInfo(System.Collections.Generic.IList<float> dataValues, int _MinimumPointsForAnalyz
            , ref StatInfoF_1 statInfo, bool calcSecondMoments)
        {
            // Below the minimum count nothing is written and false is returned.
            bool done = (dataValues.Count >= _MinimumPointsForAnalyz);
            if (done)
            {
                statInfo.N = dataValues.Count;
                float N = dataValues.Count;
                // The mean starts as the first value, is summed in float, and is then divided by
                // the count.
                statInfo.Mean = dataValues[0];
                statInfo.Max = statInfo.Mean;
                statInfo.Min = statInfo.Mean;
                double preSumSqm = 0d;
                for (int idx = 1; idx < dataValues.Count; idx++)
                {
                    statInfo.Mean += dataValues[idx];
                    if (dataValues[idx] > statInfo.Max)
                    {
                        statInfo.Max = dataValues[idx];
                    }
                    if (dataValues[idx] < statInfo.Min)
                    {
                        statInfo.Min = dataValues[idx];
                    }
                }//for
                statInfo.Mean /= N;
                // When calcSecondMoments is false, Sqm and the share fields keep their previous
                // values.
                if (calcSecondMoments)
                {
                    for (int idx = 0; idx < dataValues.Count; idx++)
                    {
                        preSumSqm += ((dataValues[idx] - statInfo.Mean) * (dataValues[idx] - statInfo.Mean));
                    }//for
                    // Dividing by N gives the population deviation. Example: 1, 2, 3 has mean 2
                    // and deviation sqrt(2/3) ≈ 0.816.
                    preSumSqm = System.Math.Sqrt(preSumSqm / N);
                    statInfo.Sqm = (float)(preSumSqm);
                    int qSqm2 = 0, qSqm2_5 = 0, qSqm3 = 0;
                    // All-equal values give zero deviation, so the counts stay 0 and every share
                    // is 0.
                    if (preSumSqm != 0)
                    {
                        for (int idx = 0; idx < dataValues.Count; idx++)
                        {
                            if (System.Math.Abs(dataValues[idx] - statInfo.Mean) > (2.0 * preSumSqm))
                            {
                                qSqm2++;
                            }
                            if (System.Math.Abs(dataValues[idx] - statInfo.Mean) > (2.5 * preSumSqm))
                            {
                                qSqm2_5++;
                            }
                            if (System.Math.Abs(dataValues[idx] - statInfo.Mean) > (3.0 * preSumSqm))
                            {
                                qSqm3++;
                            }
                        }//for
                    }//if (preSumSqm != 0)
                    // Shares are fractions of the count, not percentages. For 1, 2, 3, no value
                    // differs from the mean by more than 1.633, so all three shares are 0.
                    statInfo.PartOf2sqm = (qSqm2 / N);
                    statInfo.PartOf2p5sqm = (qSqm2_5 / N);
                    statInfo.PartOf3sqm = (qSqm3 / N);
                }
            }//if (dataValues.Count >= _MinimumPointsForAnalyz)
            return done;
        }//GetStatisticInfo
    }
}
