/*
 * Bus event contract exposing a read-only entity id and a settable message id.
 */
using Nimbus.MessageContracts;

namespace PelsaVik.Activities.Contracts
{
    public interface IWorkflowEvent : IBusEvent
    {
        string EntityId { get; }
        string MessageId { get; set; }
    }
}
