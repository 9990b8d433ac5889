/*
 * Event arguments wrapping one untyped payload, set at construction and read back through GetInfo.
 */
using System;

namespace DALSAFEN.Shared.Mobile.Framework.Common.ViewModels
{
    public class ViewModelEventArgs : EventArgs
    {
        private object EventInfo;
        public ViewModelEventArgs(object data)
        {
            EventInfo = data;
        }

        public object GetInfo()
        {
            return EventInfo;
        }
    }
}
