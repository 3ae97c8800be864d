/*
 * Gives a map object a walkable disc in the nav mesh. When the space is enabled, it instantiates
 * the "NavMeshDisc" resource under the object, keeps the disc inactive, and subscribes
 * ToggleNavMeshDisc to MapPathManager.OnNavMeshCollectSurfaces so that event controls the disc's
 * visibility. The makeNavMeshSpace flag is saved and restored. Changing the flag at runtime adds
 * or removes the subscription and can optionally rebake.
 */
using System.IO;
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap
{
	[DisallowMultipleComponent]
	public class NavMeshSpace : SaveableScript {

		GameObject	navMeshDisc;

		[Tooltip("If true, nav mesh disc will be instantiated around the object, resulting in walkable area that allows the avatar to go around.")]
		public bool makeNavMeshSpace = true;
		[Tooltip("Used to scale the nav mesh walkable area around the object.")]
		public float navMeshDiscScale = 1f;

		/// <summary>
		/// Does nothing when the value is unchanged. Turning the space off only unsubscribes,
		/// leaving any existing disc in place. Turning it on calls EnableSpace, which instantiates
		/// a new disc.
		/// </summary>
		public void SetMakeNavMeshSpace(bool value, bool bakeNavMesh)
		{
			if (makeNavMeshSpace != value)
			{
				makeNavMeshSpace = value;
				if (!value)
				{
					MapPathManager.OnNavMeshCollectSurfaces -= ToggleNavMeshDisc;
				}
				else
				{
					EnableSpace();
				}

				if (bakeNavMesh)
				{
					AdventureMap.Instance.PathManager.BakeNavMesh(true);
				}
			}
		}

		void Awake()
		{
			if (makeNavMeshSpace)
			{
				EnableSpace();
			}

			// If the nav mesh has already been baked, it is baked again so this object's disc is
			// included.
			if (AdventureMap.Instance.PathManager.NavMeshBaked())
			{
				// We must bake the path manager to applyu this object
				AdventureMap.Instance.PathManager.BakeNavMesh(true);
			}
		}

		void EnableSpace()
		{
			navMeshDisc = GameObject.Instantiate(Resources.Load<GameObject>("NavMeshDisc"));
			if (navMeshDisc != null)
			{
				Transform t = navMeshDisc.transform;
				Vector3 scale = t.localScale * navMeshDiscScale;
				Vector3 position = transform.position;
				PlaceOnTerrain placeOnTerrain = GetComponent<PlaceOnTerrain>();
				if (placeOnTerrain != null)
				{
					// Places the disc at the object's position minus that component's offset,
					// instead of at the raw position.
					position -= placeOnTerrain.offset;
				}
				t.position = position;
				t.localScale = scale;
				// worldPositionStays is true, so the position and scale set above are kept after
				// parenting.
				t.SetParent(transform, true);

				ToggleNavMeshDisc(false);
				MapPathManager.OnNavMeshCollectSurfaces += ToggleNavMeshDisc;
			}
		}

		void OnDestroy()
		{
			if (makeNavMeshSpace)
			{
				MapPathManager.OnNavMeshCollectSurfaces -= ToggleNavMeshDisc;
			}
		}

		void ToggleNavMeshDisc(bool visible)
		{
			// Hiding is always allowed, but the disc can be shown only while the space is enabled.
			if (navMeshDisc != null && (makeNavMeshSpace || visible == false))
				navMeshDisc.SetActive(visible);
		}

		public override byte[] SerializeBytes()
		{
			using (MemoryStream m = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(m))
				{
					// A single version byte of 0 comes before the flag. DeserializeBytes reads it
					// and discards it.
					writer.Write((byte)0);
					writer.Write(makeNavMeshSpace);
				}

				return m.ToArray();
			}
		}

		public override void DeserializeBytes(byte[] bytes)
		{
			using (MemoryStream m = new MemoryStream(bytes))
			{
				using (BinaryReader reader = new BinaryReader(m))
				{
					reader.ReadByte(); // version
					makeNavMeshSpace = reader.ReadBoolean();

					// Mirrors SetMakeNavMeshSpace but never rebakes. A disc is created only if
					// none exists yet, so a disc already created in Awake is not duplicated.
					if (!makeNavMeshSpace)
					{
						MapPathManager.OnNavMeshCollectSurfaces -= ToggleNavMeshDisc;
					}
					else if (navMeshDisc == null)
					{
						EnableSpace();
					}
				}
			}
		}
	}
}
