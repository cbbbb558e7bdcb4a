/*
 * Internal three-member enum: Stop is 0, Target 1, TrailStop 2.
 */
namespace VeltaLia.Strategy
{
	internal enum StopTargetType
	{
		Stop = 0,
		Target,
		TrailStop
	}
	
}
