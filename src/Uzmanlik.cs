/// <summary>
/// Holds two unit-kind enums and a static class of name, version and code-prefix string constants.
/// </summary>
public enum Etki { Piyade, Bombaci, Makineli, Keskin, Roketci, Topcu, Zirhli, Helikopter, Tank, HavaSaldirisi }

public static class OyunAdi
{
    public const string AD        = "Cephe Hattı";
    public const string AD_BUYUK  = "CEPHE HATTI";
    public const string SURUM     = "1.2.0";
    public const string KOD_ONEKI = "CP-";
    public const string TUM_ONEKI = "TO-";
    public const string OYUN      = "cephe";
}

/// <summary>
/// Integer values match Etki only up to Roketci, so casting between the two enums maps later kinds
/// differently.
/// </summary>
public enum Tur { Piyade, Bombaci, Makineli, Keskin, Roketci, Zirhli, Tank, Helikopter }
