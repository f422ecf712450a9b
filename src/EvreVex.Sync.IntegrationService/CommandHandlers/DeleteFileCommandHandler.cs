/*
 * Deletes the file named by a DeleteFileCommand, and a file that does not exist counts as done.
 * When deletion throws, the handler re-sends the same command to itself thirty minutes later, and
 * keeps doing so until PollingExpiresOnUtc has passed.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using log4net;
using Nimbus;
using Nimbus.Handlers;
using Nimbus.PropertyInjection;
using EvreVex.Sync.Common.Logging;
using EvreVex.Sync.Messages.Commands;

namespace EvreVex.Sync.IntegrationService.CommandHandlers
{
    public class DeleteFileCommandHandler : IHandleCommand<DeleteFileCommand>,IRequireDateTime
    {
        private readonly ILog _log;
        private readonly IBus _bus;

        public DeleteFileCommandHandler(ILog log, IBus bus)
        {
            _log = log;
            _bus = bus;
        }
        public async Task Handle(DeleteFileCommand command)
        {
            _log.Handling(command);

            // Prevent infinite polling
            if (UtcNow != null && command.PollingExpiresOnUtc < UtcNow())
            {
                // Past the deadline the file stays on disk and only an error is logged.
                _log.ErrorFormat("Exceeded timeout waiting to clean up outdated gdb file from disk");
                return;
            }
            var filepath = command.FileLocation;
            try
            {
                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                    _log.Debug("Delete old replica");
                }
            }
            catch (Exception e)
            {
                _log.DebugFormat("Could not delete gdb file: " + filepath + ". Exception message: " + e.Message);
                // A failed delete, such as a file still held open elsewhere, is retried by sending
                // this same command again after thirty minutes.
                await _bus.SendAfter(command, TimeSpan.FromMinutes(30));
            }
        }

        /// <summary>
        /// Injected clock; when null, the deadline is not checked.
        /// </summary>
        public Func<DateTimeOffset> UtcNow { get; set; }

    }
}
