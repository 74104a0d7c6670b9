/*
 * Drives a ResizableLayoutElement's expanded state from a boolean held by a data node. Setup needs
 * both the element and the data node. It builds the BooleanValue from the node's value and the
 * element's current state, gives the element a delta-time source, and applies the state once.
 * Refresh calls Expand or Contract only when the value and the element disagree. Shutdown removes
 * the delta-time source before the base shutdown runs.
 */
namespace DallaVo.Ui
{
    using ExtendedSerialisationBehaviour;
    using UnityEngine;

    public class UiResizableLayoutElementPopulator : UiPopulator
    {
        [SerializeField]
        private ResizableLayoutElement layoutElement = default;

        [SerializeField]
        [NullPrefabSerialisation]
        public UiDataStorageNodeResizableLayoutElement layoutElementData = default;

        public BooleanValue expanded = default;

        public override UiDataStorageNode Node => layoutElementData;

        protected override bool Setup()
        {
            if (layoutElement != null && layoutElementData != null)
            {
                this.Initialise();

                return true;
            }

            return false;
        }

        private void Initialise()
        {
            this.expanded = new BooleanValue(this.layoutElementData.expanded, this.layoutElement.Expanded);

            // The lambda reads the node's manager on every call rather than capturing it once.
            this.layoutElement.SetDeltaTimeFunction(() => this.layoutElementData.Manager.DeltaTime);

            this.RefreshLayoutElement();
        }

        protected override void Shutdown()
        {
            this.layoutElement.SetDeltaTimeFunction(null);

            base.Shutdown();
        }

        public override void Register(UiDataStorageNode node)
        {
            // The cast throws InvalidCastException for any other node type.
            this.layoutElementData = (UiDataStorageNodeResizableLayoutElement)node;
        }

        private void RefreshLayoutElement()
        {
            if (this.expanded.Value)
            {
                this.layoutElement.Expand();
            }
            else
            {
                this.layoutElement.Contract();
            }
        }

        protected override void Refresh()
        {
            if (this.expanded.Value != this.layoutElement.Expanded)
            {
                this.RefreshLayoutElement();
            }
        }
    }
}
