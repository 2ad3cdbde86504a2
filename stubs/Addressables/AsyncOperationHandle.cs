// Stand-in for Unity's ResourceManagement AsyncOperationHandle<T>: an already finished load.
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        private readonly TObject _result;

        public AsyncOperationHandle(TObject result)
        {
            _result = result;
        }

        public TObject WaitForCompletion()
        {
            return _result;
        }
    }
}
