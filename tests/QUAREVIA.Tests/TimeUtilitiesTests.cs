/*
 * Checks two utility types: conversion between DateTime and time atoms, and SynchronizedDelegates'
 * per-key subscriber count after a key's list has been emptied.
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
            // One second later gives 1000 more atoms, so one atom is one millisecond here.
            Assert.Equal(atoms + 1000, TimeUtilities.ToQUAREVIATimeAtoms(time.AddSeconds(1)));
        }

        [Fact]
        public void SynchronizedDelegatesTakeASubscriberBackAfterBothOnOneKeyWereRemoved()
        {
            var delegates = new SynchronizedDelegates();
            var key = new object();
            EventHandler first = (sender, e) => { };
            EventHandler second = (sender, e) => { };
            delegates.Add(key, null, first);
            delegates.Add(key, null, second);
            // Both handlers on the key are removed, which empties its list.
            delegates.Remove(key, first);
            delegates.Remove(key, second);

            delegates.Add(key, null, first);

            // After its list was emptied, the key takes the subscriber again, and the count is
            // just that one.
            Assert.Equal(1, delegates.Count(key));
        }
    }
}
