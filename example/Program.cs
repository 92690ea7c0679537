/*
 * Runs a console walk-through of the extension helpers, printing one result per step. It covers
 * reflection over a small Unit hierarchy, editing and cycling an ELayer flag value, sequence
 * helpers, cloning a serializable Save, and frame-based interpolation. It then steps a three-step
 * routine under a zero time budget and disposes a reader. Time.deltaTime is assigned before
 * LerpDuration because that call's output depends on the frame length.
 */
using System;
using System.Collections;
using System.IO;
using Rentetor.Extensions.Reflection;
using Rentetor.Tools.Extensions;
using UnityEngine;

namespace Example
{
    [Flags]
    public enum ELayer
    {
        None = 0,
        Ground = 1,
        Water = 2,
        Air = 4
    }

    public abstract class Unit { }
    public class Soldier : Unit { }
    public class Archer : Unit { }

    [Serializable]
    public class Save
    {
        public string name;
        public int[] scores;
    }

    public static class Program
    {
        private static IEnumerator Routine()
        {
            for (var step = 1; step <= 3; step++)
            {
                Console.WriteLine($"  routine step {step}");
                yield return null;
            }
        }

        public static void Main()
        {
            // Abstract Unit is left out, so only Soldier and Archer are printed; the listing does
            // not fix their order.
            Console.WriteLine("Concrete units: " + typeof(Unit).GetAllConcreteTypes().Select(type => type.Name).Join(", "));
            // Unit is printed, the nearest type that both Soldier and Archer derive from.
            Console.WriteLine("Base type of a soldier and an archer: " + new Unit[] { new Soldier(), new Archer() }.GetBaseType().Name);

            // Ground|Water minus Ground leaves Water.
            var layer = ELayer.Ground.AddFlag(ELayer.Water).RemoveFlag(ELayer.Ground);
            // Cycle moves to the neighbouring declared member and wraps at the ends. Ground
            // forward gives Water, and None backward gives Air.
            Console.WriteLine($"Ground + Water - Ground: {layer}; after Ground: {ELayer.Ground.Cycle(true)}; before None: {ELayer.None.Cycle(false)}");

            // The first occurrence of each value keeps its place, giving 3,1,2.
            Console.WriteLine("Distinct of 3,1,3,2,1: " + new[] { 3, 1, 3, 2, 1 }.Distinct().Join(","));

            var save = new Save { name = "hero", scores = new[] { 10, 20 } };
            // The clone is a separate object holding equal field values, so the line below prints
            // False for the reference check.
            var copy = save.Clone();
            Console.WriteLine($"Clone: {copy.name} {copy.scores.Join(",")}, same object: {ReferenceEquals(save, copy)}");

            // With 0.25 s frames, a one-second duration splits into 0, 0.25, 0.5 and 0.75, and
            // true adds the final 1.
            Time.deltaTime = 0.25f;
            Console.WriteLine("LerpDuration(1) at 0.25 s a frame: " + 1f.LerpDuration(true).Join(" "));

            Console.WriteLine("Routine stepped with MoveNextTime(0):");
            var routine = Routine();
            // The count starts at 1 so the final call that returns false is counted along with
            // every call that returned true.
            var calls = 1;
            while (routine.MoveNextTime(0f))
            {
                calls++;
            }
            Console.WriteLine($"  finished after {calls} calls");

            // TryDispose disposes the reader and hands back null, and the next line confirms null
            // is the default.
            var reader = new StringReader("text").TryDispose();
            Console.WriteLine($"TryDispose gives null: {reader.IsDefault()}");
        }
    }
}
