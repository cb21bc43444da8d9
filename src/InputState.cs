/*
 * Holds input state as five integer arrays, a button-type selection and a minutes/seconds timer,
 * and notifies listeners when any property is assigned. The arrays are shared by reference, so
 * writing one element changes state without any notification. Only assigning a whole new array
 * raises the event.
 */
using System.ComponentModel;

public class InputState : INotifyPropertyChanged
{
    /// <summary>
    /// Eight port slots, while the other four arrays have four each; an index outside these sizes
    /// throws, because nothing resizes them.
    /// </summary>
    private int[] _portStates = new int[8];
    private int[] _fullStates = new int[4];
    private int[] _miniStates = new int[4];
    private int[] _visorStates = new int[4];
    private int[] _trafficStates = new int[4];
    private int _selectedButtonType;
    private int _timerMinutes;
    private int _timerSeconds;

    public int[] PortStates
    {
        get => _portStates;
        set
        {
            _portStates = value;
            OnPropertyChanged();
        }
    }
    public int[] FullStates
    {
        get => _fullStates;
        set
        {
            _fullStates = value;
            OnPropertyChanged();
        }
    }
    public int[] MiniStates
    {
        get => _miniStates;
        set
        {
            _miniStates = value;
            OnPropertyChanged();
        }
    }
    public int[] VisorStates
    {
        get => _visorStates;
        set
        {
            _visorStates = value;
            OnPropertyChanged();
        }
    }
    public int[] TrafficStates
    {
        get => _trafficStates;
        set
        {
            _trafficStates = value;
            OnPropertyChanged();
        }
    }
    public int SelectedButtonType
    {
        get => _selectedButtonType;
        set
        {
            _selectedButtonType = value;
            OnPropertyChanged();
        }
    }
    public int TimerMinutes
    {
        get => _timerMinutes;
        set
        {
            _timerMinutes = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Minutes and seconds are stored separately and not range-checked, so a value such as 75
    /// seconds is kept as given.
    /// </summary>
    public int TimerSeconds
    {
        get => _timerSeconds;
        set
        {
            _timerSeconds = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Sets every property through its setter, so each array starts at zeros; these events reach no
    /// handler, since none can attach before construction ends.
    /// </summary>
    public InputState()
    {
        PortStates = new int[8];
        FullStates = new int[4];
        MiniStates = new int[4];
        VisorStates = new int[4];
        TrafficStates = new int[4];
        SelectedButtonType = 0;
        TimerMinutes = 0;
        TimerSeconds = 0;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Setters call this without a name, so the compiler passes the setter's property name.
    /// </summary>
    protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
