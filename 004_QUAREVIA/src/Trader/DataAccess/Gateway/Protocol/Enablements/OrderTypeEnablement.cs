/*
 * Records which order durations and modifiers may be combined, keeping two mirrored maps. One maps
 * each duration to a bitmask of allowed modifiers, and the other maps each modifier to a bitmask
 * of allowed durations. AddEnablement writes both maps, so they stay in step. IsSupported reads
 * the duration map, the modifier queries read the modifier map, and Combine replays another
 * instance's duration map through AddEnablement.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.Core.Utility;
namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements
{
    /// <summary>
    /// OrderTypeEnablement class description
    /// </summary>
    public sealed class OrderTypeEnablement
    {
        /// <summary>
        /// Keys and values are boxed enum values; the indexer returns null for a missing key, which
        /// the lookups below rely on.
        /// </summary>
        readonly HybridDictionary _modifiersByDurations = new HybridDictionary();
        readonly HybridDictionary _durationsByModifiers = new HybridDictionary();

        /// <summary>
        /// An instance built this way holds no entries, so TradingSupported is false until
        /// AddEnablement is called.
        /// </summary>
        public OrderTypeEnablement() { }

        public OrderTypeEnablement(bool allowEverything)
        {
            // When allowEverything is set, every duration gets the OR of all modifiers and every
            // modifier gets the OR of all durations.
            if (allowEverything)
            {
                // Construct list of all allowed modifiers
                var allowedModifiers = EnablementsOrderModifier.WITHOUTINSTRUCTIONS;

                foreach (EnablementsOrderModifier modifier in EnumHelper<EnablementsOrderModifier>.Values)
                {
                    allowedModifiers |= modifier;
                }

                // Construct list of all allowed durations

                // Start with NONE, not 0, for consistency in case this enum is ever changed
                // to have member with value of 0.
                var dur = EnablementsOrderDuration.NONE;

                foreach (EnablementsOrderDuration duration in EnumHelper<EnablementsOrderDuration>.Values)
                {
                    dur |= duration;
                    _modifiersByDurations.Add(duration, allowedModifiers);
                }

                foreach (EnablementsOrderModifier modifier in EnumHelper<EnablementsOrderModifier>.Values)
                {
                    _durationsByModifiers.Add(modifier, dur);
                }
            }
        }

        public bool TradingSupported
        {
            get
            {
                // True as soon as any duration has an entry, even if its modifier mask is empty.
                return _modifiersByDurations.Count > 0;
            }
        }

        public bool IsSupported(EnablementsOrderDuration duration, EnablementsOrderModifier modifier)
        {
            var val = _modifiersByDurations[duration];

            // Every bit of the requested modifier must be present. With a stored mask of 0b0110,
            // modifier 0b0010 passes and 0b0011 fails. An unknown duration gives false.
            return (val != null) && ((EnablementsOrderModifier)val & modifier) == modifier;
        }

        public EnablementsOrderDuration GetDurationsBitMapForModifier(EnablementsOrderModifier modifier)
        {
            // A modifier never added reports NONE rather than throwing on the cast of a null
            // value.
            if (!_durationsByModifiers.Contains(modifier))
                return EnablementsOrderDuration.NONE;

            var val = (EnablementsOrderDuration)_durationsByModifiers[modifier];

            return val;
        }

        public bool HasDurationsBitMapForModifier(EnablementsOrderModifier modifier)
        {
            // True only when the modifier has an entry whose duration bitmap is not NONE.
            return (_durationsByModifiers.Contains(modifier)) && ((EnablementsOrderDuration)_durationsByModifiers[modifier] != EnablementsOrderDuration.NONE);
        }

        public void AddEnablement(EnablementsOrderDuration durationSet, EnablementsOrderModifier modifierSet)
        {
            // Both maps are updated from the same sets so that the lookups in either direction
            // agree.
            fillModifiersByDurationDictionary(durationSet, modifierSet);
            fillDurationsByModifierDictionary(durationSet, modifierSet);
        }

        private void fillDurationsByModifierDictionary(EnablementsOrderDuration durationSet, EnablementsOrderModifier modifierSet)
        {
            // Fill the _durationsByModifiers dict.
            foreach (EnablementsOrderModifier modifier in EnumHelper<EnablementsOrderModifier>.Values)
            {
                // A modifier matches only if all its bits are in modifierSet; an enum member with
                // value zero would match every set.
                if ((modifierSet & modifier) == modifier)
                {
                    var val = _durationsByModifiers[modifier];
                    if (val != null)
                    {
                        // Existing durations are kept and the new ones are OR-ed in, so
                        // enablements only accumulate.
                        _durationsByModifiers[modifier] = (EnablementsOrderDuration)val | durationSet;
                    }
                    else
                    {
                        _durationsByModifiers.Add(modifier, durationSet);
                    }
                }
            }
        }

        private void fillModifiersByDurationDictionary(EnablementsOrderDuration durationSet, EnablementsOrderModifier modifierSet)
        {
            // Fill the _modifiersByDurations dict.
            foreach (EnablementsOrderDuration duration in EnumHelper<EnablementsOrderDuration>.Values)
            {
                // Zero is skipped, and each enum member whose bits all lie in durationSet gets
                // modifierSet OR-ed into its mask.
                if (duration != 0 && (durationSet & duration) == duration)
                {
                    var val = _modifiersByDurations[duration];
                    if (val != null)
                    {
                        _modifiersByDurations[duration] = ((EnablementsOrderModifier)val | modifierSet);
                    }
                    else
                    {
                        _modifiersByDurations.Add(duration, modifierSet);
                    }

                    // The loop stops once it reaches the member equal to the whole durationSet.
                    // Members listed after it are therefore not visited even when they are
                    // subsets.
                    if (durationSet == duration)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The other instance's modifier map is not copied; it is rebuilt here from that instance's
        /// duration entries through AddEnablement.
        /// </summary>
        public void Combine(OrderTypeEnablement enablement)
        {
            if (enablement != null)
            {
                foreach (DictionaryEntry entry in enablement._modifiersByDurations)
                {
                    AddEnablement((EnablementsOrderDuration)entry.Key, (EnablementsOrderModifier)entry.Value);
                }
            }
        }

        public void CombineWithFilter(OrderTypeEnablement enablement, EnablementsOrderDuration durations)
        {
            if (enablement != null)
            {
                foreach (DictionaryEntry entry in enablement._modifiersByDurations)
                {
                    // OR-ing then XOR-ing with durations clears the filter bits from the key. For
                    // example, a key of 0b0101 filtered by 0b0100 gives 0b0001, and entries left
                    // at zero are skipped.
                    var enablementOrderDuration = ((EnablementsOrderDuration)entry.Key | durations) ^ durations;
                    if (enablementOrderDuration != 0)
                    {
                        AddEnablement(enablementOrderDuration, (EnablementsOrderModifier)entry.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the modifier-keyed map: each entry prints a comma and its value (the duration
        /// bitmap) in hex, then a dot and its key in hex when the key is non-zero. For example, key
        /// 0x2 with value 0x14 gives ",14.2".
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (DictionaryEntry entry in _durationsByModifiers)
            {
                var duration = (int)entry.Key;
                var modifier = (int)entry.Value;

                sb.Append(",");
                sb.Append(modifier.ToString("X"));

                if (duration != 0)
                {
                    sb.Append(".");
                    sb.Append(duration.ToString("X"));
                }
            }
            return sb.ToString();
        }
    }
}
