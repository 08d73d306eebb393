/*
 * A status entry: display text plus icon, with no behavior.
 */
namespace SylaRa.Core.Models
{
    public class PermanentStatusInfo
    {
        public string Text { get; set; }
        public string Icon { get; set; }
    }
}
