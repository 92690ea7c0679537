/*
 * Checks the flag-enum helpers on a local ELayer whose members are the bits 0, 1, 2 and 4. It also
 * checks the int overloads of HasFlag, HasAnyFlag and SetFlag, and the bool-to-int conversions.
 * SFlagsOperation is tested as a stored operation plus mask that Compute applies to a value.
 */
using System;
using Rentetor.Tools.Extensions;
using Xunit;

namespace Rentetor.Tests
{
    [Flags]
    public enum ELayer
    {
        None = 0,
        Ground = 1,
        Water = 2,
        Air = 4
    }

    public class ExtensionsFlagsTests
    {
        [Fact]
        public void EnumListing()
        {
            var layers = ELayer.Ground | ELayer.Air;

            // Only members contained in the value are listed, with None always included since it
            // has no bits. Water is absent.
            Assert.Equal(new[] { ELayer.None, ELayer.Ground, ELayer.Air }, layers.GetValues());
            // Members in the exclusion array are left out; the names overload behaves the same
            // way.
            Assert.Equal(new[] { ELayer.Ground, ELayer.Air }, layers.GetValues(new[] { ELayer.None }));
            Assert.Equal(new[] { "None", "Ground", "Air" }, layers.GetNames());
            Assert.Equal(new[] { "Air" }, layers.GetNames(new[] { ELayer.None, ELayer.Ground }));
        }

        [Fact]
        public void EnumCycling()
        {
            // Cycle steps to the neighbouring declared member: Ground forward is Water and Ground
            // backward is None.
            Assert.Equal(ELayer.Water, ELayer.Ground.Cycle(true));
            Assert.Equal(ELayer.None, ELayer.Ground.Cycle(false));
            // The given member is skipped. Forward from Ground skips Water and lands on Air, and
            // backward skips None and wraps to Air.
            Assert.Equal(ELayer.Air, ELayer.Ground.Cycle(true, ELayer.Water));
            Assert.Equal(ELayer.Air, ELayer.Ground.Cycle(false, ELayer.None));
        }

        [Fact]
        public void CycleWrapsAtBothEnds()
        {
            // Forward from the last member wraps to None, and backward from None wraps to Air.
            Assert.Equal(ELayer.None, ELayer.Air.Cycle(true));
            Assert.Equal(ELayer.Air, ELayer.None.Cycle(false));
        }

        [Fact]
        public void FlagEditing()
        {
            Assert.Equal(ELayer.Ground | ELayer.Water, ELayer.Ground.AddFlag(ELayer.Water));
            // Adding a bit that is already set changes nothing.
            Assert.Equal(ELayer.Ground | ELayer.Water, ELayer.Ground.AddFlag(ELayer.Ground | ELayer.Water));
            Assert.Equal(ELayer.Air, (ELayer.Ground | ELayer.Air).RemoveFlag(ELayer.Ground));
            Assert.Equal(ELayer.Ground | ELayer.Air, ELayer.Ground.SetFlag(ELayer.Air, true));
            Assert.Equal(ELayer.None, ELayer.Ground.SetFlag(ELayer.Ground, false));
            Assert.Equal(ELayer.Ground | ELayer.Air, ELayer.Ground.SetFlag(ELayer.Air, EFlagsOperation.Add));
            Assert.Equal(ELayer.None, ELayer.Ground.SetFlag(ELayer.Ground, EFlagsOperation.Remove));
            // No leaves the value unchanged.
            Assert.Equal(ELayer.Ground, ELayer.Ground.SetFlag(ELayer.Air, EFlagsOperation.No));
            Assert.Equal(ELayer.Ground | ELayer.Water, ELayer.Ground.ToggleFlag(ELayer.Water));
            Assert.Equal(ELayer.None, ELayer.Ground.ToggleFlag(ELayer.Ground));
            Assert.Equal(1, ELayer.Air.HasFlagToInt(ELayer.Air));
            Assert.Equal(0, ELayer.Air.HasFlagToInt(ELayer.Water));
            // HasAnyFlag is true when a single bit overlaps; Air is shared here.
            Assert.True((ELayer.Ground | ELayer.Air).HasAnyFlag(ELayer.Air | ELayer.Water));
            Assert.False(ELayer.Ground.HasAnyFlag(ELayer.Air | ELayer.Water));
            // Water (2) plus Air (4) gives 6.
            Assert.Equal(6, (ELayer.Water | ELayer.Air).ToInt());
            Assert.Equal(1, true.ToInt());
            Assert.Equal(0, false.ToInt());
            Assert.Equal(1, true.ToSign());
            Assert.Equal(-1, false.ToSign());

            // 6 is 110 in binary, so it contains 2. It lacks bit 1 of 3 (011), which makes HasFlag
            // false, but bit 2 is shared, so HasAnyFlag is true.
            Assert.True(6.HasFlag(2));
            Assert.False(6.HasFlag(3));
            Assert.True(6.HasAnyFlag(3));
            Assert.False(6.HasAnyFlag(1));
            // 6 | 1 = 7, and 6 with 3's bits cleared is 4.
            Assert.Equal(7, 6.SetFlag(1, true));
            Assert.Equal(4, 6.SetFlag(3, false));
        }

        [Fact]
        public void SetOperationReplacesTheValue()
        {
            // Set discards the current bits and returns the mask itself.
            Assert.Equal(ELayer.Air, (ELayer.Ground | ELayer.Water).SetFlag(ELayer.Air, EFlagsOperation.Set));
        }

        [Fact]
        public void StoredFlagOperation()
        {
            // Compute applies the stored operation with its mask, so Add turns Ground into
            // Ground|Water.
            var operation = new SFlagsOperation<ELayer> { operation = EFlagsOperation.Add, mask = ELayer.Water };

            Assert.Equal(ELayer.Ground | ELayer.Water, operation.Compute(ELayer.Ground));
            Assert.False(operation.Nothing);
            // The implicit bool conversion is true when the operation is not Nothing. The explicit
            // casts return the stored operation and mask.
            Assert.True(operation);
            Assert.Equal(EFlagsOperation.Add, (EFlagsOperation)operation);
            Assert.Equal(ELayer.Water, (ELayer)operation);

            // Leaving operation at its default makes Nothing true and Compute return its input
            // unchanged.
            var nothing = new SFlagsOperation<ELayer> { mask = ELayer.Water };
            Assert.True(nothing.Nothing);
            Assert.False(nothing);
            Assert.Equal(ELayer.Ground, nothing.Compute(ELayer.Ground));
        }
    }
}
