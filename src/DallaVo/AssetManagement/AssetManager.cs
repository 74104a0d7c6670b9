namespace DallaVo.AssetManagement
{
    /// <summary>
    /// Gives out handles that tie loaded assets to their owner.
    /// </summary>
    public static class AssetManager
    {
        #region public
        /// <summary>
        /// A handle to loaded assets.
        /// </summary>
        public interface IHandle
        {
        }

        /// <summary>
        /// Creates a handle.
        /// </summary>
        public static IHandle CreateHandle()
        {
            return new Handle();
        }
        #endregion
        #region private
        private class Handle : IHandle
        {
        }
        #endregion
    }
}
