namespace GarraLia.RemotingSharedLib.Business
{
    /// <summary>
    /// Action context that is a single value (UserActionSerializer writes it as the Value
    /// property).
    /// </summary>
    public class OutputVariableContext<T>
    {
        public OutputVariableContext(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
