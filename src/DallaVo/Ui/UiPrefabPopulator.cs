/*
 * Keeps one child instance of a prefab in step with a prefab value held by a data node. Setup
 * succeeds only when a data node is assigned. It then wraps the node's prefab, together with any
 * existing instance, in a PrefabValue. Each Refresh compares that value with the last prefab seen.
 * When they differ, it destroys the old instance and, if the new prefab is not null, spawns a copy
 * parented under this object. The non-generic subclass fixes the data type to the base prefab
 * node.
 */
namespace DallaVo.Ui
{
    using ExtendedSerialisationBehaviour;
    using Hierarchy;
    using UnityEngine;

    public abstract class UiPrefabPopulator<TData>
        : UiPopulator where TData : UiDataStorageNodePrefab
    {
        /// <summary>
        /// Last prefab acted on by Refresh. It starts null, so the first Refresh with a non-null
        /// prefab spawns an instance.
        /// </summary>
        private GameObject prefabReference;

        [SerializeField]
        [HideInInspector]
        protected GameObject prefabInstance = default;

        [SerializeField]
        [NullPrefabSerialisation]
        public TData prefabData = default;
        public PrefabValue prefab = default;

        protected override bool useObservers => false;

        public override UiDataStorageNode Node => prefabData;

        protected override bool Setup()
        {
            if (prefabData != null)
            {
                this.Initialise();

                return true;
            }

            return false;
        }

        protected virtual void Initialise()
        {
            this.prefab = new PrefabValue(this.prefabData.prefab, prefabInstance);
        }

        public override void Register(UiDataStorageNode node)
        {
            // The cast throws InvalidCastException if the node is not a TData.
            this.prefabData = (TData)node;
        }

        protected virtual void Spawn()
        {
            this.prefabInstance = Instantiate(this.prefabReference);

            this.Attach();
        }

        protected virtual void Attach()
        {
            this.prefabInstance.transform.localPosition = this.prefabReference.transform.localPosition;
            this.prefabInstance.transform.localRotation = this.prefabReference.transform.localRotation;
            this.prefabInstance.transform.localScale = this.prefabReference.transform.localScale;

            // worldPositionStays is false, so the local values copied above stay relative to this
            // object instead of being converted from world space.
            this.prefabInstance.transform.SetParent(this.transform, false);
        }

        protected override void Refresh()
        {
            if (this.prefab.Value != this.prefabReference)
            {
                this.prefabReference = this.prefab.Value;

                if (this.prefabInstance != null)
                {
                    HierarchyHelper.Destroy(this.prefabInstance);
                    // Cleared here so that a null new prefab leaves no reference to the destroyed
                    // object.
                    this.prefabInstance = null;
                }
                
                if (this.prefabReference != null)
                {
                    this.Spawn();
                }
            }
        }

        protected override void RegisterObservers()
        {
            base.RegisterObservers();

            this.RegisterForObservation(this.prefab);
        }

        protected override void UnregisterObservers()
        {
            this.UnregisterForObservation(this.prefab);

            base.UnregisterObservers();
        }
    }

    public class UiPrefabPopulator : UiPrefabPopulator<UiDataStorageNodePrefab>
    {
    }
}
