using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Cal.CalIO
{
    // JSON contracts for measurement data: leaves out back references (owning data set, data, options, context)
    // and delegates, so a CalData is written as its data sets and points; a context is written as its name and data,
    // without the hardware every context shares.
    public class CalIO_JSONContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            var type = property.PropertyType;
            bool ofContext = typeof(CalContext).IsAssignableFrom(member.DeclaringType);
            if (typeof(IOptions).IsAssignableFrom(type) || (typeof(CalData).IsAssignableFrom(type) && typeof(CalDataSet).IsAssignableFrom(member.DeclaringType))
                || (ofContext && (type == typeof(object) || typeof(ContextHardwareResponse).IsAssignableFrom(type))) || typeof(CalContext).IsAssignableFrom(type)
                || typeof(Delegate).IsAssignableFrom(type) || (typeof(CalDataSet).IsAssignableFrom(type) && member.Name == nameof(MeasureDataPoint.Owner))
                || member.Name == nameof(MeasureDataPoint.SpectralData) || IsDerivedView(member, type))
            {
                property.ShouldSerialize = o => false;
            }
            return property;
        }

        // A data set is written as its points and plain values, a CalData as its named data sets: the views computed from
        // the points (filtered, per-colour and per-cell point lists, composites, gamut volumes) and the list of all sets repeat them.
        private static bool IsDerivedView(MemberInfo member, Type type)
        {
            if (typeof(CalData).IsAssignableFrom(member.DeclaringType))
                return member.Name == nameof(CalData.DataSets);
            return typeof(CalDataSet).IsAssignableFrom(member.DeclaringType) && member.Name != nameof(CalDataSet.Measurements)
                && (typeof(IEnumerable<MeasureDataPoint>).IsAssignableFrom(type) || typeof(IEnumerable<MeasureCollection>).IsAssignableFrom(type)
                    || typeof(CompositeData).IsAssignableFrom(type) || typeof(ColorSpace.GamutVolume).IsAssignableFrom(type)
                    || typeof(IEnumerable<GamutRingVolume>).IsAssignableFrom(type));
        }
    }
}
