using System.Collections.Generic;
using System.Linq;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Data source for any provider: the names an ICalDataSourceProvider lists, else the provider's own
    /// plain properties (and those of its nested objects), found by reflection.
    /// </summary>
    public class GenericCalDataSource : BaseCalDataSource
    {
        protected override IList<KeyValuePair<string, string>> ListPropertyNames(object provider)
        {
            if (provider is ICalDataSourceProvider listed)
            {
                return (listed.PropertyNames ?? new string[0]).Select(name => new KeyValuePair<string, string>(name, name)).ToList();
            }
            var names = new List<KeyValuePair<string, string>>();
            AddReflectedFields(names, provider, "", true, CalAppPlatform.Localizer.LOC);
            return names;
        }
    }
}
