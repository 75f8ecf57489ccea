namespace GarroTia.RemotingSharedLib.Business
{
    /// <summary>
    /// Manual items are chosen by the user. Auto items come from analysing the machine.
    /// </summary>
    public enum SelectionAnalysisMode
    {
        Manual,//Selected By User
        Auto//Selected when Analyse of the Machine
    }
}
