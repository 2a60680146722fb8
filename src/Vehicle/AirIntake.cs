/*
 * Air intake part that reports its CFM and drag. On Init it snaps itself to a target transform on
 * the car body that is picked from its mount position and size. It refreshes its procedural paint
 * textures every frame once initialised.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class AirIntake : VCompPaintable, IAirIntake, IAirDrag
	{
		public enum SizeType
		{
			Small,
			Medium,
			Large
		}

		[SerializeField]
		protected SizeType sizeType;

		public float cfm = 1000f;
		public float airDrag = 5.0f;

		[HideInInspector]
		public SizeType size => sizeType;

		public float CFM => cfm;

		public float Drag => airDrag;

		public override void Init()
		{
			base.Init();
			if (inited)
			{
				string targetName = "";
				// Only hood and roof mounts have snap targets, so any other mount position only
				// sets up the paint material.
				switch (mountPosition)
				{
				case MountPosition.Hood:
					targetName = "HoodIntake";
					break;
				case MountPosition.Roof:
					targetName = "RoofIntake";
					break;
				}
				if (string.IsNullOrEmpty(targetName))
				{
					InitPaintMaterial();
					return;
				}
				// A Hood mount of Medium size looks for "HoodIntakeMedium_Target".
				targetName += $"{size}_Target";
				Body body = car.body;
				if (body != null)
				{
					// With a plain name, Transform.Find searches only the body's direct children.
					// If nothing is found, the intake keeps its current placement.
					Transform target = body.transform.Find(targetName);
					if (target)
					{
						base.transform.position = target.position;
						base.transform.rotation = target.rotation;
						base.transform.localScale = target.localScale;
					}
				}
			}
			// Runs even when not inited; the early return above for non hood or roof mounts runs
			// it first.
			InitPaintMaterial();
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
			return str.Replace("[cfm]", $"{cfm:F1}");
		}
	}
}
