/*
 * Edits a TechProto's unlock data, kept as two parallel arrays: UnlockFunctions holds function ids
 * and UnlockValues the value at the same index. MoveWarpUnlock removes a function id from one tech
 * and adds or updates it on another, returning whether either changed. Each edit builds new arrays
 * and assigns them rather than resizing in place, and it keeps the two arrays the same length. If
 * a tech's value array is shorter than its function array, the missing entries are filled with
 * 0.0. DescribeFunctions gives a compact string of the ids for logging.
 */
using System;

namespace EarlyWarp
{
    internal static class TechDefinitionMigration
    {
        /// <summary>
        /// Each step is idempotent: a second call with the same arguments finds nothing to remove
        /// or update and returns false.
        /// </summary>
        internal static bool MoveWarpUnlock(TechProto warpTech, TechProto engineTech, int functionId, double functionValue)
        {
            if (warpTech == null)
            {
                throw new ArgumentNullException(nameof(warpTech));
            }

            if (engineTech == null)
            {
                throw new ArgumentNullException(nameof(engineTech));
            }

            // Both steps always run; a single || expression would skip the add whenever the
            // removal succeeded.
            bool removed = RemoveUnlockFunction(engineTech, functionId);
            bool added = AddOrUpdateUnlockFunction(warpTech, functionId, functionValue);
            return removed || added;
        }

        internal static bool ContainsUnlockFunction(TechProto tech, int functionId)
        {
            return tech != null
                && tech.UnlockFunctions != null
                && Array.IndexOf(tech.UnlockFunctions, functionId) >= 0;
        }

        internal static string DescribeFunctions(TechProto tech)
        {
            if (tech == null || tech.UnlockFunctions == null || tech.UnlockFunctions.Length == 0)
            {
                return "<none>";
            }

            return string.Join(",", Array.ConvertAll(
                tech.UnlockFunctions,
                value => value.ToString()));
        }

        private static bool RemoveUnlockFunction(TechProto tech, int functionId)
        {
            int[] functions = tech.UnlockFunctions ?? Array.Empty<int>();
            double[] values = tech.UnlockValues ?? Array.Empty<double>();

            int retainedCount = 0;
            // The first pass only counts the entries to keep, so an absent id returns false
            // without allocating or reassigning anything.
            for (int i = 0; i < functions.Length; i++)
            {
                if (functions[i] != functionId)
                {
                    retainedCount++;
                }
            }

            if (retainedCount == functions.Length)
            {
                return false;
            }

            int[] retainedFunctions = new int[retainedCount];
            double[] retainedValues = new double[retainedCount];
            int destinationIndex = 0;
            // Every occurrence of functionId is dropped, and each kept id carries its own value
            // with it; for example, functions [5,17,9] with values [1,1,2] become [5,9] with
            // [1,2].
            for (int sourceIndex = 0; sourceIndex < functions.Length; sourceIndex++)
            {
                if (functions[sourceIndex] == functionId)
                {
                    continue;
                }

                retainedFunctions[destinationIndex] = functions[sourceIndex];
                // A function with no matching value entry gets 0.0, which brings the two arrays
                // back to equal length.
                retainedValues[destinationIndex] = sourceIndex < values.Length
                    ? values[sourceIndex]
                    : 0.0;
                destinationIndex++;
            }

            tech.UnlockFunctions = retainedFunctions;
            tech.UnlockValues = retainedValues;
            return true;
        }

        private static bool AddOrUpdateUnlockFunction(TechProto tech, int functionId, double value)
        {
            int[] functions = tech.UnlockFunctions ?? Array.Empty<int>();
            double[] values = tech.UnlockValues ?? Array.Empty<double>();
            // IndexOf finds only the first occurrence, so with duplicate ids only that entry's
            // value is checked or changed.
            int existingIndex = Array.IndexOf(functions, functionId);

            if (existingIndex >= 0)
            {
                // Nothing changes only when the value already exists and is equal; a values array
                // too short to hold that index is rebuilt instead.
                if (existingIndex < values.Length && values[existingIndex].Equals(value))
                {
                    return false;
                }

                // The value array is rebuilt to the function array's length, so a short array
                // gains 0.0 entries and an overlong one is cut down.
                double[] updatedValues = new double[functions.Length];
                Array.Copy(values, updatedValues, Math.Min(values.Length, updatedValues.Length));
                updatedValues[existingIndex] = value;
                tech.UnlockValues = updatedValues;
                return true;
            }

            // An absent id is appended at the end of both arrays; for example, functions [3] with
            // values [] become [3,17] with [0,1.0].
            int[] addedFunctions = new int[functions.Length + 1];
            double[] addedValues = new double[functions.Length + 1];
            Array.Copy(functions, addedFunctions, functions.Length);
            Array.Copy(values, addedValues, Math.Min(values.Length, addedValues.Length));
            addedFunctions[functions.Length] = functionId;
            addedValues[functions.Length] = value;
            tech.UnlockFunctions = addedFunctions;
            tech.UnlockValues = addedValues;
            return true;
        }
    }
}
