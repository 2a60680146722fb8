/*
 * Cargo bed that exposes mass and space capacities, reduced by an attached tow, and shows one
 * cargo box model that matches the body's used cargo space. It builds its own instanced paint
 * material and material graph. When the material uses a mask, it feeds base, smoothness and
 * paint-mask textures into the graph. Paintshop mode reads textures through GetTextureSync, while
 * normal mode reads them through GetTexture.
 */
using JALVIVIK.MaterialGraph;
using UnityEngine;
namespace JALVIVIK.Vehicle
{
	public class Bed : VCompPaintable, ICargo
	{
		public float cargoMassCapacity;

		public float cargoSpaceCapacity;

		private float initialCargoSpaceCapacity;

		private float initialCargoMassCapacity;

		public CargoBox[] cargoBoxes;

		public bool usingMaskInMaterial;

		public Texture2D baseTexture;

		public Texture2D smoothness;

		public Texture2D paintMask;

		public override void Init()
		{
			base.Init();
			// The initial capacities are captured once, so repeated Init calls don't subtract
			// the tow twice.
			if (initialCargoSpaceCapacity == 0f)
			{
				initialCargoSpaceCapacity = cargoSpaceCapacity;
				initialCargoMassCapacity = cargoMassCapacity;
			}
			// Hides every cargo model before visibility is worked out again below.
			for (int i = 0; i < cargoBoxes.Length; i++)
			{
				CargoBox cargoBox = cargoBoxes[i];
				if (cargoBox.model)
				{
					cargoBox.model.SetActive(value: false);
				}
			}
			Tow tow = (Tow)car.Get(VComponent.Tow);
			if (tow != null)
			{
				// With an initial space of 100 and a tow needing 20, the bed offers 80.
				cargoSpaceCapacity = initialCargoSpaceCapacity - tow.requiredSpace;
				cargoMassCapacity = initialCargoMassCapacity - tow.mass;
			}
			else
			{
				cargoSpaceCapacity = initialCargoSpaceCapacity;
				cargoMassCapacity = initialCargoMassCapacity;
			}
			InitPaintMaterial();
			float usedSpace = 0f;
			// Used space is read from the body only when the bed is initialised. Otherwise it
			// stays 0 and every box stays hidden.
			if (inited)
			{
				Body body = (Body)car.Get(VComponent.Body);
				if (body != null)
				{
					usedSpace = body.cargoSpaceUsed;
				}
			}
			UpdateCargoVisibility(usedSpace);
		}

		private void Update()
		{
			if (!inited)
			{
				return;
			}
			UpdateProceduralTextures();
		}

		public override string GetDetailedInfo(string str)
		{
			return str.Replace("[mass]", $"{mass:F1}");
		}

		public float GetCargoMassCapacity()
		{
			return cargoMassCapacity;
		}

		public float GetCargoSpaceCapacity()
		{
			return cargoSpaceCapacity;
		}

		public void UpdateCargoVisibility(float usedSpace)
		{
			if (cargoBoxes.Length == 0)
			{
				return;
			}
			for (int i = 0; i < cargoBoxes.Length; i++)
			{
				CargoBox cargoBox = cargoBoxes[i];
				if (cargoBox.model != null)
				{
					cargoBox.model.SetActive(value: false);
				}
			}
			// Nothing is shown when the bed is empty or a cover sits on the frame mount.
			if (usedSpace == 0f || ((Cover)car.Get(VComponent.Cover, VMountPoint.FrameMount) != null))
			{
				return;
			}
			// Shows the first box whose capacity exceeds the used space. With capacities 10, 30
			// and 60 and a used space of 25, the 30 box shows.
			for (int j = 0; j < cargoBoxes.Length; j++)
			{
				CargoBox cargoBox = cargoBoxes[j];
				if (!(cargoBox.capacity <= usedSpace))
				{
					if (cargoBox.model != null)
					{
						cargoBox.model.SetActive(value: true);
					}
					return;
				}
			}
			// When no box's capacity exceeds the used space, the last box is shown, for example at
			// 70 with the capacities above.
			if (cargoBoxes[cargoBoxes.Length - 1].model != null)
			{
				cargoBoxes[cargoBoxes.Length - 1].model.SetActive(value: true);
			}
		}

		public override void InitPaintMaterial()
		{
			if (!isPaintable)
			{
				return;
			}
			// Gives this bed its own copy of the paint material, so changes don't reach other
			// renderers using the source material.
			meshRenderer.material = new Material(paintMaterial);
			if (materialGraph)
			{
				// Replaces the shared graph reference with a new instance before any colour or
				// texture is set on it.
				materialGraph = JALVIVIK.MaterialGraph.Graph.CreateInstance(materialGraph);
				materialGraph.SetColor("MainColor", paintColor);
				if (dirtMask != null)
				{
					materialGraph.SetTexture("DirtMask", dirtMask);
				}
				if (usingMaskInMaterial)
				{
					if (baseTexture != null)
					{
						materialGraph.SetTexture("BaseTexture", baseTexture);
					}
					if (smoothness != null)
					{
						materialGraph.SetTexture("Smoothness", smoothness);
					}
					if (paintMask != null)
					{
						materialGraph.SetTexture("PaintMask", paintMask);
					}
				}
				materialGraph.Init();
			}
			// Renders once in Paintshop mode, then marks the material invalid and returns to
			// Normal mode.
			paintMode = PaintModes.Paintshop;
			UpdateMaterial();
			invalidMaterial = true;
			paintMode = PaintModes.Normal;
		}

		protected override void UpdateMaterial()
		{
			// Does nothing without a renderer, a material or a graph.
			if (meshRenderer == null || meshRenderer.sharedMaterial == null || materialGraph == null)
			{
				return;
			}
			if (!usingMaskInMaterial)
			{
				base.UpdateMaterial();
				return;
			}
			if (paintMode == PaintModes.Paintshop)
			{
				// Pushes the current properties into the graph before reading its Simple textures.
				UpdateMGProperties();
				meshRenderer.sharedMaterial.SetTexture(ShaderTexture.main, materialGraph.GetTextureSync("AlbedoSimple"));
				meshRenderer.sharedMaterial.SetColor(ShaderParam.color, Color.white);
				meshRenderer.sharedMaterial.SetTexture(ShaderTexture.metallicSmoothness, materialGraph.GetTextureSync("MetallicSmoothnessSimple"));
				meshRenderer.sharedMaterial.EnableKeyword(ShaderKeyword.metallicSmoothness);
			}
			else
			{
				// Normal mode reads the Albedo and MetallicSmoothness outputs without pushing
				// properties first.
				meshRenderer.sharedMaterial.SetTexture(ShaderTexture.main, materialGraph.GetTexture("Albedo"));
				meshRenderer.sharedMaterial.SetColor(ShaderParam.color, Color.white);
				meshRenderer.sharedMaterial.SetTexture(ShaderTexture.metallicSmoothness, materialGraph.GetTexture("MetallicSmoothness"));
				meshRenderer.sharedMaterial.EnableKeyword(ShaderKeyword.metallicSmoothness);
			}
		}
	}
}
