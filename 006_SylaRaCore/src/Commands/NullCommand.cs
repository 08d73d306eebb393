/*
 * A command adding nothing to BaseCommand; NotFoundCommand derives from it.
 */
using SylaRa.Core.Logging;

namespace SylaRa.Core.Commands
{
    internal class NullCommand : BaseCommand
    {
        public NullCommand()
        {
        }
    }
}
