namespace DallaVo.AssetManagement
{
    /// <summary>
    /// Gives out handles that tie loaded assets to their owner.
    /// </summary>
    public static class AssetManager
    {
        #region public
        /// <summary>
        /// A handle to loaded assets; a child handle belongs to its parent.
        /// </summary>
        public interface IHandle
        {
            /// <summary>The handle this one belongs to, or null.</summary>
            IHandle Parent { get; }
        }

        /// <summary>
        /// Creates a handle under the given parent.
        /// </summary>
        public static IHandle CreateHandle(IHandle parent = null)
        {
            return new Handle(parent);
        }
        #endregion
        #region private
        private class Handle : IHandle
        {
            public Handle(IHandle parent)
            {
                this.Parent = parent;
            }

            public IHandle Parent { get; }
        }
        #endregion
    }
}
