/*
 * Each frame, collects the living non-vehicle units of both sides that are 5 to 85 m from the main
 * camera, and draws a camera-facing quad above each head. Each side has its own material and
 * matrix array and is drawn in one instanced call.
 */
using UnityEngine;

// Araç dışındaki savaşçıların baş üstünde görünen cephe işaretleri:
// mavi=dost, kırmızı=düşman. Her taraf için en çok 128 işaret tek çağrıda
// örneklenmiş olarak çizilir.
public class Isaret : MonoBehaviour
{
	Mesh m; Material[] mt = new Material[2];
	/// <summary>
	/// Fixed 128 slots per side; any further units are skipped.
	/// </summary>
	readonly Matrix4x4[][] d = { new Matrix4x4[128], new Matrix4x4[128] };

	void Start()
	{
		m = new Mesh();
		m.vertices = new[] { new Vector3(-.5f, -.5f), new Vector3(.5f, -.5f), new Vector3(.5f, .5f), new Vector3(-.5f, .5f) };
		m.uv = new[] { Vector2.zero, Vector2.right, Vector2.one, Vector2.up };
		m.triangles = new[] { 0, 2, 1, 0, 3, 2 };
		var shader = Resources.Load<Shader>("Shaders/CepheIsaret");
		for (int t = 0; t < 2; t++) mt[t] = new Material(shader) { enableInstancing = true };
		mt[0].SetColor("_Color", new Color(.1f, .42f, 1.2f)); // yoğun mavi
		mt[1].SetColor("_Color", new Color(1.25f, .12f, .08f)); // parlak kırmızı
	}

	void OnDestroy() { Destroy(m); foreach (var x in mt) Destroy(x); }

	void LateUpdate()
	{
		// While Sinema.acik is set, the markers are hidden unless Arayuz.reklam is also set.
		if (Sinema.acik && !Arayuz.reklam) return;
		Camera c = Camera.main;
		if (!c || !Savas.I || !Savas.I.basladi) return;
		Vector3 kam = c.transform.position; Quaternion kr = c.transform.rotation;
		for (int tk = 0; tk < 2; tk++)
		{
			int n = 0;
			foreach (var b in Savas.I.canli[tk])
			{
				if (b.Arac || n >= 128) continue;
				Vector3 p = b.transform.position;
				float bas = b is Asker ? ((Asker)b).BasYuk : 2f;
				p.y += bas + .34f;
				float uzk = (p - kam).magnitude;
				if (uzk > 85f || uzk < 5f) continue;
				// Size grows with distance; 30 m gives 0.255, and the clamps apply below about
				// 11.8 m and above about 49.4 m.
				float s = Mathf.Clamp(uzk * .0085f, .1f, .42f);
				d[tk][n++] = Matrix4x4.TRS(p, kr, new Vector3(s, s * .82f, s));
			}
			if (n == 0) continue;
			// The very large bounds keep the instanced batch from being culled as a whole.
			var rp = new RenderParams(mt[tk]) { worldBounds = new Bounds(Vector3.zero, Vector3.one * 1000f), shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off, receiveShadows = false };
			Graphics.RenderMeshInstanced(rp, m, 0, d[tk], n);
		}
	}
}
