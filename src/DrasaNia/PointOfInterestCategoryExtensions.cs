/*
 * Converts point-of-interest categories to and from other forms. A fixed table maps numeric codes
 * to Bank, Energy or Coins, and categories are read and written as lowercase names. Anything the
 * table or the names do not cover becomes Other.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// File to manage all points of interest specific extensionMethods.
/// </summary>
namespace DrasaNia
{
    public static class PointOfInterestCategoryExtensions
    {
        /// <summary>
        /// Each key may appear only once, because the initializer calls Add, and a repeated key
        /// would throw when the class is first used. No code maps to Other, which comes only from
        /// the fallbacks below.
        /// </summary>
        public static readonly Dictionary<int, PointOfInterestCategory> categories = new Dictionary<int, PointOfInterestCategory>
        {
            #region Bank

            {46, PointOfInterestCategory.Bank},
            {47, PointOfInterestCategory.Bank},
            {19, PointOfInterestCategory.Bank},
            {22, PointOfInterestCategory.Bank},
            {11, PointOfInterestCategory.Bank},
            #endregion Bank

            #region Energy
            {23, PointOfInterestCategory.Energy},
            {24, PointOfInterestCategory.Energy},
            {25, PointOfInterestCategory.Energy},
            {26, PointOfInterestCategory.Energy},
            {27, PointOfInterestCategory.Energy},
            {28, PointOfInterestCategory.Energy},
            {12, PointOfInterestCategory.Energy},
            {30, PointOfInterestCategory.Energy},
            {31, PointOfInterestCategory.Energy},
            {32, PointOfInterestCategory.Energy},
            {33, PointOfInterestCategory.Energy},
            {34, PointOfInterestCategory.Energy},

            #endregion Energy
            #region Coins

            {29, PointOfInterestCategory.Coins},
            {14, PointOfInterestCategory.Coins},
            {161, PointOfInterestCategory.Coins},
            {162, PointOfInterestCategory.Coins},
            {163, PointOfInterestCategory.Coins},
            {164, PointOfInterestCategory.Coins},
            {165, PointOfInterestCategory.Coins},
            {166, PointOfInterestCategory.Coins},
            {167, PointOfInterestCategory.Coins},
            {168, PointOfInterestCategory.Coins}
        #endregion Coins
        };

        /// <summary>
        /// Energy becomes "energy", and Parse compares against these strings.
        /// </summary>
        public static string ToDataString(this PointOfInterestCategory category)
        {
            return category.ToString().ToLower();
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "Bank" or null fall through to Other, as does
        /// "other" itself.
        /// </summary>
        public static PointOfInterestCategory Parse(string categoryName)
        {
            if (PointOfInterestCategory.Bank.ToDataString() == categoryName)
            {
                return PointOfInterestCategory.Bank;
            }

            if (PointOfInterestCategory.Coins.ToDataString() == categoryName)
            {
                return PointOfInterestCategory.Coins;
            }

            if (PointOfInterestCategory.Energy.ToDataString() == categoryName)
            {
                return PointOfInterestCategory.Energy;
            }

            return PointOfInterestCategory.Other;
        }

        public static PointOfInterestCategory IntToCategory(this int n)
        {
            // For example, 161 gives Coins, and 13 is absent from the table, so it gives Other.
            return !categories.ContainsKey(n)? PointOfInterestCategory.Other: categories[n];
        }
    }
}
