/*
 * Checks that the Sending log extension renders a command as its type name followed by its JSON.
 * The Jwt value is masked as "..." while other fields, such as FileLocation, stay readable.
 */
using System;
using EvreVex.Sync.Common.Logging;
using EvreVex.Sync.Messages.Commands;
using log4net;
using log4net.Appender;
using log4net.Config;
using Xunit;

namespace EvreVex.Sync.Tests.Common
{
    public class LogExtensionsTests
    {
        [Fact]
        public void Logged_messages_hide_the_jwt()
        {
            var appender = new MemoryAppender();
            // A repository under a random name keeps this MemoryAppender apart from any other log
            // configuration, so GetEvents()[0] is the Sending call's event.
            var repository = LogManager.CreateRepository(Guid.NewGuid().ToString());
            BasicConfigurator.Configure(repository, appender);
            var log = LogManager.GetLogger(repository.Name, "test");

            log.Sending(new DeleteFileCommand { Jwt = "secret.jwt.token", FileLocation = "/srv/old.geodatabase" });

            var message = appender.GetEvents()[0].RenderedMessage;
            Assert.StartsWith("Sending command: DeleteFileCommand=", message);
            Assert.Contains("\"Jwt\": \"...\"", message);
            Assert.Contains("/srv/old.geodatabase", message);
            // No part of the token may leak, not even its first segment.
            Assert.DoesNotContain("secret", message);
        }
    }
}
