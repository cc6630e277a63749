/*
 * Holds one group's shared state: team, members, a target point whose changes bump a counter, and
 * where and when contact last happened.
 */
using System.Collections.Generic;
using UnityEngine;

public class Manga
{
    public int takim;
    public readonly List<SAsker> uye = new List<SAsker>(6);
    public Vector3 kay;
    public Vector3 hedef;
    public Vector3 temasYer;
    public int surum;
    public bool hedefVar;
    /// <summary>
    /// Starts well before any Time.time value, so no contact counts as recent at first.
    /// </summary>
    public float temasT = -99f;
    public float dusun, hedefT;

    public void Hedef(Vector3 p)
    {
        // A point under 3 units (squared 9) from the current target is ignored, leaving surum and
        // hedefT unchanged.
        if (hedefVar && (p - hedef).sqrMagnitude < 9f) return;
        hedef = p;
        hedefVar = true;
        hedefT = Time.time;
        surum++;
    }

    public void Temas(Birim b)
    {
        temasYer = b.transform.position;
        temasT = Time.time;
    }
}
