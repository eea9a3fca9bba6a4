/*
 * Carries the new meter mode for a profile mode change. The value is fixed at construction.
 */
using System;

namespace CalMAN_Workflow
{
    public class ProfileModeChangedEventArgs : EventArgs
    {
        public CalAppPlatform.MeterMode NewMode { get; private set; }
        public ProfileModeChangedEventArgs(CalAppPlatform.MeterMode newMode)
        {
            NewMode =  newMode;
        }
    }
}
