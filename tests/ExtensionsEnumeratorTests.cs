/*
 * Checks the IEnumerator extensions. Foreach descends into nested enumerators, Append and Reverse
 * chain routines, and non-generic Foreach stops an endless routine with an exception. MoveNextTime
 * and ForeachTime step within a time budget, skippable instructions are skipped only on request,
 * and the safe variants wait on AsyncOperation and log exceptions. Logged records each step to a
 * shared list and can sleep to use up a budget. CaptureError swaps Console.Error for a
 * StringWriter so logged text can be asserted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Rentetor.Tools.Extensions;
using UnityEngine;
using Xunit;

namespace Rentetor.Tests
{
    public class ExtensionsEnumeratorTests
    {
        /// <summary>
        /// MoveNext stays true until Skip is called, so this wait never ends unless it is skipped.
        /// </summary>
        private class SkipableWait : IEnumerator, ISkipableYieldInstruction
        {
            public bool skipped;
            public object Current => null;
            public bool MoveNext() => !skipped;
            public void Reset() { }
            public void Skip() => skipped = true;
        }

        /// <summary>
        /// The middle item is itself an enumerator, which lets Foreach show that it descends into
        /// it.
        /// </summary>
        private static IEnumerator<object> Nested()
        {
            yield return 1;
            yield return Numbers(2, 3);
            yield return 4;
        }

        private static IEnumerator<object> Numbers(params object[] numbers)
        {
            foreach (var number in numbers)
                yield return number;
        }

        private static IEnumerator Logged(List<string> log, string name, int steps, int sleepMilliseconds = 0)
        {
            for (var step = 1; step <= steps; step++)
            {
                // A 20 ms sleep makes each step outlast the 5 ms budgets used below.
                Thread.Sleep(sleepMilliseconds);
                log.Add(name + step);
                yield return null;
            }
        }

        private static IEnumerator Forever()
        {
            while (true)
                yield return null;
        }

        /// <summary>
        /// The original writer is restored in finally, so an action that throws does not leave
        /// Console.Error redirected.
        /// </summary>
        private static string CaptureError(Action action)
        {
            var error = Console.Error;
            var writer = new StringWriter();
            Console.SetError(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(error);
            }
            return writer.ToString();
        }

        [Fact]
        public void EnumeratorHelpers()
        {
            var seen = new List<object>();
            var calls = new List<string>();

            Assert.Equal(5, 5.AsEnumerator().Last());
            // An enumerator with no items gives null.
            Assert.Null(Numbers().Last());

            Nested().Foreach(seen.Add);
            // The nested Numbers(2, 3) is walked in place, giving 1,2,3,4 rather than the
            // enumerator object.
            Assert.Equal(new object[] { 1, 2, 3, 4 }, seen);

            seen.Clear();
            ((IEnumerator)Nested()).Foreach(seen.Add);
            Assert.Equal(new object[] { 1, 2, 3, 4 }, seen);

            seen.Clear();
            // The appended sequence runs first, then the action, so "done" is added after 1 and 2.
            Numbers(1).Append(Numbers(2)).Append(() => seen.Add("done")).Foreach(seen.Add);
            Assert.Equal(new object[] { 1, 2, "done" }, seen);

            new Action(() => calls.Add("called")).ToEnumerator().Foreach();
            Assert.Equal(new[] { "called" }, calls);

            var reversed = new List<object>();
            Numbers(1, 2, 3).Reverse().Foreach(reversed.Add);
            Assert.Equal(new object[] { 3, 2, 1 }, reversed);
        }

        [Fact]
        public void NonGenericForeachThrowsAtTenThousandSteps()
        {
            // 9999 steps complete without error.
            Logged(new List<string>(), "s", 9999).Foreach();
            // An endless routine makes Foreach throw Exception instead of hanging.
            Assert.Throws<Exception>(() => Forever().Foreach());
        }

        [Fact]
        public void TimeBudgetedStepping()
        {
            var log = new List<string>();
            var routine = Logged(log, "s", 3, 20);

            // A single 20 ms step overruns the 5 ms budget, so the call returns after one step
            // with the routine unfinished.
            Assert.True(routine.MoveNextTime(0.005f));
            var calls = 1;
            // The call cap below 10 fails the test rather than looping if stepping never ends.
            while (routine.MoveNextTime(0.005f, out _))
                Assert.True(++calls < 10);
            Assert.Equal(new[] { "s1", "s2", "s3" }, log);

            log.Clear();
            var frames = Logged(log, "f", 3, 20).ForeachTime(0.005f);
            Assert.True(frames.MoveNext());
            while (frames.MoveNext()) { }
            Assert.Equal(new[] { "f1", "f2", "f3" }, log);
        }

        [Fact]
        public void SkipableInstructionIsSkippedOnlyWhenAsked()
        {
            var wait = new SkipableWait();
            // With skipping on, the wait is skipped and the routine ends on the first MoveNext.
            var routine = ((IEnumerator)Numbers(wait)).ForeachTime(1f, true);
            Assert.False(routine.MoveNext());
            Assert.True(wait.skipped);

            wait = new SkipableWait();
            // With skipping off, the wait is left alone, the routine reports it is still running,
            // and the remaining budget comes out at or below zero.
            Assert.True(((IEnumerator)Numbers(wait)).MoveNextTime(0.01f, false, out var remaining));
            Assert.False(wait.skipped);
            Assert.True(remaining <= 0);
        }

        [Fact]
        public void NestedRoutineFinishesFirst()
        {
            var log = new List<string>();
            // The appended action runs only after both inner steps, and the cap guards against a
            // loop that never ends.
            var routine = Logged(log, "inner", 2).Append(() => log.Add("outer"));

            var calls = 1;
            while (routine.MoveNextTime(0f))
                Assert.True(++calls < 10);

            Assert.Equal(new[] { "inner1", "inner2", "outer" }, log);
        }

        [Fact]
        public void ExceptionSafeStepping()
        {
            var operation = new AsyncOperation();
            // SafeMoveNext reports true while the operation is pending and false once isDone is
            // set.
            Assert.True(operation.SafeMoveNext());
            operation.isDone = true;
            Assert.False(operation.SafeMoveNext());

            var seen = new List<object>();
            // The exception is caught: items 1 and 2 are still delivered, Foreach returns
            // normally, and the exception text reaches Console.Error.
            var error = CaptureError(() => Throwing().SafeExceptionRoutine().Foreach(seen.Add));
            Assert.Equal(new object[] { 1, 2 }, seen);
            Assert.Contains("InvalidOperationException: broken", error);

            var pending = new AsyncOperation();
            // The pending operation nested two levels deep surfaces as Current. Once it is done,
            // the next step reaches 5.
            var waiting = ((IEnumerator)Numbers(Numbers(pending, 5))).SafeExceptionRoutine();
            Assert.True(waiting.MoveNext());
            Assert.Same(pending, waiting.Current);
            pending.isDone = true;
            Assert.True(waiting.MoveNext());
            Assert.Equal(5, waiting.Current);

            static IEnumerator Throwing()
            {
                yield return 1;
                yield return 2;
                throw new InvalidOperationException("broken");
            }
        }

        [Fact]
        public void SafeExceptionMoveNextWaitsOnAsyncOperationsAndLogsOtherInstructions()
        {
            var operation = new AsyncOperation();
            var log = new List<string>();
            var routine = ((IEnumerator)Numbers(operation)).Append(() => log.Add("after"));

            // Each call returns true while the operation is pending, and the appended action does
            // not run yet.
            Assert.True(routine.SafeExceptionMoveNext());
            Assert.True(routine.SafeExceptionMoveNext());
            Assert.Empty(log);
            operation.isDone = true;
            // Once the operation is done, the routine ends and the appended action has run.
            Assert.False(routine.SafeExceptionMoveNext());
            Assert.Equal(new[] { "after" }, log);

            var other = (IEnumerator)Numbers(new YieldInstruction());
            // A plain YieldInstruction is reported on Console.Error, and stepping still returns
            // true.
            var error = CaptureError(() => Assert.True(other.SafeExceptionMoveNext()));
            Assert.Contains("Native YieldInstruction", error);
        }
    }
}
