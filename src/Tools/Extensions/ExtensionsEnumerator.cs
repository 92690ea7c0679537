/*
 * Extension methods that step nested enumerators the way coroutines nest them, where a yielded
 * IEnumerator is stepped into before its parent moves on. Foreach and SafeForeach drain such trees
 * at once. SafeExceptionMoveNext advances one step, waits on nested routines and AsyncOperations,
 * and turns thrown exceptions into a logged end. MoveNextTime and ForeachTime spend a wall-clock
 * budget per call, so a long routine can be spread over frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.Extensions
{
    /// <summary>
    /// Implemented by an enumerator that MoveNextTime may end early: when skipping is requested,
    /// Skip is called and the enumerator is treated as finished.
    /// </summary>
    public interface ISkipableYieldInstruction
    {
        void Skip();
    }

    public static class ExtensionsEnumerator
    {
        public static IEnumerator<T> AsEnumerator<T>(this T element)
        {
            yield return element;
        }

        public static void Foreach<T>(this IEnumerator<T> enumerator, Action<T> action = null)
        {
            while (enumerator.MoveNext())
            {
                // A Current that is itself an IEnumerator<T> is drained in place, depth first, so
                // action only sees leaf values.
                if (enumerator.Current is IEnumerator<T> current)
                    Foreach(current, action);
                else action?.Invoke(enumerator.Current);
            }
        }

        public static void Foreach(this IEnumerator enumerator, Action<object> action = null)
        {
            enumerator.SafeForeach(action, new IntWrapper());
        }

        /// <summary>
        /// A reference-type counter, so every nested SafeForeach call adds to one shared total.
        /// </summary>
        private class IntWrapper
        {
            public int value;
            public override string ToString() => value.ToString();
            public static implicit operator int(IntWrapper wrapper) => wrapper.value;
        }

        /// <summary>
        /// maxIterations caps MoveNext calls across the whole tree, not per level: three nested
        /// routines of 4000 steps each reach the default 10000 and throw.
        /// </summary>
        private static void SafeForeach(this IEnumerator enumerator, Action<object> action, IntWrapper iterations, int maxIterations = 10000)
        {
            if (enumerator == null)
            {
                return;
            }
            while (iterations < maxIterations && enumerator.MoveNext())
            {
                iterations.value++;
                if (enumerator.Current is IEnumerator current)
                    SafeForeach(current, action, iterations, maxIterations);
                else
                    action?.Invoke(enumerator.Current);
            }
            // Reaching the count throws whether or not the enumerator had steps left.
            if (iterations >= maxIterations)
                throw new Exception($"Routine.ForEach reached {maxIterations} iterations! Enumerator: {enumerator} Current: {enumerator.Current}");
        }

        /// <summary>
        /// Returns the final Current, or default(T) when nothing is yielded; nested enumerators are
        /// not flattened.
        /// </summary>
        public static T Last<T>(this IEnumerator<T> enumerator)
        {
            T result = default;
            while (enumerator.MoveNext())
            {
                result = enumerator.Current;
            }
            return result;
        }

        /// <summary>
        /// Both parts are yielded as values, not run here; they run in order only under a driver
        /// that steps into yielded enumerators, such as Foreach or Unity's coroutine scheduler.
        /// </summary>
        public static IEnumerator Append(this IEnumerator enumerator, IEnumerator append)
        {
            yield return enumerator;
            yield return append;
        }
        public static IEnumerator Append(this IEnumerator enumerator, Action appendCallback)
        {
            yield return enumerator;
            appendCallback?.Invoke();
        }
        public static IEnumerator ToEnumerator(this Action appendCallback)
        {
            // Runs on the first MoveNext, which then returns false.
            appendCallback?.Invoke();
            yield break;
        }

        public static IEnumerator ForeachTime(this IEnumerator enumerator, float seconds)
        {
            return ForeachTime(enumerator, seconds, false);
        }

        public static IEnumerator ForeachTime(this IEnumerator enumerator, float seconds, bool skipISkipable)
        {
            while (enumerator.MoveNextTime(seconds, skipISkipable, out _))
            {
                yield return null;
            }
        }

        public static bool MoveNextTime(this IEnumerator enumerator, float seconds)
        {
            return MoveNextTime(enumerator, seconds, out _);
        }

        public static bool MoveNextTime(this IEnumerator enumerator, float seconds, out float remainingTimes)
        {
            return MoveNextTime(enumerator, seconds, false, out remainingTimes);
        }

        /// <summary>
        /// Returns true while work remains after the budget is spent, false once finished or
        /// skipped. Example: seconds 0.005 and a step taking 0.006 leaves remainingTimes at -0.001,
        /// so it returns true and the rest waits for the next call.
        /// </summary>
        public static bool MoveNextTime(this IEnumerator enumerator, float seconds, bool skipISkipable, out float remainingTimes)
        {
            float setupSeconds = Time.realtimeSinceStartup;
            if (skipISkipable)
            {
                if (enumerator is ISkipableYieldInstruction skipable)
                {
                    skipable.Skip();
                    remainingTimes = seconds - (Time.realtimeSinceStartup - setupSeconds);
                    return false;
                }
            }
            // A nested routine left pending by the previous call is resumed first, so the parent
            // does not step past it.
            if (enumerator.Current is IEnumerator current)
            {
                remainingTimes = seconds - (Time.realtimeSinceStartup - setupSeconds);
                if (current.MoveNextTime(remainingTimes, skipISkipable, out remainingTimes))
                    return true;
            }
            while (enumerator.SafeExceptionMoveNext())
            {
                remainingTimes = seconds - (Time.realtimeSinceStartup - setupSeconds);
                // The check follows the step, so each call runs at least one step even with a zero
                // budget.
                if (remainingTimes <= 0)
                    return true;
                if (enumerator.Current is IEnumerator next && next.MoveNextTime(remainingTimes, skipISkipable, out remainingTimes))
                    return true;
            }
            remainingTimes = seconds - (Time.realtimeSinceStartup - setupSeconds);
            return false;
        }

        public static IEnumerator<T> Reverse<T>(this IEnumerator<T> enumerator)
        {
            if (enumerator.MoveNext())
            {
                T last = enumerator.Current;
                IEnumerator<T> reversed = Reverse(enumerator);
                while (reversed.MoveNext())
                {
                    yield return reversed.Current;
                }
                yield return last;
            }
        }

        [HideInCallstack]
        public static bool SafeExceptionMoveNext(this IEnumerator enumerator)
        {
            // Set only once this call has advanced the outer enumerator, so a plain Current left
            // from an earlier call is stepped past rather than returned again.
            bool moveNext = false;
            while (true)
            {
                switch (enumerator.Current)
                {
                    // A nested routine with work left keeps the outer one on this step; once it
                    // ends, the outer enumerator advances.
                    case IEnumerator deep:
                        if(deep.SafeExceptionMoveNext())
                            return true;
                        break;
                    case YieldInstruction instruction:
                        if (instruction.SafeMoveNext())
                            return true;
                        break;
                    default:
                        // A plain value reached by this call's own MoveNext ends the step. A newly
                        // yielded nested routine gets its first step on the next pass instead.
                        if (moveNext)
                            return true;
                        break;
                }
                try
                {
                    moveNext = enumerator.MoveNext();
                    if (!moveNext)
                        return false;
                }
                catch (Exception e)
                {
                    // The exception is logged and the routine counts as finished, so callers see
                    // false, not the throw.
                    Debug.LogException(e);
                    return false;
                }
            }
        }
        [HideInCallstack]
        public static bool SafeMoveNext(this YieldInstruction yieldInstruction)
        {
            switch(yieldInstruction)
            {
                case AsyncOperation ao:
                    return !ao.isDone;
                default:
                    Debug.LogError("We can't support Native YieldInstruction in MoveNext without specific code.");
                    return true;
            }
        }
        /// <summary>
        /// Lets Unity run a routine under SafeExceptionMoveNext's rules, so an exception is logged
        /// and stops only this routine.
        /// </summary>
        public static IEnumerator SafeExceptionRoutine(this IEnumerator enumerator)
        {
            while (enumerator.SafeExceptionMoveNext())
            {
                // A nested routine has already been stepped to its wait, so the value it waits on
                // is handed on, not the routine, which the scheduler would step past that wait.
                var current = enumerator.Current;
                while (current is IEnumerator nested)
                    current = nested.Current;
                yield return current;
            }
        }
    }
}
