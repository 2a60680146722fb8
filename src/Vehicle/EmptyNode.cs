/*
 * Marks an attachment point on a vehicle part and switches how it looks. Awake gives each node its
 * own copies of both materials. The IsOptional setter swaps the mesh between those copies and sets
 * its scale. Init looks two levels up the hierarchy at the owning VComp and chooses between a
 * visible 3D marker and the effect object.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class EmptyNode : VComp
    {
        public Material material;
        public Material optionalMaterial;
        public MeshRenderer mesh;
        public GameObject visualFX;

        private Material materialInstance;
        private Material optionalMaterialInstance;

        public bool IsOptional
        {
            set
            {
                if (value)
                {
                    mesh.material = optionalMaterialInstance;
                    // Optional points are drawn smaller than regular ones: 0.07 against 0.1 on
                    // every axis.
                    mesh.transform.localScale = Vector3.one * 0.07f;

                    visualFX.SetActive(false);
                }
                else
                {
                    mesh.material = materialInstance;
                    mesh.transform.localScale = Vector3.one * 0.1f;

                    visualFX.SetActive(false);
                }
            }
        }
        private void Awake()
        {
            // Instantiate gives this node private material copies, so assigning them to the mesh
            // leaves the shared assets unchanged.
            materialInstance = Instantiate(material);
            optionalMaterialInstance = Instantiate(optionalMaterial);
        }
        public override void Init()
        {
            base.Init();
            if (transform.parent != null && transform.parent.parent != null)
            {
                // The grandparent is taken as the owning component. For the five listed kinds the
                // marker is shown without effects; for any other kind it is hidden and the effect
                // object is enabled.
                switch (transform.parent.parent.gameObject.GetComponent<VComp>().Id)
                {
                    case VComponent.Body:
                    case VComponent.DifferentialBox:
                    case VComponent.Frame:
                    case VComponent.ExhaustManifold:
                    case VComponent.Bed:
                        Visible3D = true;
                        visualFX.SetActive(false);
                        break;
                    default:
                        Visible3D = false;
                        visualFX.SetActive(true);
                        break;
                }
            }
        }
    }
}
