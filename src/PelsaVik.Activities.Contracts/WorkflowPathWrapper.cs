/*
 * Plain data holder pairing a base storage directory with a workflow path string.
 */
namespace PelsaVik.Activities.Contracts
{
    public class WorkflowPathWrapper
    {
        public string BaseStorageDirectory { get; set; }
        public string WorkflowPath { get; set; }
    }
}
