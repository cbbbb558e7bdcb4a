/*
 * Price display scales in three numbered groups: powers of ten 0 to 15, powers of two 101 to 110,
 * and fractions of 32nds and 64ths 201 to 205.
 */
namespace QUAREVIA.Market.Domain.Data
{
    public enum DisplayScale
    {
        TenMinusZero = 0,
        TenMinusOne = 1,
        TenMinusTwo = 2,
        TenMinusThree = 3,
        TenMinusFour = 4,
        TenMinusFive = 5,
        TenMinusSix = 6,
        TenMinusSeven = 7,
        TenMinusEight = 8,
        TenMinusNine = 9,
        TenMinusTen = 10,
        TenMinusEleven = 11,
        TenMinusTwelve = 12,
        TenMinusThirteen = 13,
        TenMinusFourteen = 14,
        TenMinusFifteen = 15,
        /// <summary>
        /// In the first two groups, the value minus the group base (0 or 100) equals the number in
        /// the name: TenMinusTwo is 2, and TwoMinusThree is 103. Comparing against 100 and 200
        /// tells the groups apart.
        /// </summary>
        TwoMinusOne = 101,
        TwoMinusTwo = 102,
        TwoMinusThree = 103,
        TwoMinusFour = 104,
        TwoMinusFive = 105,
        TwoMinusSix = 106,
        TwoMinusSeven = 107,
        TwoMinusEight = 108,
        TwoMinusNine = 109,
        TwoMinusTen = 110,
        HalfThirtySeconds = 201,
        QuarterThirtySeconds = 202,
        EighthThirtySeconds = 203,
        HalfSixtyFourths = 204,
        QuarterSixtyFourths = 205
    }
}
