using System;

namespace JalbeNex
{
    /// <summary>
    /// A page whose checkboxes MainWindow listens to, one event per checkbox group.
    /// </summary>
    public interface ICheckableControl
    {
        event Action<PortCheckBoxItem> PortCheckChanged;
        event Action<PortCheckBoxItem> FullCheckChanged;
        event Action<PortCheckBoxItem> MiniCheckChanged;
        event Action<PortCheckBoxItem> VisorCheckChanged;
        event Action<PortCheckBoxItem> TrafficCheckChanged;
    }
}
