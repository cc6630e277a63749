/*
 * Maintains an 88 by 600 grid of 0.5 m cells covering x from -22 to 22 and z from -150 to 150, and
 * uses it to find walking paths. Kur builds the grid from the road corridor and from obstacles at
 * least 0.3 high. Yol first tries a straight segment; otherwise it runs A* over the grid with a
 * binary heap and then shortens the cell chain into waypoints. At the start of each Yol call,
 * nearby non-helicopter vehicles are gathered into araclar and treated as rotated boxes to avoid.
 * SiperYuk and Atis test the obstacle list directly, not the grid.
 */
using System.Collections.Generic;
using UnityEngine;

// Oyun dünyasının ızgara haritası: her 0.5 m'de bir hücre. Savaşçıların otonom
// manevrası bu haritada A* ile yol bulur; atış hattı ve siper sorguları da
// engel listesi üzerinden burada yapılır.
public static class Harita
{
	const float C = 0.5f;
	const float X0 = -22f, Z0 = -150f;
	/// <summary>
	/// N is 52800 cells, and every per-cell array below is indexed by I(x, z).
	/// </summary>
	const int GX = 88, GZ = 600, N = GX * GZ;
	// 0: boş, 1: ağırlıklı zarf, 255: dolu
	static readonly byte[] dolu = new byte[N];
	/// <summary>
	/// g, ata and kapali only count for a cell whose damga equals damgaNo, so raising damgaNo
	/// resets all of them without clearing the arrays.
	/// </summary>
	static readonly float[] g = new float[N];
	static readonly int[] ata = new int[N], damga = new int[N];
	static readonly bool[] kapali = new bool[N];
	static int damgaNo;
	/// <summary>
	/// The heap is 1-based, so slot 0 is unused and at most 8191 entries fit; Koy drops any push
	/// once it is full.
	/// </summary>
	static readonly int[] yigin = new int[8192]; // ikili yığın
	static readonly float[] yiginF = new float[8192];
	static int yn;
	/// <summary>
	/// Indices 0 to 3 are straight moves and 4 to 7 are diagonals; Yol relies on t &gt; 3 meaning
	/// diagonal.
	/// </summary>
	static readonly int[] DX = { 1, -1, 0, 0, 1, 1, -1, -1 }, DZ = { 0, 0, 1, -1, 1, -1, 1, -1 };
	const float YARICAP = 0.36f;
	/// <summary>
	/// Row-major index, for example x=3, z=2 gives 2*88+3 = 179.
	/// </summary>
	static int I(int x, int z) { return z * GX + x; }
	/// <summary>
	/// Floors world coordinates to a cell, so the point (0, 0) lands in cell i=44, j=300; it
	/// returns false outside the grid.
	/// </summary>
	static bool Hucre(float x, float z, out int i, out int j)
	{
		i = Mathf.FloorToInt((x - X0) / C);
		j = Mathf.FloorToInt((z - Z0) / C);
		return i >= 0 && j >= 0 && i < GX && j < GZ;
	}
	/// <summary>
	/// Cell centre: k=179 gives x = -22 + 3.5*0.5 = -20.25 and z = -150 + 2.5*0.5 = -148.75.
	/// </summary>
	static Vector2 Orta(int k) { return new Vector2(X0 + (k % GX + 0.5f) * C, Z0 + (k / GX + 0.5f) * C); }
	public static void Kur()
	{
		for (int j = 0; j < GZ; j++)
		{
			float z = Z0 + (j + 0.5f) * C;
			// A cell is solid when its centre lies farther in x than Dunya.Genislik(z) + 1.7 from
			// Dunya.Yol(z).
			float yol = Dunya.Yol(z), az = Dunya.Genislik(z) + 1.7f;
			for (int i = 0; i < GX; i++)
				dolu[I(i, j)] = Mathf.Abs(X0 + (i + 0.5f) * C - yol) > az ? (byte)255 : (byte)0;
		}
		foreach (var e in Dunya.I.engeller)
		{
			// Obstacles lower than 0.3 are left walkable.
			if (e.h < 0.3f) continue;
			Boya(e, YARICAP, 255); // tam yükseklikli engel: kesin engel
			Boya(e, 0.81f, 1); // buna yaklaşmak istemeyen ağırlık zarfı
		}
		kirliT = -1f;
	}
	// Engeller değişirse harita 0.3 s sonra yeniden kurulur.
	static float kirliT = -1f;
	/// <summary>
	/// Only the first call sets the deadline, so repeated calls while waiting do not push the
	/// rebuild back.
	/// </summary>
	public static void Kirli() { if (kirliT < 0f) kirliT = Time.time + 0.3f; }
	/// <summary>
	/// Must be called regularly for the delayed rebuild to happen; Kur then resets kirliT to -1.
	/// </summary>
	public static void Kare() { if (kirliT > 0f && Time.time > kirliT) Kur(); }
	/// <summary>
	/// Marks each cell whose centre falls inside the obstacle's rectangle, with half sizes a and b
	/// along axis u, grown by r. It keeps the larger value, so an envelope value of 1 never
	/// overwrites a 255.
	/// </summary>
	static void Boya(Dunya.Engel e, float r, byte v)
	{
		// Search radius: half diagonal plus the growth plus one cell, so the rotated rectangle
		// fits inside the scanned square.
		float kap = Mathf.Sqrt(e.a * e.a + e.b * e.b) + r + C;
		int i0 = Mathf.Max(0, Mathf.FloorToInt((e.m.x - kap - X0) / C)),
			i1 = Mathf.Min(GX - 1, Mathf.FloorToInt((e.m.x + kap - X0) / C)),
			j0 = Mathf.Max(0, Mathf.FloorToInt((e.m.y - kap - Z0) / C)),
			j1 = Mathf.Min(GZ - 1, Mathf.FloorToInt((e.m.y + kap - Z0) / C));
		for (int j = j0; j <= j1; j++) for (int i = i0; i <= i1; i++)
		{
			float dx = X0 + (i + 0.5f) * C - e.m.x, dz = Z0 + (j + 0.5f) * C - e.m.y;
			float lx = dx * e.u.x + dz * e.u.y, lz = -dx * e.u.y + dz * e.u.x;
			if (Mathf.Abs(lx) <= e.a + r && Mathf.Abs(lz) <= e.b + r)
			{
				int k = I(i, j);
				if (dolu[k] < v) dolu[k] = v;
			}
		}
	}
	static readonly List<Vector4> araclar = new List<Vector4>();
	/// <summary>
	/// Points outside the grid count as closed.
	/// </summary>
	public static bool Acik(float x, float z)
	{
		return Hucre(x, z, out int i, out int j) && dolu[I(i, j)] < 255;
	}
	// p noktasından yön boyunca ilk rastlanan siperin yüksekliği.
	public static float SiperYuk(Vector3 p, float yon)
	{
		// yuk starts at 9, above any step, so the first hit sets it; with no hit the result is 0.
		float en = 0, yuk = 9;
		foreach (var e in Dunya.I.engeller)
		{
			float rx = p.x - e.m.x, rz = p.z - e.m.y;
			// A cheap Manhattan-distance test skips obstacles more than 4 past their extents.
			if (Mathf.Abs(rx) + Mathf.Abs(rz) > e.a + e.b + 4f) continue;
			// Steps from 0.2 to about 1.75 along z only, scaled by yon.
			for (float s = 0.2f; s <= 1.75f; s += 0.15f)
			{
				float lx = rx, lz = rz + yon * s;
				float ax = lx * e.u.x + lz * e.u.y, az = -lx * e.u.y + lz * e.u.x;
				if (Mathf.Abs(ax) < e.a + 0.12f && Mathf.Abs(az) < e.b + 0.02f)
				{
					if (s < yuk) { yuk = s; en = e.h; }
					break;
				}
			}
		}
		return en;
	}
	public static bool Duz(Vector2 a, Vector2 b)
	{
		float len = (b - a).magnitude;
		// Samples every 0.28 m starting after a, so a 3 m segment checks ceil(10.71) = 11 points.
		int n = Mathf.Max(1, Mathf.CeilToInt(len / (C * 0.56f)));
		for (int s = 1; s <= n; s++)
		{
			Vector2 p = Vector2.Lerp(a, b, (float)s / n);
			if (!Acik(p.x, p.y)) return false;
		}
		return true;
	}
	static int EnYakinAcik(float x, float z)
	{
		// Clamps the point inside the grid so far-off targets snap to its edge.
		if (!Hucre(Mathf.Clamp(x, X0 + 0.1f, -X0 - 0.1f), Mathf.Clamp(z, Z0 + 0.1f, -Z0 - 0.1f), out int i, out int j)) return -1;
		if (dolu[I(i, j)] < 255) return I(i, j);
		// Searches square rings of radius 1 to 8 cells (up to 4 m) and returns the closest open
		// centre in the first ring that has one.
		for (int h = 1; h < 9; h++)
		{
			int bestK = -1;
			float bestD = 1e9f;
			for (int dz = -h; dz <= h; dz++) for (int dx = -h; dx <= h; dx++)
			{
				if (Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dz)) != h) continue;
				int ii = i + dx, jj = j + dz;
				if (ii < 0 || jj < 0 || ii >= GX || jj >= GZ || dolu[I(ii, jj)] == 255) continue;
				Vector2 o = Orta(I(ii, jj));
				float dd = (o.x - x) * (o.x - x) + (o.y - z) * (o.y - z);
				if (dd < bestD) { bestD = dd; bestK = I(ii, jj); }
			}
			if (bestK >= 0) return bestK;
		}
		return -1;
	}
	static void Koy(int k, float f)
	{
		if (yn >= yigin.Length - 1) return;
		int c = ++yn;
		// Sift-up: moves cheaper entries toward the root until the parent's cost is not larger.
		while (c > 1 && yiginF[c >> 1] > f) { yigin[c] = yigin[c >> 1]; yiginF[c] = yiginF[c >> 1]; c >>= 1; }
		yigin[c] = k; yiginF[c] = f;
	}
	static int Al()
	{
		// Requires yn > 0; the last entry is sifted down from the root.
		int r = yigin[1], son = yigin[yn]; float sonF = yiginF[yn]; yn--;
		int c = 1;
		while (2 * c <= yn)
		{
			int d = 2 * c;
			if (d < yn && yiginF[d + 1] < yiginF[d]) d++;
			if (yiginF[d] >= sonF) break;
			yigin[c] = yigin[d]; yiginF[c] = yiginF[d]; c = d;
		}
		yigin[c] = son; yiginF[c] = sonF;
		return r;
	}
	static float Tahmin(int a, int b)
	{
		int dx = Mathf.Abs(a % GX - b % GX), dz = Mathf.Abs(a / GX - b / GX);
		// Octile estimate in cells; dx=3, dz=5 gives 5 + 0.414*3 = 6.242.
		return dx <= dz ? dz + 0.414f * dx : dx + 0.414f * dz;
	}
	static bool AracVar(int k)
	{
		Vector2 o = Orta(k);
		foreach (var ar in araclar)
		{
			float dx = o.x - ar.x, dz = o.y - ar.y;
			// l is the sideways offset and f the offset along the vehicle's heading; the blocked
			// box is 2.35 by 4.5 half sizes.
			float l = dx * ar.z - dz * ar.w, f = dx * ar.w + dz * ar.z;
			if (Mathf.Abs(l) < 2.35f && Mathf.Abs(f) < 4.5f) return true;
		}
		return false;
	}
	public static bool Yol(Vector2 a, Vector2 b, List<Vector2> cikti)
	{
		cikti.Clear();
		araclar.Clear();
		foreach (var arac in Savas.I.araclar)
		{
			if (!arac || arac is Helikopter) continue;
			Vector3 p = arac.transform.position;
			float fi = arac.transform.eulerAngles.y * Mathf.Deg2Rad;
			// Only vehicles within 70 in z of the start are considered.
			if (Mathf.Abs(p.z - a.y) < 70f)
				araclar.Add(new Vector4(p.x, p.z, Mathf.Cos(fi), Mathf.Sin(fi)));
		}
		bool ara = true;
		foreach (var ar in araclar)
		{
			float t = Mathf.Clamp01(Vector2.Dot(new Vector2(ar.x, ar.y) - a, b - a) / Mathf.Max(0.01f, (b - a).sqrMagnitude));
			// Any vehicle within 5 m of the segment rules out the direct shortcut.
			if ((Vector2.Lerp(a, b, t) - new Vector2(ar.x, ar.y)).sqrMagnitude < 25f) ara = false;
		}
		if (ara && Duz(a, b)) { cikti.Add(b); return true; }
		int s = EnYakinAcik(a.x, a.y), end = EnYakinAcik(b.x, b.y);
		// With no usable start or end cell, b is returned as the only waypoint along with false.
		if (s < 0 || end < 0) { cikti.Add(b); return false; }
		damgaNo++; yn = 0;
		g[s] = 0f; ata[s] = -1; damga[s] = damgaNo; kapali[s] = false;
		Koy(s, Tahmin(s, end));
		// At most 9000 cells are expanded. rh keeps the cell with the smallest estimate, so an
		// unreachable goal still gives a partial path toward it.
		int patlama = 0, rh = s; float bestH = Tahmin(s, end); bool vardi = false;
		while (yn > 0 && patlama < 9000)
		{
			int c = Al();
			if (kapali[c] && damga[c] == damgaNo) continue; // eski kupasiz giris bu dalga icin cop
			kapali[c] = true; patlama++;
			if (c == end) { vardi = true; rh = c; break; }
			float h = Tahmin(c, end); if (h < bestH) { bestH = h; rh = c; }
			int cx = c % GX, cz = c / GX;
			for (int t = 0; t < 8; t++)
			{
				int nx = cx + DX[t], nz = cz + DZ[t];
				if (nx < 0 || nz < 0 || nx >= GX || nz >= GZ) continue;
				int k = I(nx, nz);
				if (dolu[k] == 255) continue;
				// A diagonal is refused when either side cell is solid, so paths never cut
				// obstacle corners.
				if (t > 3 && (dolu[I(cx, nz)] == 255 || dolu[I(nx, cz)] == 255)) continue;
				// The end cell is exempt so that a goal beside a vehicle stays reachable.
				if (araclar.Count > 0 && k != end && AracVar(k)) continue;
				// Envelope cells cost 1.7 times as much; a diagonal step into one costs 1.414*1.7
				// ≈ 2.40.
				float ng = g[c] + (t > 3 ? 1.414f : 1f) * (dolu[k] == 1 ? 1.7f : 1f);
				if (damga[k] == damgaNo && ng >= g[k]) continue;
				damga[k] = damgaNo; kapali[k] = false; g[k] = ng; ata[k] = c;
				// The 1.02 weight slightly overestimates, trading optimality for fewer expansions.
				Koy(k, ng + Tahmin(k, end) * 1.02f);
			}
		}
		ham.Clear();
		// Walks the parent links back from rh; the count cap stops any runaway loop.
		for (int c = rh; c >= 0 && ham.Count < N; c = ata[c]) ham.Add(Orta(c));
		ham.Reverse();
		if (ham.Count == 0) { cikti.Add(b); return false; }
		// The first point becomes the exact start instead of a cell centre.
		ham[0] = a;
		// On success, the goal is replaced by b itself if b's cell is open.
		if (vardi) ham[ham.Count - 1] = Acik(b.x, b.y) ? b : ham[ham.Count - 1];
		int sira = 0;
		while (sira < ham.Count - 1)
		{
			// Greedy shortening: looks up to 40 points ahead and backs off until the segment is
			// clear of both grid and vehicles; it stops after more than 40 waypoints.
			int en = Mathf.Min(ham.Count - 1, sira + 40);
			while (en > sira + 1 && (!Duz(ham[sira], ham[en]) || !AracsizDuz(ham[sira], ham[en]))) en--;
			cikti.Add(ham[en]); sira = en;
			if (cikti.Count > 40) break;
		}
		if (cikti.Count == 0) cikti.Add(b);
		return vardi;
	}
	static bool AracsizDuz(Vector2 a, Vector2 b)
	{
		if (araclar.Count == 0) return true;
		float len = (b - a).magnitude;
		// Samples every 0.6 m against a slightly smaller vehicle box than AracVar uses.
		int n = Mathf.Max(1, Mathf.CeilToInt(len / 0.6f));
		for (int s = 1; s <= n; s++)
		{
			Vector2 p = Vector2.Lerp(a, b, (float)s / n);
			foreach (var ar in araclar)
			{
				float dx = p.x - ar.x, dz = p.y - ar.y;
				float l = dx * ar.z - dz * ar.w, f = dx * ar.w + dz * ar.z;
				if (Mathf.Abs(l) < 2.2f && Mathf.Abs(f) < 4.4f) return false;
			}
		}
		return true;
	}
	static readonly List<Vector2> ham = new List<Vector2>(256);
	public static bool Atis(Vector3 a, Vector3 b, float hMin, Birim ben, Birim hedef)
	{
		// xz bounding box of the shot, used to skip distant obstacles and vehicles cheaply.
		float i0 = Mathf.Min(a.x, b.x), i1 = Mathf.Max(a.x, b.x), j0 = Mathf.Min(a.z, b.z), j1 = Mathf.Max(a.z, b.z);
		var engeller = Dunya.I.engeller;
		for (int i = 0; i < engeller.Count; i++)
		{
			var e = engeller[i];
			// Obstacles lower than hMin do not block.
			if (e.h < hMin) continue;
			float ke = e.a + e.b;
			if (e.m.x + ke < i0 || e.m.x - ke > i1 || e.m.y + ke < j0 || e.m.y - ke > j1) continue;
			float dax = (a.x - e.m.x) * e.u.x + (a.z - e.m.y) * e.u.y,
				day = -(a.x - e.m.x) * e.u.y + (a.z - e.m.y) * e.u.x,
				dbx = (b.x - e.m.x) * e.u.x + (b.z - e.m.y) * e.u.y,
				dby = -(b.x - e.m.x) * e.u.y + (b.z - e.m.y) * e.u.x;
			// The rectangle is shrunk to 90% so grazing shots along edges pass.
			if (Kesis(dax, day, dbx, dby, e.a * 0.9f, e.b * 0.9f)) return false;
		}
		if (Savas.I)
			foreach (var d in Savas.I.araclar)
			{
				// The shooter's and the target's own vehicles never block.
				if (!d || d == ben || d == hedef || d is Helikopter) continue;
				Transform t = d.transform;
				Vector3 mp = t.position;
				if (mp.x + 5f < i0 || mp.x - 5f > i1 || mp.z + 5f < j0 || mp.z - 5f > j1) continue;
				Vector3 ya = t.InverseTransformPoint(a), yb = t.InverseTransformPoint(b);
				// In vehicle space, a shot with both ends above 2.5 passes over.
				if (Mathf.Min(ya.y, yb.y) > 2.5f) continue;
				if (Kesis(ya.x, ya.z, yb.x, yb.z, 1.5f, 3.4f)) return false;
			}
		return true;
	}
	static bool Kesis(float ax, float ay, float bx, float by, float w, float h)
	{
		// Slab clipping of the segment parameter t in [0, 1] against the x and y bounds of a
		// centred rectangle.
		float tmin = 0f, tmax = 1f;
		float dx = bx - ax, dy = by - ay;
		if (Mathf.Abs(dx) < 1e-5f) { if (Mathf.Abs(ax) > w) return false; }
		else
		{
			float t1 = (-w - ax) / dx, t2 = (w - ax) / dx;
			if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
			tmin = Mathf.Max(tmin, t1); tmax = Mathf.Min(tmax, t2);
			if (tmin > tmax) return false;
		}
		if (Mathf.Abs(dy) < 1e-5f) { if (Mathf.Abs(ay) > h) return false; }
		else
		{
			float t1 = (-h - ay) / dy, t2 = (h - ay) / dy;
			if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
			tmin = Mathf.Max(tmin, t1); tmax = Mathf.Min(tmax, t2);
			if (tmin > tmax) return false;
		}
		// yalnız uçlara çok yakın temaslar sayılmaz
		return tmax > 0.02f && tmin < 0.985f;
	}
}
