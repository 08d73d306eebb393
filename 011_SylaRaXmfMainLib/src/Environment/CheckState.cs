namespace SylaRa.Xmf.MainLib.Environment
{
    /// <summary>
    /// This is an enum listing all possible states of check that can be 
    /// performed upon start-up to ensure that all necessary software and
    /// hardware is available to us.  
    /// </summary>
    public enum CheckState
    {
        /// <summary>
        /// Listed from no result through increasing severity up to Critical.
        /// </summary>
        Unknown,
        Good,
        Info,
        Warning,
        Error,
        Critical
    }



}
