/*
 * Event argument types: one carries a notification text, the other a list of selected row IDs.
 */
#nullable disable
using System;
using System.Collections.Generic;

namespace GasCommon.GLM
{
    public class NotifyEventArgs : EventArgs
    {
        public string NotificationMessage;
    }

    public class SelectionChangedEventArgs:EventArgs
    {
        public List<int> SelectedRowIDs;
    }
}
