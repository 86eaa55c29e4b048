using System;

namespace ALService.Entities.ALInfos
{
    /// <summary>
    /// Carries the new state when a monitored object changes.
    /// </summary>
    public class StateChangedEventArgs : EventArgs
    {
        public ALObjData NewState { get; set; }
    }
}
