namespace DallaVo.Ui
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A list of cells, each a copy of the cell template.
    /// </summary>
    [Serializable]
    public class UiDataStorageNodeList : UiDataStorageNode
    {
        /// <summary>The template that each cell copies.</summary>
        public UiDataStorageNodeCell cell = new UiDataStorageNodeCell();

        /// <summary>The cells, in order.</summary>
        public List<UiDataStorageNodeCell> cells = new List<UiDataStorageNodeCell>();
    }

    /// <summary>
    /// One cell of a list: it holds its own copies of the template nodes that its view shows.
    /// </summary>
    [Serializable]
    public class UiDataStorageNodeCell : UiDataStorageNode
    {
        #region public
        /// <summary>The cell's id in its list.</summary>
        public string id;

        /// <summary>
        /// The cell's own copy of a template node, made on first request.
        /// </summary>
        public T FindNode<T>(T templateNode) where T : UiDataStorageNode
        {
            if (this.nodes == null)
            {
                this.nodes = new Dictionary<UiDataStorageNode, UiDataStorageNode>();
            }

            if (!this.nodes.TryGetValue(templateNode, out var node))
            {
                node = templateNode.Copy(this.Manager);
                this.nodes.Add(templateNode, node);
            }

            return (T)node;
        }
        #endregion
        #region private
        [NonSerialized]
        private Dictionary<UiDataStorageNode, UiDataStorageNode> nodes;
        #endregion
    }
}
