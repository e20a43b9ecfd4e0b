/*
 * Supports weighted random choice. CombineWeight turns weights into running totals.
 * GetWeightedRandom draws a number up to the last total and binary-searches for the first total
 * that reaches it. The result follows Unity's global random state.
 */
using System;
using System.Linq;
using UnityEngine;

namespace HoudiniLite
{
    public static class RandomHelper
    {
        public static float[] CombineWeight(float[] weights)
        {
            float[] combinedWeights = new float[weights.Length];
            System.Array.Copy(weights, combinedWeights, weights.Length);

            for (int i = 1; i < combinedWeights.Length; i++)
            {
                // Running totals: {1, 2, 3} becomes {1, 3, 6}.
                combinedWeights[i] += combinedWeights[i - 1];
            }

            return combinedWeights;
        }

        public static int GetWeightedRandom(float[] combinedWeights)
        {
            // The array must be non-empty, since Last throws on an empty array.
            float random = UnityEngine.Random.Range(0f, combinedWeights.Last());
            int low = 0;
            int high = combinedWeights.Length - 1;
            int mid;

            while (true)
            {
                // For the totals {1, 3, 6} and a draw of 2.5: mid is 1, 2.5 ≤ 3 and 2.5 > 1, so
                // index 1 is returned.
                mid = (low + high + 1) / 2;

                if (random <= combinedWeights[mid])
                {
                    // A later entry with zero weight has the same total as the one before it, so
                    // this test never passes for it.
                    if (mid == 0 || random > combinedWeights[mid - 1])
                    {
                        break;
                    }
                    else
                    {
                        high = mid - 1;
                    }
                }
                else
                {
                    low = mid + 1;
                }
            }

            return mid;
        }
    }
}
