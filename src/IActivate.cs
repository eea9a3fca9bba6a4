/*
 * An element that can be switched on and off and exposes its run type, property view models, help,
 * locker property and name.
 */
namespace CalMAN_Workflow
{
    using Cal.CalIO;
    using System.Collections.ObjectModel;

    public interface IActivate : IRunTypeProvider
    {
        bool Active { get; }

        void Activate();

        void Deactivate();

        ReadOnlyObservableCollection<PropertiesControlVM> Properties { get; }

        IHelpContent Help { get; }

        ILockerProperty LockProp { get; }

        string ElementName { get; }
    }
}
