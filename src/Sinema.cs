/*
 * Runs a scripted film shoot: a JSON plan list is read into Plan records, then a coroutine plays
 * each plan in turn, fixing the capture frame rate and writing one JPG per rendered frame into a
 * folder named after the plan. While a plan is running, LateUpdate places Camera.main every frame
 * from the current plan (su) and the plan time (t) that the coroutine advances, either following a
 * unit or holding a fixed base with drift. Baslat must be called first, because it creates the
 * component, reads the file, opens ses.csv and starts the coroutine. SesYaz reads the static
 * planAd and planKare, so each sound row carries the frame it belongs to. When all plans are done,
 * time settings are reset and the application quits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

// Çekim: plan listesi JSON dosyasından okunur. Her plan kare kare ekran görüntüsü
// olarak cikti/<plan>/k_*.jpg dosyalarına yazılır. Çekim süresince Time.captureFramerate
// fps'e sabitlenir; planın yavaşlatma eğrisi timeScale ile uygulanır.
// Ses: çalınan klipler o anki plan ve kare ile ses.csv dosyasına
// "plan;kare;klip;guc;ton;yan" satırı olarak yazılır.

[DefaultExecutionOrder(1000)]
public class Sinema : MonoBehaviour {
  public static Sinema I;

  class Plan {
    public string ad = "p";
    public string tip = "nokta"; // nokta | takip | ev | oyun
    public string hedef = "cephe";
    public string olay = "";     // "jet1" | "jet0" | "evcok" | "topcu0" | "topcu1", isteğe bağlı "@sn"
    public float sure = 3.0f;
    public float fov = 34f;
    public Vector3 ofs = new Vector3(0, 2, -10);
    public Vector3 bak = new Vector3(0, 1.5f, 0);
    public Vector3 kay;          // ofs/bak kayma oranı (sn başına m)
    // hız eğrisi: [x=plan süresine oran (0-1), y=hız çarpanı], noktalar arası yumuşak geçiş
    public List<Vector2> yavas = new List<Vector2>();
    public int oyunPlan = -1;    // Kamera.zorPlan
  }
  readonly List<Plan> planlar = new List<Plan>();
  /// <summary>
  /// boyut is the superSize passed to CaptureScreenshotAsTexture, so a 1920x1080 screen with boyut
  /// 2 gives 3840x2160 frames.
  /// </summary>
  int fps = 60, boyut = 2;
  float isinma = 8f;

  string cikti;
  Plan su;
  float t;
  Vector3 taban;
  Birim hedefB;
  Yikim.EvBilgi ev;
  bool olayYapildi;
  int kare;

  public static bool acik;
  public static void Baslat(string dosya, string cik) {
    GameObject g = new GameObject("Sinema");
    I = g.AddComponent<Sinema>();
    acik = true;
    I.cikti = cik;
    I.Oku(File.ReadAllText(dosya));
    // The folder cik must already exist, since ses.csv is opened there before any plan folder is
    // created.
    ses = new StreamWriter(Path.Combine(cik, "ses.csv")) { AutoFlush = true };
    ses.WriteLine("plan;kare;klip;guc;ton;yan");
    I.StartCoroutine(I.Cek());
  }

  /// <summary>
  /// Falls back to v unless o is a list of at least three numbers, so [1,2] leaves the default in
  /// place.
  /// </summary>
  static Vector3 V(object o, Vector3 v) {
    var a = o as List<object>;
    return a != null && a.Count >= 3 ? new Vector3(F(a[0]), F(a[1]), F(a[2])) : v;
  }
  /// <summary>
  /// Invariant culture keeps "1.5" readable on machines whose locale uses a decimal comma.
  /// </summary>
  static float F(object o) {
    return Convert.ToSingle(o, CultureInfo.InvariantCulture);
  }

  void Oku(string json) {
    var d = MiniJson.Nesne(json);
    object o;
    if (d.TryGetValue("fps", out o)) fps = (int)F(o);
    if (d.TryGetValue("boyut", out o)) boyut = (int)F(o);
    if (d.TryGetValue("isinma", out o)) isinma = F(o);
    // The "planlar" key is required, and plans run in the order they appear in the file.
    foreach (object po in (List<object>)d["planlar"]) {
      var p = (Dictionary<string, object>)po;
      Plan s = new Plan();
      object q;
      if (p.TryGetValue("ad", out q)) s.ad = (string)q;
      if (p.TryGetValue("tip", out q)) s.tip = (string)q;
      if (p.TryGetValue("hedef", out q)) s.hedef = (string)q;
      if (p.TryGetValue("olay", out q)) s.olay = (string)q;
      if (p.TryGetValue("sure", out q)) s.sure = F(q);
      if (p.TryGetValue("fov", out q)) s.fov = F(q);
      if (p.TryGetValue("oyunPlan", out q)) s.oyunPlan = (int)F(q);
      p.TryGetValue("ofs", out q); s.ofs = V(q, s.ofs);
      p.TryGetValue("bak", out q); s.bak = V(q, s.bak);
      p.TryGetValue("kay", out q); s.kay = V(q, Vector3.zero);
      // Points are kept in file order, and Hiz expects their x values to rise.
      if (p.TryGetValue("yavas", out q))
        foreach (object yo in (List<object>)q) {
          var y = (List<object>)yo;
          s.yavas.Add(new Vector2(F(y[0]), F(y[1])));
        }
      planlar.Add(s);
    }
  }

  /// <summary>
  /// Example: yavas (0,1),(0.5,0.2),(1,1), sure 4, t 1 gives u 0.25, which falls in the second
  /// segment with f 0.5, smoothstep 0.5, and speed 0.6. A u before the first point or after the
  /// last takes that point's y.
  /// </summary>
  float Hiz(Plan p, float t) {
    if (p.yavas.Count == 0) return 1;
    float u = t / Mathf.Max(0.01f, p.sure);
    if (u <= p.yavas[0].x) return p.yavas[0].y;
    for (int i = 1; i < p.yavas.Count; i++)
      if (u <= p.yavas[i].x) {
        Vector2 x0 = p.yavas[i - 1], x1 = p.yavas[i];
        float f = Mathf.InverseLerp(x0.x, x1.x, u);
        f = f * f * (3 - 2 * f);
        return Mathf.Lerp(x0.y, x1.y, f);
      }
    return p.yavas[p.yavas.Count - 1].y;
  }
  // çalınan her klip, o anki plan ve kare numarasıyla ses.csv'ye yazılır
  static StreamWriter ses;
  /// <summary>
  /// Rows are written only while a plan is active, because planAd is empty before the first plan
  /// and after the last.
  /// </summary>
  public static void SesYaz(string klip, float guc, float ton, float yan) {
    if (ses != null && planAd.Length > 0)
      ses.WriteLine(planAd + ";" + planKare + ";" + klip + ";"
        + guc.ToString("0.000", CultureInfo.InvariantCulture) + ";"
        + ton.ToString("0.000", CultureInfo.InvariantCulture) + ";"
        + yan.ToString("0.00", CultureInfo.InvariantCulture));
  }
  static string planAd = "";
  static int planKare;

  IEnumerator Cek() {
    // With captureFramerate set, game time advances timeScale/fps per frame, so a speed of 0.25 at
    // 60 fps moves the scene 1/240 s per saved frame.
    Time.captureFramerate = fps;
    // ısınma: sahne oturana kadar isinma saniyesi beklenir
    float bas = Time.time;
    while (Time.time - bas < isinma) yield return null;
    foreach (Plan p in planlar) {
      su = p;
      t = 0; olayYapildi = false; kare = 0; planAd = p.ad;
      Hazirla(p);
      string kl = Path.Combine(cikti, p.ad);
      Directory.CreateDirectory(kl);
      if (p.tip == "oyun") Kamera.I.zorPlan = p.oyunPlan;
      // A plan yields ceil(sure*fps) frames, so sure 3 at fps 60 gives k_00000 through k_00179.
      while (t < p.sure) {
        Time.timeScale = Hiz(p, t);
        planKare = kare;
        if (!olayYapildi && p.olay.Length > 0) {
          string[] oy = p.olay.Split('@');
          float zaman = oy.Length > 1 ? F(oy[1]) : 0;
          if (t >= zaman) {
            olayYapildi = true;
            Olay(oy[0]);
          }
        }
        // Waiting for end of frame makes the capture include the camera pose set in LateUpdate.
        yield return new WaitForEndOfFrame();
        Texture2D img = ScreenCapture.CaptureScreenshotAsTexture(boyut);
        File.WriteAllBytes(Path.Combine(kl, "k_" + kare.ToString("00000") + ".jpg"), img.EncodeToJPG(93));
        // Each frame creates a new texture, so it is destroyed right after encoding.
        UnityEngine.Object.Destroy(img);
        kare++;
        // Fiziksel zaman timeScale ile kayar (yavas), kaydin karesi fps'de eklenir — film TAM plan suresinde biter
        t = (float)kare / fps;
      }
      Kamera.I.zorPlan = -1;
      Debug.Log("SINEMA plan " + p.ad + " " + kare + " kare");
    }
    planAd = ""; Time.timeScale = 1; Time.captureFramerate = 0;
    ses?.Close(); ses = null;
    Debug.Log("SINEMA bitti");
    Application.Quit();
  }

  /// <summary>
  /// The base is the ground point on the road at the front line F. An "ev" plan moves it to a house
  /// 6 m ahead, or 18 m for "arka", and turns it by the house angle.
  /// </summary>
  void Hazirla(Plan p) {
    float zf = Savas.I.F;
    hedefB = null; ev = null;
    taban = Dunya.Yere(Dunya.Yol(zf), zf, 0);
    tabanR = Quaternion.identity;
    if (p.tip == "ev") {
      // cephenin önündeki (ya da "arka" ise daha ilerideki) evi seç
      int adim = p.hedef == "arka" ? 18 : 6;
      ev = Yikim.I.EvSec(zf + adim);
      if (ev != null) {
        taban = ev.m; taban.y = Dunya.H(ev.m.x, ev.m.z); tabanR = Quaternion.Euler(0, ev.aci, 0);
      }
    }
    if (p.tip == "takip") hedefB = Hedef(p.hedef);
    // Zero marks the smoothed points as unset, so the first LateUpdate snaps to them.
    sp = Vector3.zero; sb = Vector3.zero;
  }

  // Takipte yumuşatılan hedef noktaları — ilk karede anında atla, sonra süzül
  Vector3 sp, sb;

  /// <summary>
  /// "tank:1" means type tank on team 1, and with no ":" any team matches. Each pass keeps the unit
  /// whose z is closest to the front line F. The first pass scans vehicles, with a type filter only
  /// for heli, tank and zirhli. For other names the pedestrian passes run only if it finds nothing.
  /// Those passes first try units matching the type away from vehicles, then any pedestrian.
  /// </summary>
  Birim Hedef(string h) {
    string[] par = h.Split(':');
    int takim = par.Length > 1 ? int.Parse(par[1]) : -1;
    Birim en = null;
    foreach (Birim b in Savas.I.araclar)
      if (b && b.canli && (takim < 0 || b.takim == takim) &&
          (par[0] == "heli" ? b is Helikopter : par[0] == "tank" ? b.tur == Tur.Tank :
           par[0] == "zirhli" ? b.tur == Tur.Zirhli : true) &&
          (en == null || Mathf.Abs(b.transform.position.z - Savas.I.F) < Mathf.Abs(en.transform.position.z - Savas.I.F)))
        en = b;
    if (en == null && par[0] != "heli" && par[0] != "tank" && par[0] != "zirhli") {
      // o taraftaki en yakın yaya — araçlardan uzakta olanı
      string tur = par[0] == "asker" ? "" : par[0];
      foreach (Birim b in Savas.I.canli[takim < 0 ? 0 : takim])
        if (b && !b.Arac && b.canli && (tur.Length == 0 || b.tur.ToString().ToLowerInvariant() == tur) &&
            AractanUzak(b.transform.position) &&
            (en == null || Mathf.Abs(b.transform.position.z - Savas.I.F) < Mathf.Abs(en.transform.position.z - Savas.I.F)))
          en = b;
    }
    // o taraftaki en yakın yaya — son çare
    if (en == null && par[0] != "heli" && par[0] != "tank" && par[0] != "zirhli")
      foreach (Birim b in Savas.I.canli[takim < 0 ? 0 : takim])
        if (b && !b.Arac && b.canli &&
            (en == null || Mathf.Abs(b.transform.position.z - Savas.I.F) < Mathf.Abs(en.transform.position.z - Savas.I.F)))
          en = b;
    return en;
  }

  // Konum, canlı bir aracın 9 m yakınında değilse true
  static bool AractanUzak(Vector3 p) {
    // Compares squared distances against 81 to avoid square roots.
    foreach (Birim b in Savas.I.araclar)
      if (b && b.canli && (b.transform.position - p).sqrMagnitude < 9f * 9f) return false;
    return true;
  }

  /// <summary>
  /// Unrecognised event names do nothing.
  /// </summary>
  void Olay(string o) {
    Savas s = Savas.I;
    if (o == "jet0") JetGecis.Baslat(0, false, "Deneme");
    else if (o == "jet1") JetGecis.Baslat(1, false, "Deneme");
    else if (o == "topcu0") s.Topcu(0, "Deneme");
    else if (o == "topcu1") s.Topcu(1, "Deneme");
    else if (o == "evcok") {
      if (ev != null) Yikim.I.EvCokert(ev);
      else Yikim.I.DenemeCok(); // seçili ev yoksa deneme yıkımı
    }
  }

  void LateUpdate() {
    // The execution order of 1000 lets this camera placement run after other LateUpdate scripts.
    // Plans of type "oyun" leave the camera to the game.
    if (!acik || su == null || su.tip == "oyun") return;
    Camera cam = Camera.main;
    if (!cam) return;
    Vector3 ham, kime; float fov = su.fov;
    if (su.tip == "takip") {
      // If the target dies mid-plan, a new one is picked with the same rule.
      if (!hedefB || !hedefB.canli) {
        Birim e = Hedef(su.hedef);
        if (e) hedefB = e;
      }
      if (!hedefB) return;
      Transform a = hedefB.transform;
      // Only the target's yaw is used, so a vehicle's pitch or roll does not tilt the shot.
      Quaternion r = Quaternion.Euler(0, a.eulerAngles.y, 0);
      ham = a.position + r * (su.ofs + su.kay * t);
      kime = a.position + r * su.bak;
      if (sp == Vector3.zero) { sp = ham; sb = kime; }
      // Exponential smoothing uses unscaled time so slow motion does not slow the camera. At dt
      // 1/60 the position closes about 9.5% of the gap per frame.
      sp = Vector3.Lerp(sp, ham, 1 - Mathf.Exp(-Time.unscaledDeltaTime * 6));
      sb = Vector3.Lerp(sb, kime, 1 - Mathf.Exp(-Time.unscaledDeltaTime * 8));
      ham = sp; kime = sb;
    } else {
      // sabit konum, isteğe bağlı kayma (plan başına sn'de m)
      ham = taban + tabanR * (su.ofs + su.kay * t);
      // bak drifts by the same kay as ofs, so a drifting shot keeps its viewing direction.
      kime = taban + tabanR * (su.bak + su.kay * t);
      if (su.hedef == "jet") {
        GameObject go = GameObject.Find("Jet");
        if (go && go.transform.childCount > 0) {
          Vector3 jp = go.transform.GetChild(0).position;
          // On the first sighting of the jet the look point snaps to it, then eases after it at
          // rate 5.
          if (sb == Vector3.zero) sb = jp;
          sb = Vector3.Lerp(sb, jp, 1 - Mathf.Exp(-Time.unscaledDeltaTime * 5));
          kime = sb;
        }
      }
    }
    // kamera zeminin altına inmesin
    float zemin = Dunya.H(ham.x, ham.z) + 0.35f;
    // Keeps the camera at least 0.35 m above the terrain height under it.
    if (ham.y < zemin) ham.y = zemin;
    cam.transform.position = ham;
    cam.transform.rotation = Quaternion.LookRotation(kime - ham, Vector3.up);
    cam.fieldOfView = fov;
  }
  Quaternion tabanR = Quaternion.identity;
}
