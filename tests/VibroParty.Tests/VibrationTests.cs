/*
 * Checks three vibration managers by feeding them stick input through HandleInput, and time
 * through Update for the pulsating one, then reading their MacroVibration and MicroVibration
 * levels. Each test builds a new manager, so no state carries over between tests.
 */
using System;
using Microsoft.Xna.Framework;
using VibroParty.Vibration;
using Xunit;

namespace VibroParty.Tests
{
    public class VibrationTests
    {
        [Fact]
        public void DirectScalesTheStickAndClamps()
        {
            DirectVibrationManager direct = new DirectVibrationManager();
            // A stick value of 0.9 must come out as exactly 1 for MacroVibration, so the result is
            // clamped to the 0 to 1 range.
            direct.HandleInput(0.9, -0.5);
            Assert.Equal(1, direct.MacroVibration);
            Assert.Equal(0.65, direct.MicroVibration, 6);
        }

        [Fact]
        public void ConstantStepsByTheStickAndHoldsWithin0And1()
        {
            ConstantVibrationManager constant = new ConstantVibrationManager();
            constant.HandleInput(1, -0.5);
            Assert.Equal(0.6, constant.MacroVibration, 6);
            Assert.Equal(0.45, constant.MicroVibration, 6);
            // Ten full pushes per axis go well past either end, so both levels must stop at the
            // bounds rather than overflow them.
            for (int i = 0; i < 10; i++) constant.HandleInput(1, -1);
            Assert.Equal(1, constant.MacroVibration);
            Assert.Equal(0, constant.MicroVibration);
            // A centred stick leaves the level where it was, so the constant manager holds its
            // last value instead of falling back.
            constant.HandleInput(0, 0);
            Assert.Equal(1, constant.MacroVibration);
        }

        [Fact]
        public void PulsatingRisesAndFallsWithTime()
        {
            PulsatingVibrationManager pulsating = new PulsatingVibrationManager();
            // Each Update advances 50 ms, so the twelve samples cover 600 ms of a single rise and
            // fall.
            GameTime step = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(50));
            double[] levels = new double[12];
            for (int i = 0; i < levels.Length; i++)
            {
                pulsating.Update(step);
                levels[i] = pulsating.MacroVibration;
            }
            // The level climbs from sample 0 through sample 4 and has dropped by sample 9 compared
            // with sample 5.
            Assert.True(levels[1] > levels[0] && levels[4] > levels[1]);
            Assert.True(levels[9] < levels[5]);
            Assert.All(levels, level => Assert.InRange(level, 0, pulsating.Strength));
        }

        [Fact]
        public void PulsatingStickSetsSpeedAndStrengthWithin0And1()
        {
            PulsatingVibrationManager slow = new PulsatingVibrationManager(), fast = new PulsatingVibrationManager();
            fast.HandleInput(1, 0);
            slow.HandleInput(-1, 0);
            GameTime step = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(50));
            slow.Update(step);
            fast.Update(step);
            Assert.True(fast.MacroVibration > slow.MacroVibration);

            PulsatingVibrationManager strong = new PulsatingVibrationManager();
            // Repeated full deflection drives Speed down to 0 and Strength up to 1, showing that
            // both are clamped.
            for (int i = 0; i < 10; i++) strong.HandleInput(-1, 1);
            Assert.Equal(0, strong.Speed);
            Assert.Equal(1, strong.Strength);
            for (int i = 0; i < 20; i++) strong.HandleInput(0, -1);
            Assert.Equal(0, strong.Strength);
            // With Strength at 0, the pulse must produce no vibration after an update.
            strong.Update(step);
            Assert.Equal(0, strong.MacroVibration);
        }
    }
}
