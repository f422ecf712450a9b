/*
 * Implementations turn an exception into a failed event that carries their StorageId and Jwt.
 */
using System;
using Nimbus.MessageContracts;

namespace EvreVex.Sync.Messages.Interfaces
{
    public interface ISupportsFailurePublication
    {
        IBusEvent CreateFailureEvent(Exception e);
    }
}
