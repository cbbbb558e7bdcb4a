/*
 * Converts a UTC time to QUAREVIA time atoms and back, expecting the same time, and expects a time
 * one second later to be 1000 atoms more, so one atom is one millisecond.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using Xunit;

namespace QUAREVIA.Tests
{
    public class TimeUtilitiesTests
    {
        [Fact]
        public void TimeAtomsRoundTripToTheMillisecond()
        {
            var time = new DateTime(2024, 3, 15, 14, 30, 5, 123, DateTimeKind.Utc);

            long atoms = TimeUtilities.ToQUAREVIATimeAtoms(time);

            Assert.Equal(time, TimeUtilities.FromQUAREVIATimeAtoms(atoms));
            Assert.Equal(atoms + 1000, TimeUtilities.ToQUAREVIATimeAtoms(time.AddSeconds(1)));
        }
    }
}
