using System;
namespace SylaRa.Xmf.MainLib.Environment
{
    /// <summary>
    /// This is a common interface for all possible system checks performed
    /// at start-up. 
    /// </summary>
    public interface ISystemCheck
    {
        /// <summary>
        /// This function is called to make a specific sytem check and returns
        /// the corresponding result
        /// </summary>
        CheckState Check();

        /// <summary>
        /// This is a text containing the information on what is checked and 
        /// a guess why this failed. The text is usually used as message to be
        /// displayed next to the result.
        /// </summary>
        /// <value>The title text.</value>
        String TitleText { get; set; }
    }


}
