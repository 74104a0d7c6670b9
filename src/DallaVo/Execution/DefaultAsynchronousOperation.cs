using System;

namespace DallaVo.Execution
{
    /// <summary>
    /// An operation that finishes later and hands its result to the action given at creation.
    /// </summary>
    public class DefaultAsynchronousOperation<T>
    {
        #region public
        public DefaultAsynchronousOperation(Action<T> onComplete)
        {
            this.onComplete = onComplete;
        }

        /// <summary>
        /// Finishes the operation with its result.
        /// </summary>
        public void Complete(T result)
        {
            this.onComplete?.Invoke(result);
        }
        #endregion
        #region private
        private readonly Action<T> onComplete;
        #endregion
    }
}
