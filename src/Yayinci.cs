using UnityEngine;
using UnityEngine.InputSystem;

// Canlı anlatım için kısayollar — çekim motoru Sinema.cs'ten bağımsız.
//
// F  →  işaret fişeği (3 şerit)
// D  →  drone görünümü (Kamera.Drone)
// S  →  renkli duman sis (4 şerit)
// J  →  tam jet geçişi (taraf rastgele)
// 1  →  "hoş geldiniz"   2 → "teşekkürler"   T → nasıl oynanır tablosu (8 sn)
public class Yayinci : MonoBehaviour {
  /// <summary>
  /// One cooldown slot per effect: 0 F, 1 D, 2 S, 3 J. Starting at -99 lets the first press work at
  /// once.
  /// </summary>
  readonly float[] son = new float[4] { -99, -99, -99, -99 };
  bool Hazir(int i, float ara) {
    // unscaledTime keeps slow motion from stretching cooldowns.
    if (Time.unscaledTime - son[i] < ara) return false;
    son[i] = Time.unscaledTime; return true;
  }

  void Update() {
    Keyboard k = Keyboard.current;
    // Keys are ignored until the battle starts and while the menu is open.
    if (k == null || !Savas.I || !Savas.I.basladi || Arayuz.I.menuAcik) return;
    // The else-if chain handles at most one key per frame.
    if (k.fKey.wasPressedThisFrame) Yap("F");
    else if (k.dKey.wasPressedThisFrame) Yap("D");
    else if (k.sKey.wasPressedThisFrame) Yap("S");
    else if (k.jKey.wasPressedThisFrame) Yap("J");
    else if (k.digit1Key.wasPressedThisFrame || k.numpad1Key.wasPressedThisFrame) {
      // Greetings and the panel have no cooldown.
      Arayuz.I.Selam("HOŞ GELDİNİZ");
      Seslendirme.I?.Yayinci("1");
    }
    else if (k.digit2Key.wasPressedThisFrame || k.numpad2Key.wasPressedThisFrame) {
      Arayuz.I.Selam("TEŞEKKÜRLER");
      Seslendirme.I?.Yayinci("2");
    }
    else if (k.tKey.wasPressedThisFrame) {
      Arayuz.I.TabloGoster(8f);
      Seslendirme.I?.Yayinci("T");
    }
  }
  /// <summary>
  /// These hint lines must match the keys handled in Update.
  /// </summary>
  public const string TUSLAR = "F işaret fişeği   ·   D drone çekimi   ·   S sis   ·   J jet geçişi";
  public const string TUSLAR2 = "1 hoş geldiniz   ·   2 teşekkürler   ·   T nasıl oynanır (8 sn)   ·   Esc menü";

  public void Yap(string e) {
    float f = Savas.I.F;
    if (e == "F") { // işaret fişeği — 3 şerit
      if (!Hazir(0, 6)) return;
      // Three flares at road offsets −6, 0, 6 with ±1.5 jitter, each 0.55 s after the previous.
      for (int r = 0; r < 3; r++) Efekt.I.Fisek(
        Dunya.Yere(Dunya.Yol(f) + (r - 1) * 6 + Random.Range(-1.5f, 1.5f), f + Random.Range(-2f, 9f), 1.4f),
        2, r * 0.55f);
    }
    else if (e == "D") { // drone görünümü
      if (!Hazir(1, 12)) return;
      Kamera.I.Drone();
    }
    else if (e == "S") { // renkli duman sis — 4 şerit
      if (!Hazir(2, 9)) return;
      // Four smoke plumes at offsets −6.3, −2.1, 2.1, 6.3, each 0.25 s after the previous.
      for (int r = 0; r < 4; r++) Efekt.I.TakimDumani(Dunya.Yere(Dunya.Yol(f) + (r - 1.5f) * 4.2f, f + Random.Range(-1.5f, 1.5f), 0.2f), 2, 6, r * 0.25f);
    }
    else if (e == "J") { // tam jet geçişi — taraf rastgele
      if (!Hazir(3, 12)) return;
      JetGecis.Baslat(Random.value < 0.5f ? 0 : 1, true, null);
    }
  }
}
