using System;

namespace CalBinding
{
    /// <summary>
    /// Static entry points for binding a dependency property of any SimpleDependencyObject.
    /// </summary>
    public static class BindingOperations
    {
        public static void SetBinding(SimpleDependencyObject target, SimpleDependencyProperty dp, Binding binding)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            target.SetBinding(dp, binding);
        }

        public static void ClearBinding(SimpleDependencyObject target, SimpleDependencyProperty dp)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            target.ClearBinding(dp);
        }
    }
}
