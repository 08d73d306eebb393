/*
 * Holds support contact details as two freely settable strings.
 */
namespace SylaRa.Core.ApplicationFrame {
    public class ApplicationInformation{
        public string SupportAddress { get; set;} 
        public string SupportEmail { get; set;} 
    }

}
