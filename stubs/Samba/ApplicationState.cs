// Stand-in for the POS host's application state (the host program is not rebuilt).
namespace Samba.Presentation.Services
{
    /// <summary>
    /// The parameters of the host's scale action.
    /// </summary>
    public interface IApplicationState
    {
        string ScaleDataValue { get; }

        string ScaleDataCRValue { get; }
    }

    /// <summary>
    /// Lets a module set the number pad's value.
    /// </summary>
    public interface IApplicationStateSetter
    {
        void SetNumberpadValue(string value);
    }

    /// <summary>
    /// The host's state: the scale action's parameters and the number pad's value.
    /// </summary>
    public class ApplicationState : IApplicationState, IApplicationStateSetter
    {
        public string ScaleDataValue { get; set; }

        public string ScaleDataCRValue { get; set; }

        public string NumberpadValue { get; private set; }

        public void SetNumberpadValue(string value)
        {
            NumberpadValue = value;
        }
    }
}
