/*
 * Builds a soldier's visual body under a given transform. The shared model, animator controller
 * and three weapon meshes are loaded from Resources on first use and cached in static fields. Each
 * call instantiates the model, keeps one of its three body variants, picked round-robin, and gives
 * its renderers a team material. It also records the weapon and spine bones and hangs an empty
 * weapon mesh holder on the weapon bone; SilahMesh supplies cached meshes for that holder. With
 * lodlu the three body renderers go into an LODGroup on the root; otherwise the two lower-detail
 * ones are deactivated.
 */
using System.Collections.Generic;
using UnityEngine;

public class SBeden
{
	/// <summary>
	/// Any value other than Keskin or Makineli falls back to the "tufek" mesh.
	/// </summary>
	public static Mesh SilahMesh(Tur t)
	{
		Yukle();
		string ad;
		switch (t)
		{
		case Tur.Keskin:
			ad = "keskin";
			break;
		case Tur.Makineli:
			ad = "makineli";
			break;
		default:
			ad = "tufek";
			break;
		}
		return silahMesh[ad];
	}

	private static void Yukle()
	{
		// The loaded prefab doubles as the load-once flag; Unity's bool conversion is false while
		// it is null or destroyed, so loading reruns then.
		if (kaynak)
		{
			return;
		}
		kaynak = Resources.Load<GameObject>("Model/asker");
		kontrol = Resources.Load<RuntimeAnimatorController>("Model/AskerAnim");
		foreach (string ad in new string[]
		{
			"tufek",
			"makineli",
			"keskin"
		})
		{
			// Each weapon prefab needs a MeshFilter among its children or this line throws,
			// leaving later names unloaded.
			silahMesh[ad] = Resources.Load<GameObject>("Model/silah_" + ad).GetComponentInChildren<MeshFilter>().sharedMesh;
		}
	}

	public static SBeden Kur(Transform kok, int takim, bool lodlu)
	{
		Yukle();
		SBeden b = new SBeden();
		// The shared counter makes variants cycle 0,1,2,0; e.g. the fifth body built (sayac 4)
		// gets variant 1.
		int govde = sayac++ % 3;
		GameObject go = Object.Instantiate(kaynak, kok);
		go.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
		b.model = go.transform;
		b.an = go.GetComponent<Animator>();
		if (!b.an)
		{
			b.an = go.AddComponent<Animator>();
		}
		b.an.runtimeAnimatorController = kontrol;
		b.an.applyRootMotion = false;
		b.an.cullingMode = lodlu ? AnimatorCullingMode.CullUpdateTransforms : AnimatorCullingMode.AlwaysAnimate;
		Material malz = Birim.AskerMalz(takim, govde, 0);
		SkinnedMeshRenderer lod0 = null;
		SkinnedMeshRenderer lod1 = null;
		SkinnedMeshRenderer lod2 = null;
		string ad = "asker" + govde;
		foreach (SkinnedMeshRenderer r in go.GetComponentsInChildren<SkinnedMeshRenderer>(true))
		{
			if (r.name == ad)
			{
				lod0 = r;
			}
			else if (r.name == ad + "_lod1")
			{
				lod1 = r;
			}
			else if (r.name == ad + "_lod2")
			{
				lod2 = r;
			}
			else
			{
				// Renderers of the other variants are removed at once, and continue skips the
				// material setup below.
				Object.DestroyImmediate(r.gameObject);
				continue;
			}
			r.sharedMaterial = malz;
			r.updateWhenOffscreen = false;
			// A fixed box, since updateWhenOffscreen is false, so culling does not depend on the
			// animated pose.
			r.localBounds = new Bounds(new Vector3(0f, 0f, 1f), new Vector3(2.6f, 2.6f, 2.8f));
			r.quality = SkinQuality.Bone4;
			r.skinnedMotionVectors = false;
		}
		foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
		{
			if (t.name == "silah")
			{
				b.kemik = t;
			}
			else if (t.name == "silah_hazir")
			{
				b.kemikHazir = t;
			}
			else if (t.name == "pelvis")
			{
				b.kalca = t;
			}
			else if (t.name == "spine_02")
			{
				b.bel1 = t;
			}
			else if (t.name == "spine_03")
			{
				b.bel2 = t;
			}
		}
		b.silahT = new GameObject("silahMesh").transform;
		b.silahT.SetParent(b.kemik, false);
		b.silahMF = b.silahT.gameObject.AddComponent<MeshFilter>();
		b.silahR = b.silahT.gameObject.AddComponent<MeshRenderer>();
		b.silahR.sharedMaterial = Birim.SilahMalz();
		// Kept in LOD order; an entry stays null when the model has no renderer with that name.
		b.kaplama = new Renderer[]
		{
			lod0,
			lod1,
			lod2
		};
		if (lodlu)
		{
			LODGroup grup = kok.gameObject.AddComponent<LODGroup>();
			// Transitions at these screen heights: below 0.055 lod1, below 0.022 lod2, below 0.003
			// culled; the weapon renderer is listed at every level.
			grup.SetLODs(new LOD[]
			{
				new LOD(0.055f, new Renderer[]
				{
					lod0,
					b.silahR
				}),
				new LOD(0.022f, new Renderer[]
				{
					lod1,
					b.silahR
				}),
				new LOD(0.003f, new Renderer[]
				{
					lod2,
					b.silahR
				})
			});
			grup.size = 2f;
			grup.localReferencePoint = new Vector3(0f, 1f, 0f);
		}
		else
		{
			if (lod1)
			{
				lod1.gameObject.SetActive(false);
			}
			if (lod2)
			{
				lod2.gameObject.SetActive(false);
			}
		}
		return b;
	}

	public Animator an;

	public Transform model;

	public Transform kemik;

	public Transform kemikHazir;

	public Transform kalca;

	public Transform bel1;

	public Transform bel2;

	public Transform silahT;

	public MeshFilter silahMF;

	public MeshRenderer silahR;

	public Renderer[] kaplama;

	private static readonly Dictionary<string, Mesh> silahMesh = new Dictionary<string, Mesh>();

	private static GameObject kaynak;

	private static RuntimeAnimatorController kontrol;

	private static int sayac;
}
