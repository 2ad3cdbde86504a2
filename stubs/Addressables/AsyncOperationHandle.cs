// Stand-in for Unity's ResourceManagement AsyncOperationHandle<T>: an already finished load.
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    public struct AsyncOperationHandle<TObject>
    {
        private readonly TObject _result;

        public AsyncOperationHandle(TObject result)
        {
            _result = result;
        }

        public TObject Result => _result;

        public bool IsDone => true;

        public AsyncOperationStatus Status => _result != null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;

        public TObject WaitForCompletion()
        {
            return _result;
        }
    }
}
