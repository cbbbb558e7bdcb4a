/*
 * Round-trips market and metric messages through the bit serializer and checks that every field
 * comes back unchanged. Each test writes an object with a BitWriter, reads the bytes back through
 * a BitReader and compares the copy field by field, or by equality for the metric value. The same
 * value 5 is passed on both the write and the read side of each round trip.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.Data.Metrics;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Metrics;
using QUAREVIA.Market.Domain.Data.Quote;
using Xunit;

namespace QUAREVIA.Tests
{
    public class BitSerializationTests
    {
        [Fact]
        public void TradeRoundTripsThroughTheMessageFactory()
        {
            // Registers the market message types before the round trip; the test relies on this
            // for DeserializeObject to return a Trade.
            QUAREVIA.Market.Domain.Data.MessageRegistrator.RegisterMessages();
            // The 123 ms part of the time checks that the time keeps millisecond precision.
            var time = new DateTime(2024, 3, 15, 14, 30, 5, 123, DateTimeKind.Utc);
            // A negative price with a fractional part, -12.375, checks that both the sign and the
            // fraction survive.
            var trade = new Trade(time, 4711, -12.375, 300)
            {
                IsFast = true,
                ContributorId = 9,
                TradeId = 123456,
                SalesSubProperty = SalesSubProperty.Spread,
                CumulativeVolumeOfDay = 98765,
                ExchangeSequenceNumber = 3
            };

            IBitWriter writer = SerializationFactory.SerializeObject(5, SerializationFactory.NewSerializationObject(trade));
            ISerializationObject read = SerializationFactory.DeserializeObject(new BitReader(writer.Bytes));

            Assert.Equal(MessageType.Trade, read.MessageType);
            var copy = Assert.IsType<Trade>(read.SerializationData);
            Assert.Equal(time, copy.UtcDateTime);
            Assert.Equal(4711, copy.InstrumentId);
            Assert.Equal(-12.375, copy.Price);
            Assert.Equal(300UL, copy.Volume);
            Assert.True(copy.IsFast);
            Assert.Equal(9, copy.ContributorId);
            Assert.Equal(123456U, copy.TradeId);
            Assert.Equal(SalesSubProperty.Spread, copy.SalesSubProperty);
            Assert.Equal(98765UL, copy.CumulativeVolumeOfDay);
            Assert.Equal((ushort)3, copy.ExchangeSequenceNumber);
        }

        [Fact]
        public void CorrectionWithoutDataRoundTrips()
        {
            var time = new DateTime(2024, 3, 15, 14, 30, 5, DateTimeKind.Utc);
            var correction = new QPCorrection(time)
            {
                ExchangeSequenceNumber = 7,
                CorrectedQuoteTime = time.AddSeconds(-1),
                CorrectionOperationType = CorrectionOperationType.ExchangeDelete
            };

            // The reading constructor takes the same value 5 that Serialize was given.
            var copy = new QPCorrection(5, new BitReader(correction.Serialize(5).Bytes));

            Assert.Equal((ushort)7, copy.ExchangeSequenceNumber);
            Assert.Equal(time.AddSeconds(-1), copy.CorrectedQuoteTime);
            // No CorrectionData was set, so the copy must come back with null rather than an empty
            // object.
            Assert.Null(copy.CorrectionData);
            Assert.Equal(CorrectionOperationType.ExchangeDelete, copy.CorrectionOperationType);
        }

        [Fact]
        public void DeserializedClientMetricValueIsFoundInAHashSet()
        {
            var metric = new MetricValue(7, new DateTime(2024, 3, 15, 14, 30, 5, DateTimeKind.Utc));
            metric.SetValue(AggregatorType.ValueCurrent, 1.5);
            var value = new ClientMetricValue(3, metric);

            var copy = new ClientMetricValue(5, new BitReader(value.Serialize(5).Bytes));

            // The HashSet can find the copy only if Equals and GetHashCode of the deserialized
            // value match the original's.
            Assert.Contains(copy, new HashSet<ClientMetricValue> { value });
        }
    }
}
