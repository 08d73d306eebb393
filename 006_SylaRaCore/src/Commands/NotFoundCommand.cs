/*
 * Placeholder for an unknown command identifier; it takes all behaviour from NullCommand and only
 * changes its log text to the class name and missing id.
 */
using SylaRa.Core.Extensions;
using SylaRa.Core.Logging;

namespace SylaRa.Core.Commands
{
    internal class NotFoundCommand : NullCommand
    {
        private readonly string _id;

        public NotFoundCommand(string id)
        {
            _id = id;
        }

        protected override string FormatCommand( object context) {
            var result = "{0}: {1}".FormatInvariant(
                GetType().Name,
                _id);
            return result;
        }
    }
}
