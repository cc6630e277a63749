using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SBeden
{
	public static Mesh SilahMesh(Tur t)
	{
        SBeden.Yukle();
		Dictionary<string, Mesh> dictionary = SBeden.silahMesh;
        string text;
        switch (t)
		{
		case Tur.Keskin:
            text = "keskin";
            break;
		case Tur.Makineli:
            text = "makineli";
            break;
		// Any other Tur uses the rifle mesh.
		default:
            text = "tufek";
            break;
		}
		return dictionary[text];
	}

	private static void Yukle()
	{
		// kaynak doubles as the loaded flag; shared assets load only on the first call.
		if (SBeden.kaynak)
		{
			return;
		}
        SBeden.kaynak = Resources.Load<GameObject>("Model/asker");
        SBeden.kontrol = Resources.Load<RuntimeAnimatorController>("Model/AskerAnim");
		foreach (string text in new string[]
		{
			"tufek",
			"makineli",
			"keskin"
		})
		{
            SBeden.silahMesh[text] = Resources.Load<GameObject>("Model/silah_" + text).GetComponentInChildren<MeshFilter>().sharedMesh;
		}
	}

	public static SBeden Kur(Transform kok, int takim, bool lodlu)
	{
		SBeden.Yukle();
		SBeden sbeden = new SBeden();
		// The look index cycles with creation order: soldiers 0, 1 and 2 get looks 0, 1 and 2, and
		// the fourth soldier gets look 0 again.
		int num = SBeden.sayac++ % 3;
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(SBeden.kaynak, kok);
		gameObject.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
		sbeden.model = gameObject.transform;
		sbeden.an = gameObject.GetComponent<Animator>();
		if (!sbeden.an)
		{
			sbeden.an = gameObject.AddComponent<Animator>();
		}
		sbeden.an.runtimeAnimatorController = SBeden.kontrol;
		sbeden.an.applyRootMotion = false;
		sbeden.an.cullingMode = (lodlu ? AnimatorCullingMode.CullUpdateTransforms : AnimatorCullingMode.AlwaysAnimate);
		Material sharedMaterial = Birim.AskerMalz(takim, num, 0);
		SkinnedMeshRenderer skinnedMeshRenderer = null;
		SkinnedMeshRenderer skinnedMeshRenderer2 = null;
		SkinnedMeshRenderer skinnedMeshRenderer3 = null;
		string str = "asker" + num.ToString();
		foreach (SkinnedMeshRenderer skinnedMeshRenderer4 in gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true))
		{
			if (skinnedMeshRenderer4.name == str)
			{
				skinnedMeshRenderer = skinnedMeshRenderer4;
			}
			else if (skinnedMeshRenderer4.name == str + "_lod1")
			{
				skinnedMeshRenderer2 = skinnedMeshRenderer4;
			}
			else if (skinnedMeshRenderer4.name == str + "_lod2")
			{
				skinnedMeshRenderer3 = skinnedMeshRenderer4;
			}
			else
			{
				// Renderers of the other looks are destroyed along with their GameObjects, so only
				// the chosen look remains. The continue skips the material and bounds setup below.
				UnityEngine.Object.DestroyImmediate(skinnedMeshRenderer4.gameObject);
				continue;
			}
			skinnedMeshRenderer4.sharedMaterial = sharedMaterial;
			skinnedMeshRenderer4.updateWhenOffscreen = false;
			// Bounds are fixed because updateWhenOffscreen is off, so culling always uses this box
			// instead of the animated pose.
			skinnedMeshRenderer4.localBounds = new Bounds(new Vector3(0f, 0f, 1f), new Vector3(2.6f, 2.6f, 2.8f));
			skinnedMeshRenderer4.quality = SkinQuality.Bone4;
			skinnedMeshRenderer4.skinnedMotionVectors = false;
		}
		foreach (Transform transform in gameObject.GetComponentsInChildren<Transform>(true))
		{
			if (transform.name == "silah")
			{
				sbeden.kemik = transform;
			}
			else if (transform.name == "silah_hazir")
			{
				sbeden.kemikHazir = transform;
			}
			else if (transform.name == "pelvis")
			{
				sbeden.kalca = transform;
			}
			else if (transform.name == "spine_02")
			{
				sbeden.bel1 = transform;
			}
			else if (transform.name == "spine_03")
			{
				sbeden.bel2 = transform;
			}
		}
		sbeden.silahT = new GameObject("silahMesh").transform;
		sbeden.silahT.SetParent(sbeden.kemik, false);
		sbeden.silahMF = sbeden.silahT.gameObject.AddComponent<MeshFilter>();
		sbeden.silahR = sbeden.silahT.gameObject.AddComponent<MeshRenderer>();
		sbeden.silahR.sharedMaterial = Birim.SilahMalz();
		// The order is base, lod1, lod2. An entry stays null when no child has that name.
		sbeden.kaplama = new Renderer[]
		{
			skinnedMeshRenderer,
			skinnedMeshRenderer2,
			skinnedMeshRenderer3
		};
		if (lodlu)
		{
			// The LODGroup goes on kok, not on the model. silahR is listed at every level, so the
			// weapon shows with any body LOD and is culled only below 0.003 screen height.
			LODGroup lodgroup = kok.gameObject.AddComponent<LODGroup>();
			lodgroup.SetLODs(new LOD[]
			{
				new LOD(0.055f, new Renderer[]
				{
					skinnedMeshRenderer,
					sbeden.silahR
				}),
				new LOD(0.022f, new Renderer[]
				{
					skinnedMeshRenderer2,
					sbeden.silahR
				}),
				new LOD(0.003f, new Renderer[]
				{
					skinnedMeshRenderer3,
					sbeden.silahR
				})
			});
			lodgroup.size = 2f;
			lodgroup.localReferencePoint = new Vector3(0f, 1f, 0f);
		}
		else
		{
			if (skinnedMeshRenderer2)
			{
				skinnedMeshRenderer2.gameObject.SetActive(false);
			}
			if (skinnedMeshRenderer3)
			{
				skinnedMeshRenderer3.gameObject.SetActive(false);
			}
		}
		return sbeden;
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
