using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Cal.CalIO
{
    // Options of a layout, tab or tool: follow the parent until a settable option is set here; isolated options
    // (the levels) are copied at creation and no longer follow. Other options are set on the parent.
    public class ChildOptions : BaseOptions, IOptionParent
    {
        private readonly HashSet<string> _Settable;

        public ChildOptions(BaseOptions parent, string name, IEnumerable<PropertyInfo> settableOptions, IEnumerable<PropertyInfo> isolateLevelsOptions)
            : base(parent, name)
        {
            var isolated = (isolateLevelsOptions ?? Enumerable.Empty<PropertyInfo>()).Select(p => p.Name).ToList();
            _Settable = new HashSet<string>((settableOptions ?? Enumerable.Empty<PropertyInfo>()).Select(p => p.Name).Concat(isolated));
            foreach (var prop in isolated)
            {
                var value = typeof(BaseOptions).GetProperty(prop).GetValue(parent);
                if (prop == nameof(GamutBit))
                {
                    LocalValues[nameof(GamutLevel)] = parent.GamutLevel;
                }
                else if (typeof(BaseOptions).GetProperty(prop).CanWrite)
                {
                    LocalValues[prop] = value;
                }
            }
            parent.PropertyChanged += Parent_PropertyChanged;
        }

        public IOptionParent GetChildOptions(string name, IEnumerable<PropertyInfo> settableOptions, IEnumerable<PropertyInfo> isolateLevelsOptions)
        {
            return new ChildOptions(this, name, settableOptions, isolateLevelsOptions);
        }

        protected override bool HoldsLocally(string name)
        {
            return _Settable.Contains(name) || (name == nameof(GamutLevel) && _Settable.Contains(nameof(GamutBit)));
        }

        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ParentOptionChanged(e.PropertyName);
        }

        public void Dispose()
        {
            Parent.PropertyChanged -= Parent_PropertyChanged;
        }
    }
}
