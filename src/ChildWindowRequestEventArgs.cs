/*
 * Event arguments that carry one ChildWindowRequestType, set in the constructor and readonly
 * afterwards.
 */
using System;

namespace CalMAN_Workflow
{
    public class ChildWindowRequestEventArgs : EventArgs
    {
        public readonly ChildWindowRequestType Request;
        public ChildWindowRequestEventArgs( ChildWindowRequestType request )
        {
            this.Request = request;
        }
    }
}
