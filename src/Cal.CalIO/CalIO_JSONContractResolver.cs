using System;
using System.ComponentModel;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Cal.CalIO
{
    // JSON contracts for measurement data: leaves out back references (owning data set, data, options, context)
    // and delegates, so a CalData is written as its data sets and points.
    public class CalIO_JSONContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            var type = property.PropertyType;
            if (typeof(IOptions).IsAssignableFrom(type) || typeof(CalData).IsAssignableFrom(type) || typeof(CalContext).IsAssignableFrom(type)
                || typeof(Delegate).IsAssignableFrom(type) || (typeof(CalDataSet).IsAssignableFrom(type) && member.Name == nameof(MeasureDataPoint.Owner))
                || member.Name == nameof(MeasureDataPoint.SpectralData))
            {
                property.ShouldSerialize = o => false;
            }
            return property;
        }
    }
}
