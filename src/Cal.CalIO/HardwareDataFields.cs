using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CalMAN_Workflow;

namespace Cal.CalIO
{
    // The data fields (CalMAN_Workflow.ICalDataSourceProvider) of a hardware object: its public readable plain properties and,
    // one level down, those of the objects it holds (device, init settings), shown read only and live; with prefixNested the
    // nested names carry their holder's name ("MeterResponse.DisplayName"), listed also while the holder has none (no value then).
    // One value is kept per field while its owner stays.
    internal class HardwareDataFields
    {
        readonly object owner;
        readonly bool prefixNested;
        readonly Dictionary<string, KeyValuePair<object, FieldValueBase>> values = new Dictionary<string, KeyValuePair<object, FieldValueBase>>();

        public HardwareDataFields(object owner, bool prefixNested)
        {
            this.owner = owner;
            this.prefixNested = prefixNested;
        }

        public string[] PropertyNames
        {
            get { return Fields().Select(f => f.Key).ToArray(); }
        }

        public IFieldValue GetPropertyValue(string propertyName)
        {
            var field = Fields().FirstOrDefault(f => f.Key == propertyName);
            lock (values)
            {
                KeyValuePair<object, FieldValueBase> kept;
                if (values.TryGetValue(propertyName ?? "", out kept))
                {
                    if (field.Key != null && kept.Key == field.Value.Key)
                    {
                        return kept.Value;
                    }
                    kept.Value.Dispose();
                    values.Remove(propertyName);
                }
                if (field.Value.Key == null) // no such field, or no device holding it
                {
                    return null;
                }
                var value = Create(field.Value.Key, field.Value.Value);
                values[propertyName] = new KeyValuePair<object, FieldValueBase>(field.Value.Key, value);
                return value;
            }
        }

        // Field name -> (object holding it, property), owner's own first; the first of a name wins.
        IEnumerable<KeyValuePair<string, KeyValuePair<object, PropertyInfo>>> Fields()
        {
            var seen = new HashSet<string>();
            foreach (var prop in Readable(owner).Where(p => IsPlain(p.PropertyType)))
            {
                if (seen.Add(prop.Name))
                {
                    yield return Field(prop.Name, owner, prop);
                }
            }
            foreach (var holder in Readable(owner).Where(p => IsNested(p.PropertyType)))
            {
                object nested;
                try
                {
                    nested = holder.GetValue(owner);
                }
                catch (TargetInvocationException)
                {
                    continue;
                }
                foreach (var prop in Readable(nested, holder.PropertyType).Where(p => IsPlain(p.PropertyType)))
                {
                    string name = prefixNested ? holder.Name + "." + prop.Name : prop.Name;
                    if (seen.Add(name))
                    {
                        yield return Field(name, nested, prop);
                    }
                }
            }
        }

        static KeyValuePair<string, KeyValuePair<object, PropertyInfo>> Field(string name, object holder, PropertyInfo prop)
        {
            return new KeyValuePair<string, KeyValuePair<object, PropertyInfo>>(name, new KeyValuePair<object, PropertyInfo>(holder, prop));
        }

        // The properties of o, else (none there: no device) those an object of the type has.
        static IEnumerable<PropertyInfo> Readable(object o, Type type = null)
        {
            type = o?.GetType() ?? type;
            return type == null ? Enumerable.Empty<PropertyInfo>() : type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetGetMethod() != null && p.GetIndexParameters().Length == 0).OrderBy(p => p.Name);
        }

        static bool IsPlain(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(Version) || type == typeof(Guid);
        }

        static bool IsNested(Type type)
        {
            return type.IsClass && !IsPlain(type) && !typeof(IEnumerable).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type);
        }

        static FieldValueBase Create(object holder, PropertyInfo prop)
        {
            var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
            if (type == typeof(bool))
            {
                return new BoundBoolFieldValue(holder, prop, true);
            }
            if ((type.IsPrimitive && type != typeof(char)) || type == typeof(decimal))
            {
                return new BoundDoubleFieldValue(holder, prop, true);
            }
            return new BoundStringFieldValue(holder, prop, true);
        }
    }
}
