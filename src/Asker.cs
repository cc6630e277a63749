/*
 * Pools soldier objects per team, builds each one once from a loaded model with weapon meshes and
 * three LOD renderers, and then runs a per-step state machine with three modes: moving along a
 * path, holding a position, and dead. Al reuses a pooled instance or builds one with Yarat, then
 * Baslat resets the per-life state and calls HedefSec to choose a goal, followed by YolBul to plan
 * a path to it. The Kare override handles target tracking, periodic decisions in Dusun, and either
 * Yuru or Mevzi, then writes the transform. LateUpdate later twists the spine bones on top of the
 * animated pose. Cover slots claimed in Savas.I.siperDolu are released through Birak whenever a
 * soldier leaves, dies or is cleared.
 */
using System.Collections.Generic;
using UnityEngine;

public class Asker:Birim{
  public struct Durum{public float hiz,oran,fark,bel;public bool kos,yerinde,ates,icinde;public int durum;public Vector3 yer;}
  /// <summary>
  /// One stack per team index, so takim must be 0 or 1. Al pops from it, while both the death
  /// sequence and Temizle push back onto it.
  /// </summary>
  static readonly Stack<Asker>[] havuz={new Stack<Asker>(),new Stack<Asker>()};
  /// <summary>
  /// Scratch lists shared by every instance; YolBul refills them on each call, so their contents
  /// are only meaningful during that call.
  /// </summary>
  static readonly List<Vector2> ara=new(48),gecici=new(96);
  /// <summary>
  /// Filled once on the first Yarat call with four keys; Baslat looks up the weapon mesh here by
  /// tur.
  /// </summary>
  static readonly Dictionary<string,Mesh> silahMesh=new();
  static int H(string s){return Animator.StringToHash(s);}
  /// <summary>
  /// Hashed once so that Oyna can compare the current state in durumH as an int.
  /// </summary>
  static readonly int H_dur=H("dur"),H_kos=H("kos"),H_depar=H("depar"),H_yuru=H("yuru"),
    H_comel=H("comel"),H_comelyuk=H("comelyuk"),H_comelyuru=H("comelyuru"),H_siper=H("siper"),
    H_sarjor=H("sarjor"),H_sarjordur=H("sarjordur"),H_yat=H("yat"),H_ol=H("ol"),H_roket=H("roket"),
    H_bomba=H("bomba"),H_zafer=H("zafer"),P_hiz=H("hiz");
  /// <summary>
  /// Reference speeds that Adim divides by to set the animation rate. For example, 2.87 m/s while
  /// running gives 2.87/5.74 = 0.5, which is then clamped up to 0.52.
  /// </summary>
  const float V_YURU=0.94f,V_KOS=5.74f,V_DEPAR=8.56f,V_COMELYURU=0.8f;

  enum D{Kos,Siper,Ol};
  enum P{Ayakta,ComelYuk,Comel,Yat,Saklan,Sarjor}

  /// <summary>
  /// d is the top-level mode; poz only matters in Siper mode, since Govde and BasYuk test d first.
  /// </summary>
  D d;P poz;
  Animator an;
  Transform kemik,kemikHazir,kemikRoket,silahT,kalca,bel1,bel2,model;
  MeshFilter silahMF;
  LODGroup lod;Renderer[] kaplama;int durumH;
  /// <summary>
  /// yol holds the path points and yolI the next waypoint. siperNo indexes both Dunya.I.siperler
  /// and Savas.I.siperDolu, and is -1 when no slot is held.
  /// </summary>
  readonly List<Vector2> yol=new(48);int siperNo=-1;

  /// <summary>
  /// tepki decays to 0 at 7 per second and offsets the weapon. bastirma is capped at 1.5 and decays
  /// at 0.35 per second. takilma counts time spent moving below 30% of the desired speed.
  /// </summary>
  float dogusT,x,z,yon,donHiz,hizS,dusun,atisT,oluT,yerlesT,tepki,yanal,kalkT,pozT,bastirma,hizYuru,dusY;
  Vector2 v;
  int seri,mermi,yolI;
  float takilma;int takilmaSay;

  Vector3 hedefYer;bool siperli;float siperH;
  Birim hedef;float hedefT,gorusT,gorusuzT;bool gorus,donuyor;
  /// <summary>
  /// Each group holds a desired angle, its smoothed value and its SmoothDamp velocity. Mevzi sets
  /// the desired values and LateUpdate smooths and applies them.
  /// </summary>
  float bukIste,bukS,bukH,egIste,egS,egH;
  public override bool Siperde=>d==D.Siper&&(siperli||poz==P.Yat);
  bool YuksekSiper=>siperli&&siperH>1.36f;
  /// <summary>
  /// Aim height that other units use, for example Mevzi aims at hedef.Govde. It is 1.15 while
  /// moving; in Siper it ranges from 0.32 prone up to 1.25 standing.
  /// </summary>
  public override Vector3 Govde=>transform.position+Vector3.up*(d!=D.Siper?1.15f:poz==P.Yat?0.32f:poz==P.Saklan&&!YuksekSiper?0.55f:poz==P.Comel||poz==P.Sarjor?0.82f:poz==P.ComelYuk?1f:1.25f);
  /// <summary>
  /// Eye height, used as the origin for the sight test in HedefKare and for the aim vector in
  /// Mevzi.
  /// </summary>
  float Goz=>poz==P.Yat?0.38f:poz==P.Comel||poz==P.Sarjor?0.95f:poz==P.ComelYuk?1.17f:1.5f;
  public override float Agirlik=>tur==Tur.Makineli?3.2f:tur==Tur.Keskin?2.6f:tur==Tur.Roketci?2.4f:tur==Tur.Bombaci?1.4f:1f;
  public float BasYuk=>d!=D.Siper?1.8f:poz==P.Yat?0.55f:poz==P.Saklan&&!YuksekSiper?1f:poz==P.Comel||poz==P.Sarjor?1.25f:poz==P.ComelYuk?1.5f:1.8f;
  /// <summary>
  /// Requires at least 0.6 s settled, no hiding or reloading pose, and no turn in progress.
  /// </summary>
  public bool Mevzide=>d==D.Siper&&yerlesT>0.6f&&poz!=P.Saklan&&poz!=P.Sarjor&&!donuyor;
  public bool HedefVar=>hedef!=null&&hedef.canli&&gorus;
  public bool Yatiyor=>d==D.Siper&&poz==P.Yat;
  public Vector3 HedefYeri=>hedef!=null?hedef.transform.position:transform.position+transform.forward*10f;
  public Vector3 GovdeYer=>kalca?kalca.position:transform.position+Vector3.up;
  public bool Vucut=>d==D.Ol;
  public Animator Anim=>an;
  public Transform Silah=>silahT;
  public Transform SilahKemik=>kemik;

  /// <summary>
  /// A reused instance keeps its team, body variant and renderers; only the state reset by Baslat
  /// changes.
  /// </summary>
  public static Asker Al(int takim,Tur tur,Vector3 yer,string isim)
  {Asker a;
   if(havuz[takim].Count>0){a=havuz[takim].Pop();a.gameObject.SetActive(true);}
   else a=Yarat(takim);
   a.Baslat(tur,yer,isim);return a;}
  /// <summary>
  /// Pre-builds n inactive soldiers for each of the two teams.
  /// </summary>
  public static void Isit(int n)
  {for(int t=0;t<2;t++)for(int i=0;i<n;i++){var a=Yarat(t);a.gameObject.SetActive(false);havuz[t].Push(a);}}
  static GameObject kaynak;
  static RuntimeAnimatorController kontrol;
  /// <summary>
  /// Global counter: sayac++%3 gives body variants 0, 1, 2 in creation order across both teams, so
  /// the fourth soldier built gets variant 0.
  /// </summary>
  static int sayac;

  static Asker Yarat(int takim)
  {if(!kaynak){kaynak=Resources.Load<GameObject>("Model/asker");kontrol=Resources.Load<RuntimeAnimatorController>("Model/AskerAnim");
     foreach(var s in new[]{"tufek","makineli","keskin","roketatar"})
       silahMesh[s]=Resources.Load<GameObject>("Model/silah_"+s).GetComponentInChildren<MeshFilter>().sharedMesh;}
   var g=new GameObject("asker"+takim);
   var a=g.AddComponent<Asker>();a.takim=takim;
   // This int selects the body mesh variant and is unrelated to the Tur passed to Baslat.
   int tur=sayac++%3;
   var m=Object.Instantiate(kaynak,g.transform);
   // Turns the model 180° about Y so that its front matches the object's forward.
   m.transform.localRotation=Quaternion.Euler(0,180,0);
   a.model=m.transform;
   a.an=m.GetComponent<Animator>();if(!a.an)a.an=m.AddComponent<Animator>();
   // Root motion is off because position comes from x and z in code; bones are not updated while
   // offscreen.
   a.an.runtimeAnimatorController=kontrol;a.an.applyRootMotion=false;a.an.cullingMode=AnimatorCullingMode.CullUpdateTransforms;
   var mzV=Birim.AskerMalz(takim,tur,0);
   SkinnedMeshRenderer r0=null,r1=null,r2=null;
   var tip="asker"+tur;
   // Keeps only the renderers named for the chosen variant and its _lod1 and _lod2 versions, and
   // destroys the rest. kaplama later holds these three for visibility tests.
   foreach(var r in m.GetComponentsInChildren<SkinnedMeshRenderer>(true))
   {if(r.name==tip)r0=r;else if(r.name==tip+"_lod1")r1=r;else if(r.name==tip+"_lod2")r2=r;
    else{Object.DestroyImmediate(r.gameObject);continue;}
    r.sharedMaterial=mzV;r.updateWhenOffscreen=false;
    // A fixed box is used because updateWhenOffscreen is off, so the bounds never follow the
    // animated pose.
    r.localBounds=new Bounds(new Vector3(0,0,1),new Vector3(2.6f,2.6f,2.8f));
    r.quality=SkinQuality.Bone4;r.skinnedMotionVectors=false;}
   foreach(var t in m.GetComponentsInChildren<Transform>(true))
   {if(t.name=="silah")a.kemik=t;else if(t.name=="silah_hazir")a.kemikHazir=t;else if(t.name=="silah_roket")a.kemikRoket=t;
    else if(t.name=="pelvis")a.kalca=t;else if(t.name=="spine_02")a.bel1=t;else if(t.name=="spine_03")a.bel2=t;}
   // The weapon is a separate object so that Oyna can move it between three bones.
   a.silahT=new GameObject("silahMesh").transform;
   a.silahT.SetParent(a.kemik,false);
   a.silahMF=a.silahT.gameObject.AddComponent<MeshFilter>();
   var sr=a.silahT.gameObject.AddComponent<MeshRenderer>();sr.sharedMaterial=Birim.SilahMalz();
   a.lod=g.AddComponent<LODGroup>();a.kaplama=new Renderer[]{r0,r1,r2};
   // The weapon renderer is listed in every level so it switches with the body. Levels change at
   // 5.5%, 2.2% and 0.3% screen height, and the soldier is culled below that.
   a.lod.SetLODs(new[]{new LOD(0.055f,new Renderer[]{r0,sr}),new LOD(0.022f,new Renderer[]{r1,sr}),new LOD(0.003f,new Renderer[]{r2,sr})});
   a.lod.size=2f;
   a.lod.localReferencePoint=new Vector3(0,1,0);
   return a;
  }

  /// <summary>
  /// Order matters: HedefSec needs yanal and the team direction set above, and YolBul needs the
  /// hedefYer that HedefSec writes.
  /// </summary>
  void Baslat(Tur t,Vector3 yer,string ad)
  {
   tur=t;
   isim=ad??"";isimT=0f;
   canli=true;
   // Piyade, the default Tur, gets 4.2 health.
   canTam=t==Tur.Makineli?6.5f:t==Tur.Piyade?4.2f:5f;dogusT=Time.time;can=canTam;
   x=yer.x;z=yer.z;d=D.Kos;
   hedef=null;hedefT=0;gorusT=0;gorus=false;
   // Staggers soldiers: the first shot comes after 0.2–1.4 s, and starting ammo is 12–29 because
   // the int Random.Range excludes its upper bound.
   atisT=Random.Range(.2f,1.4f);seri=0;tepki=0;dusY=0;oluT=0;yanal=Random.Range(-1f,1f);hizYuru=Random.Range(V_YURU,1.07f);mermi=Random.Range(12,30);bastirma=0;
   hizS=4.5f;kalkT=0;takilma=0;takilmaSay=0;donuyor=false;
   bukS=bukIste=bukH=egS=egIste=egH=0;zaferde=kacis=false;
   poz=P.Ayakta;siperli=false;
   // Bombaci and any other unlisted type fall back to the tufek mesh.
   silahMF.sharedMesh=silahMesh[t==Tur.Makineli?"makineli":t==Tur.Keskin?"keskin":t==Tur.Roketci?"roketatar":"tufek"];
   yon=takim==0?0:180;
   v=new Vector2(0,Yon*4.5f);
   transform.SetPositionAndRotation(Dunya.Yere(x,z),Quaternion.Euler(0,yon,0));
   transform.localScale=Vector3.one*Random.Range(.97f,1.04f);
   Bez.Kapat(this);//onceki omrun agirliklari kalmasin
   // Rebind clears the pose from the previous life. Resetting durumH to 0 makes Oyna accept H_kos,
   // and passing 0 makes it Play at a random phase so pooled soldiers are out of step.
   an.enabled=true;an.Rebind();
   durumH=0;Oyna(H_kos,0);
   an.SetFloat(P_hiz,V_COMELYURU);
   HedefSec(true);
   YolBul();
  }

  /// <summary>
  /// Does nothing when h is already the current state, which is why callers such as BombaBit clear
  /// durumH to force a replay. The four one-shot states pass a zero time offset so they start from
  /// the beginning.
  /// </summary>
  public void Oyna(int h,float gecis=.22f)
  {if(durumH==h)return;
   durumH=h;
   if(gecis<=0)an.Play(h,0,Random.value);
   else an.CrossFadeInFixedTime(h,gecis,0,h==H_ol||h==H_sarjor||h==H_sarjordur||h==H_bomba?0f:float.NegativeInfinity);
   // Parent choice: kos, depar and bomba use kemikHazir, roket uses kemikRoket, and every other
   // state uses kemik.
   silahT.SetParent((h==H_kos||h==H_depar||h==H_bomba)?kemikHazir:h==H_roket?kemikRoket:kemik,false);
   silahT.localPosition=Vector3.zero;silahT.localRotation=Quaternion.identity;
  }

  void HedefSec(bool ilk)
  {float ro=Savas.I.F;
   float iz=tur==Tur.Keskin?Random.Range(11f,18f):tur==Tur.Roketci?Random.Range(5f,12f):tur==Tur.Makineli?Random.Range(4f,10f):Random.Range(2.2f,11f);
   float hz=ro-Yon*iz;
   float hx=Dunya.Yol(hz)+Savas.KoridorX(ref yanal,ilk,hz);
   siperli=false;siperH=0;
   var siperler=Dunya.I.siperler;float eb=64;int bi=-1;
   // Candidate slots must be intact, face the team, lie 1.2 to 13.5 ahead (20 for Keskin), be
   // free, and sit within corridor width + 1.5. Roketci skips any slot taller than 0.78.
   for(int i=0;i<siperler.Count;i++){var sp=siperler[i];if(sp.yok||sp.yon*Yon<0)continue;
     float m=(ro-sp.p.z)*Yon;if(m<1.2f||m>(tur==Tur.Keskin?20:13.5f)||Savas.I.siperDolu[i])continue;
     if(tur==Tur.Roketci&&sp.h>0.78f)continue;
     if(Mathf.Abs(sp.p.x-Dunya.Yol(sp.p.z))>Savas.Genislik(sp.p.z)+1.5f)continue;
     // z is weighted by 0.7, so lateral offset counts more. Because eb starts at 64, only slots
     // within 8 units on this score qualify, and none may lie within 1.05 of a teammate's goal.
     float dx=sp.p.x-hx,dz=sp.p.z-hz;float dd=dx*dx+dz*dz*0.7f;
     if(dd<eb&&!YerDolu(sp.p,1.05f)){eb=dd;bi=i;}}
   // Releases the old slot before claiming, so re-choosing the same index leaves it marked as
   // taken.
   Birak();
   // A found slot is taken 85% of the time; otherwise the soldier picks an open spot.
   if(bi>=0&&Random.value<0.85f)
   {siperNo=bi;Savas.I.siperDolu[bi]=true;hedefYer=siperler[bi].p;siperli=true;siperH=siperler[bi].h;}
   else{float bx=hx,bz=hz;
     // Up to 9 tries for an open spot that is clear of teammates' goals. If every try fails, the
     // last candidate is still passed through Cik and used.
     for(int k=0;k<9;k++){if(Harita.Acik(bx,bz)&&!YerDolu(new Vector3(bx,0,bz),1.5f))break;
       yanal=Random.Range(-1f,1f);bz=ro-Yon*(iz+Random.Range(-1.5f,2.5f));bx=Dunya.Yol(bz)+Savas.KoridorX(ref yanal,true,bz);}
     Dunya.I.Cik(ref bx,ref bz,.5f,0);hedefYer=Dunya.Yere(bx,bz);}
  }

  /// <summary>
  /// For goals more than 14 units away in z, places 1 intermediate point (or 2 beyond 30) at a
  /// random lateral offset inside the corridor width minus 1.3. For example, with len 20 the point
  /// lands 0.36–0.65 of the way along.
  /// </summary>
  void YolBul()
  {yolI=0;Vector2 a=new(x,z),b=new(hedefYer.x,hedefYer.z);
   float len=Mathf.Abs(b.y-a.y);
   if(len>14)
   {float ti=Random.Range(-1f,1f);
     gecici.Clear();
     Vector2 cur=a;
     int n=len>30?2:1;
     bool ilerledi=true;
     // Stops at the first intermediate point that fails all 4 tries; legs already accepted are
     // kept.
     for(int i=1;i<=n&&ilerledi;i++){ilerledi=false;
       for(int k=0;k<4;k++){
         float t=(i-0.5f+Random.Range(-.12f,.18f))/n*(n==1?.95f:1);
         float zz=Mathf.Lerp(a.y,b.y,t);
         float xx=Dunya.Yol(zz)+Mathf.Clamp(ti+Random.Range(-.22f,.22f),-1,1)*(Dunya.Genislik(zz)-1.3f);
         if(!Harita.Acik(xx,zz)){ti=Random.Range(-1f,1f);continue;}
         var cand=new Vector2(xx,zz);
         if(!Harita.Yol(cur,cand,ara)){ti=Random.Range(-1f,1f);continue;}
         gecici.AddRange(ara);cur=cand;ilerledi=true;break;}}
     // The last leg goes into yol and the collected earlier legs are put in front of it. If no
     // point was accepted, the direct path is used instead.
     if(gecici.Count>0){Harita.Yol(cur,b,yol);yol.InsertRange(0,gecici);return;}}
   Harita.Yol(a,b,yol);
  }

  /// <summary>
  /// Compares against teammates' goals rather than their positions, ignoring the dead. Any vehicle
  /// except Helikopter blocks a 2.8 × 4.8 box around itself.
  /// </summary>
  bool YerDolu(Vector3 p,float r)
  {var lar=Savas.I.canli[takim];r*=r;
   for(int i=0;i<lar.Count;i++)
   {if(lar[i]==this)continue;
     if(lar[i] is Asker ou&&ou.d!=D.Ol){float dx=ou.hedefYer.x-p.x,dz=ou.hedefYer.z-p.z;if(dx*dx+dz*dz<r)return true;}}
   foreach(var a in Savas.I.araclar)
   {if(!a||a is Helikopter)continue;
     float dx=a.transform.position.x-p.x,dz=a.transform.position.z-p.z;
     if(Mathf.Abs(dx)<2.8f&&Mathf.Abs(dz)<4.8f)return true;}
   return false;
  }

  void Birak(){if(siperNo>=0){Savas.I.siperDolu[siperNo]=false;siperNo=-1;}}

  /// <summary>
  /// Delay before moving: 0.62 s from prone with a comel crossfade, 0.26 s from Saklan, and 0.08 s
  /// otherwise.
  /// </summary>
  void Kalk()
  {bool yatti=poz==P.Yat||poz==P.Saklan;
   HedefSec(false);YolBul();
   d=D.Kos;donuyor=false;v=Vector2.zero;hizS=0;
   kalkT=poz==P.Yat?0.62f:yatti?0.26f:0.08f;if(poz==P.Yat)Oyna(H_comel,0.55f);
   takilma=0;
  }
  public void SiperYikildi(int no)
  {if(siperNo!=no||!canli||d==D.Ol||zaferde||kacis)return;
   siperNo=-1;siperli=false;
   if(d==D.Siper)Kalk();
   else{HedefSec(false);YolBul();}
  }
  /// <summary>
  /// Maps cover height to a pose: above 1 gives Ayakta, above 0.7 gives ComelYuk, and anything
  /// lower gives Comel. For example, 0.8 gives ComelYuk.
  /// </summary>
  P AtisPozu()=>siperH>1f?P.Ayakta:siperH>0.7f?P.ComelYuk:P.Comel;
  void Poz(P p)
  {poz=p;pozT=0;donuyor=false;PozOyna();}
  void PozOyna()
  {switch(poz)
    {case P.Ayakta:Oyna(siperli&&siperH>1f?H_dur:H_comelyuk,0.28f);break;
     case P.ComelYuk:Oyna(H_comelyuk,0.26f);break;
     case P.Comel:Oyna(tur==Tur.Roketci?H_roket:H_comel,0.28f);break;
     case P.Yat:Oyna(H_yat,0.6f);break;
     case P.Saklan:Oyna(YuksekSiper?H_dur:H_siper,0.26f);break;
     case P.Sarjor:Oyna(YuksekSiper?H_sarjordur:H_sarjor,0.24f);break;}
  }
  void Yerles()
  {d=D.Siper;yerlesT=0;hizS=0;v=Vector2.zero;takilma=0;takilmaSay=0;
   if(tur==Tur.Roketci){Poz(P.Comel);return;}
   if(siperli){Poz(AtisPozu());return;}
   // In the open, Makineli and Keskin lie prone 70% of the time and crouch otherwise. Other types
   // go 26% prone, 40% Comel and 34% Ayakta.
   float r=Random.value;Poz(tur==Tur.Makineli||tur==Tur.Keskin?r<0.7f?P.Yat:P.Comel:r<0.26f?P.Yat:r<0.66f?P.Comel:P.Ayakta);}

  public void Bastir(float g){bastirma=Mathf.Min(1.5f,bastirma+g);}

  public void TurBitti(bool kazandi)
  {if(!canli)return;CancelInvoke();Birak();
   // Winners wait 0.25–1.9 s, then face a direction biased by team plus or minus 65°.
   if(kazandi){zaferT=Random.Range(.25f,1.9f);zaferde=true;bukIste=egIste=0;
     zaferYon=(takim==0?(Random.value<.55f?180:0):(Random.value<.7f?180:0))+Random.Range(-65f,65f);}
   else{kacis=true;kalkT=poz==P.Yat&&d==D.Siper?.6f:0;d=D.Kos;bukIste=egIste=0;
     float bz=z-Yon*60f;hedefYer=Dunya.Yere(Dunya.Yol(bz)+Random.Range(-4f,4f),bz);YolBul();}
  }
  bool zaferde,kacis;float zaferT,zaferYon;

  public override void Kare(float dt)
  {isimT-=dt;
   if(d==D.Ol)
   {oluT+=dt;
     // Jumping to 10.5 makes this same call sink the body and return it to the pool.
     if(Oyun.cesetYok&&oluT>1.6f)oluT=10.5f;
     // After 7 s the body sinks at 0.22 per second, about 0.66 units in total before pooling at 10
     // s.
     if(oluT>7f){Bez.Dondur(this);transform.position+=Vector3.down*dt*.22f;}
     if(oluT>10)
     {gameObject.SetActive(false);Savas.I.Cikar(this);havuz[takim].Push(this);}
     return;}
   tepki=Mathf.MoveTowards(tepki,0,dt*7);
   bastirma=Mathf.MoveTowards(bastirma,0,dt*.35f);
   if(zaferde){ZaferKare(dt);return;}
   // Decisions run every 0.35–0.8 s rather than every step.
   dusun-=dt;if(dusun<=0&&!kacis)Dusun();
   if(!kacis)HedefKare(dt);
   if(d==D.Kos)Yuru(dt);else Mevzi(dt);
   var rot=Quaternion.Euler(0,yon,0);
   // yatarken govde zemin egimine uyar
   if(d==D.Siper&&poz==P.Yat)rot=Quaternion.FromToRotation(Vector3.up,Vector3.Slerp(Vector3.up,Dunya.N(x,z),.9f))*rot;
   transform.SetPositionAndRotation(Dunya.Yere(x,z),rot);
   // With tepki at 1 the weapon drops 0.035 and pitches 1.3°, returning to rest in about 1/7 s.
   silahT.localPosition=new Vector3(0,-tepki*0.035f,tepki*0.006f);
   silahT.localRotation=Quaternion.Euler(tepki*1.3f,0,0);
  }

  void ZaferKare(float dt)
  {zaferT-=dt;bukIste=egIste=0;
   if(zaferT>0)
   {v=Vector2.MoveTowards(v,Vector2.zero,dt*7);hizS=v.magnitude;x+=v.x*dt;z+=v.y*dt;
     if(d==D.Kos)Adim();else if(poz==P.Yat)Oyna(H_comel,.5f);}
   else{Savas.I.Ayir(this,ref x,ref z,dt);Oyna(H_zafer,.4f);
     yon=Mathf.SmoothDampAngle(yon,zaferYon,ref donHiz,.25f,400,dt);}
   transform.SetPositionAndRotation(Dunya.Yere(x,z),Quaternion.Euler(0,yon,0));
   silahT.localPosition=Vector3.zero;silahT.localRotation=Quaternion.identity;
  }

  void Dusun()
  {dusun=Random.Range(.35f,.8f);
   // Distance of the goal ahead of ro along the team direction; a fresh goal from HedefSec gives
   // onde equal to iz.
   float onde=(Savas.I.F-hedefYer.z)*Yon;
   if(d==D.Siper)
   {if(Savas.I.AracGeliyor(x,z)){Kalk();return;}
     if(poz==P.Sarjor||yerlesT<1.4f)return;
     // Leaves cover when the goal is more than 15 ahead (22 for Keskin) or 1.5 behind, with a 3%
     // chance when it is beyond 8, or a 35% chance after 4 s without sight.
     if(onde>15+(tur==Tur.Keskin?7:0)||onde<-1.5f||(Random.value<.03f&&onde>8f)||(gorusuzT>4f&&Random.value<.35f)){gorusuzT=0;Kalk();return;}
     if(!siperli&&YerDolu(new Vector3(x,0,z),.7f)&&Random.value<.4f){Kalk();return;}}
   else if(onde<-4f||onde>34f){HedefSec(false);YolBul();}
  }

  void HedefKare(float dt)
  {hedefT-=dt;gorusT-=dt;
   if(hedef!=null&&!hedef.canli)hedef=null;
   if(gorusT<=0)
   {gorusT=Random.Range(.28f,.45f);
     // Sight is retested every 0.28–0.45 s from eye height.
     gorus=hedef!=null&&Harita.Atis(transform.position+Vector3.up*Goz,hedef.Govde,Goz+.12f,this,hedef);}
   // Re-targets every 2.2–4.2 s or after 0.9 s without sight, searching 95 units for Keskin and 62
   // for others. Zeroing gorusT forces a sight test on the next step for a new target, and a
   // still-visible old target is kept when the search finds nothing.
   if(hedef==null||hedefT<=0||(!gorus&&gorusuzT>.9f))
   {hedefT=Random.Range(2.2f,4.2f);var h=Savas.I.HedefBul(this,tur==Tur.Keskin?95:62,transform.position+Vector3.up*1.4f);
     if(h!=null)
     {if(h!=hedef)gorusT=0;
       hedef=h;gorusuzT=0;}
     else if(!gorus)hedef=null;}
   if(hedef==null)seri=0;
   gorusuzT=gorus?0:gorusuzT+dt;
  }

  void Yuru(float dt)
  {bukIste=egIste=0;
   if(kalkT>0){kalkT-=dt;return;}// yurumeden once kalkis
   var p=new Vector2(x,z);
   while(yolI<yol.Count-1&&((yol[yolI]-p).sqrMagnitude<.3f||(yolI+1<yol.Count&&((yol[yolI]-p).sqrMagnitude<2.2f&&Harita.Duz(p,yol[yolI+1])))))yolI++;
   var hv=yolI<yol.Count?yol[yolI]:new Vector2(hedefYer.x,hedefYer.z);
   // kalan is the remaining path length: the distance to the current waypoint plus every later
   // leg.
   float kalan=(hv-p).magnitude;for(int i=yolI;i<yol.Count-1;i++)kalan+=(yol[i+1]-yol[i]).magnitude;
   // Settles when under 0.3 from the end, or under 1 after 0.35 s stuck. A fleeing soldier never
   // settles, because kalan is forced to 1.
   if(kalan<.3f||(kalan<1f&&takilma>.35f)){if(kacis)kalan=1;else{Yerles();return;}}
   // Speed tiers are scaled by hizYuru (0.94–1.07); for example, 5 units left gives 3.4 times
   // hizYuru.
   float vm=(kacis?5.2f:kalan>14?4.3f:kalan>2.4f?3.4f:kalan>1f?2f:1.1f)*hizYuru;
   var dir=hv-p;dir=dir.sqrMagnitude>1e-6f?dir.normalized:Vector2.zero;
   // The push from Itme is added, and the sum is clamped to 1.12 times the desired speed.
   var hd=dir*vm+Savas.I.Itme(this,x,z)*3.3f;
   float mx=vm*1.12f;
   if(hd.sqrMagnitude>mx*mx)hd=hd.normalized*mx;
   // Slows at 14 per second but speeds up at only 9.5.
   v=Vector2.MoveTowards(v,hd,dt*(hd.sqrMagnitude<v.sqrMagnitude?14f:9.5f));
   float nx=x+v.x*dt,nz=z+v.y*dt;
   float cx=nx,cz=nz;
   Savas.I.Ayikla(this,ref cx,ref cz);
   bool sk=Dunya.I.Cik(ref cx,ref cz,.3f,0);
   if(Savas.I.AracCik(ref cx,ref cz))sk=true;
   // v2 is the velocity actually achieved after the three corrections, capped at 8.5.
   var v2=new Vector2(cx-x,cz-z)/Mathf.Max(dt,1e-4f);
   if(v2.magnitude>8.5f){v2=v2.normalized*8.5f;cx=x+v2.x*dt;cz=z+v2.y*dt;}
   // When pushed back by the world or a vehicle, velocity moves 60% toward the achieved value so
   // the soldier stops driving into the obstacle.
   if(sk)v=Vector2.Lerp(v,v2,.6f);
   x=cx;z=cz;
   float V=v2.magnitude;
   hizS=Mathf.Lerp(hizS,V,1-Mathf.Exp(-dt*10));
   takilma=V<vm*0.3f?takilma+dt:Mathf.Max(0,takilma-dt*2);
   // Each 0.8 s stuck triggers a replan, and every second time also a new goal, except while
   // fleeing.
   if(takilma>.8f)
   {takilma=0;if(++takilmaSay>=2&&!kacis){takilmaSay=0;yanal=Random.Range(-1f,1f);HedefSec(false);}
     YolBul();}
   // Turns toward the velocity only while actually moving, so standing still keeps the facing.
   if(hizS>.45f&&v.sqrMagnitude>.1f)yon=Mathf.SmoothDampAngle(yon,Mathf.Atan2(v.x,v.y)*Mathf.Rad2Deg,ref donHiz,.13f,470f,dt);
   Adim();
  }

  void Adim()
  {float s=hizS;
   int kl;float oy;
   // Hysteresis avoids flicker: depar starts above 6 and holds down to 5.3, kos spans 2.8 to 2.2,
   // and yuru spans 0.28 to 0.16.
   if(s>6f||(durumH==H_depar&&s>5.3f))
     {kl=H_depar;oy=Mathf.Clamp(s/V_DEPAR,.7f,1.05f);}
   else if(s>2.8f||(durumH==H_kos&&s>2.2f))
     {kl=H_kos;oy=Mathf.Clamp(s/V_KOS,.52f,1.1f);}
   else if(s>.28f||(durumH==H_yuru&&s>.16f))
     {kl=H_yuru;oy=Mathf.Clamp(s/V_YURU,.7f,2.4f);}
   else
   {kl=H_comelyuk;oy=1;}
   Oyna(kl,kl==H_yuru||durumH==H_yuru?.22f:.18f);
   an.SetFloat(P_hiz,oy);
   // About 1.6 dust puffs per second above speed 4.
   if(s>4&&Random.value<Time.deltaTime*1.6f)Efekt.I.AyakTozu(transform.position);
  }

  void Mevzi(float dt)
  {yerlesT+=dt;pozT+=dt;hizS=0;Savas.I.AracCik(ref x,ref z);
   // With no target the soldier faces its team direction, with a level aim at a nominal distance
   // of 30.
   float ih=takim==0?0:180,fark=30,bakY=0;
   if(hedef!=null)
   {var b=hedef.Govde-(transform.position+Vector3.up*Goz);
     ih=Mathf.Atan2(b.x,b.z)*Mathf.Rad2Deg;
     fark=Mathf.Max(1f,new Vector2(b.x,b.z).magnitude);bakY=b.y;}
   float ah=Mathf.DeltaAngle(yon,ih);
   // Turns start beyond 20° prone or 40° otherwise. They run at 48 or 165 °/s and end within 4°,
   // when PozOyna restores the pose clip.
   float esik=poz==P.Yat?20:40;
   bool serbest=poz!=P.Sarjor&&poz!=P.Saklan;
   if(donuyor)
   {yon=Mathf.MoveTowardsAngle(yon,ih,dt*(poz==P.Yat?48:165));
     if(Mathf.Abs(Mathf.DeltaAngle(yon,ih))<4)
     {donuyor=false;PozOyna();}}
   else if(serbest&&Mathf.Abs(ah)>esik)
   {donuyor=true;
     if(poz==P.Yat)Oyna(H_comel,.16f);
     else if(poz==P.Ayakta){Oyna(H_yuru,.16f);an.SetFloat(P_hiz,.95f);}
     else if(poz==P.Comel&&tur!=Tur.Roketci||poz==P.ComelYuk){Oyna(H_comelyuru,.18f);an.SetFloat(P_hiz,1.1f);}}
   // The spine twist covers the remaining yaw up to the threshold, and the pitch from the target
   // height is clamped to −34..20, zero when prone.
   bukIste=donuyor||!serbest?0:Mathf.Clamp(Mathf.DeltaAngle(yon,ih),-esik,esik);
   egIste=donuyor||!serbest||poz==P.Yat?0:Mathf.Clamp(-Mathf.Atan2(bakY,fark)*Mathf.Rad2Deg,-34f,20f);
   // Reload lasts 2 s and refills 60–109 rounds for Makineli or 20–31 otherwise. Out of cover
   // there is a 45% chance to reload again.
   if(poz==P.Sarjor&&pozT>2f){mermi=tur==Tur.Makineli?Random.Range(60,110):Random.Range(20,32);if(siperli)Poz(AtisPozu());else Poz(Random.value<.55f?P.Comel:P.Sarjor);}
   // Hiding lasts at least 0.9 + 1.2 × bastirma seconds, then returns at about 2.2 chances per
   // second.
   if(poz==P.Saklan&&pozT>0.9f+bastirma*1.2f&&Random.value<dt*2.2f)
     Poz(AtisPozu());
   bool kimildir=donuyor||pozT<.7f;
   if(siperli&&!kimildir&&seri<=0){
     // In cover between bursts, heavy suppression or a long stay sends the soldier to hide (45%)
     // or reload (55%).
     if((pozT>3.4f&&Random.value<dt*0.45f)||bastirma>0.9f)Poz(Random.value<0.45f?P.Saklan:P.Sarjor);}
   if(mermi<=0&&seri<=0&&tur!=Tur.Roketci&&!kimildir)
   {if(poz==P.Yat){mermi=tur==Tur.Keskin?38:tur==Tur.Makineli?120:26;atisT=2.2f;}else Poz(P.Sarjor);}
   // Three Hasar hits give 1.2, enough to pass the 1.05 threshold for dropping prone.
   if(!siperli&&poz!=P.Yat&&!kimildir&&bastirma>1.05f&&Random.value<dt*(tur==Tur.Keskin?0.4f:1.6f)&&tur!=Tur.Roketci)Poz(P.Yat);
   if(hedef!=null&&gorus&&!donuyor)Ates(dt,(hedef.transform.position-transform.position).magnitude,ih);
  }

  /// <summary>
  /// Runs after animation, so the twist is applied on top of the animated pose each frame; it is
  /// skipped when negligible or when no LOD renderer is visible.
  /// </summary>
  void LateUpdate()
  {if(!canli||d==D.Ol||!an.enabled)return;
   float dt=Time.deltaTime;if(dt<=0)return;
   bukS=Mathf.SmoothDampAngle(bukS,bukIste,ref bukH,.13f,320,dt);
   egS=Mathf.SmoothDamp(egS,egIste,ref egH,.14f,200,dt);
   if(Mathf.Abs(bukS)<.15f&&Mathf.Abs(egS)<.15f)return;
   bool gorunur=false;for(int k=0;k<3;k++)if(kaplama[k].isVisible){gorunur=true;break;}if(!gorunur)return;
   // bel1 takes 45% of the yaw and bel2 the remaining 55%, plus the pitch around the twisted right
   // axis.
   bel1.rotation=Quaternion.AngleAxis(bukS*.45f,Vector3.up)*bel1.rotation;
   bel2.rotation=Quaternion.AngleAxis(egS,Quaternion.AngleAxis(bukS,Vector3.up)*transform.right)*Quaternion.AngleAxis(bukS*.55f,Vector3.up)*bel2.rotation;
  }

  void Ates(float dt,float uz,float iste)
  {if(yerlesT<.45f||pozT<(poz==P.Yat?.8f:.4f)||Mathf.Abs(Mathf.DeltaAngle(yon+bukS,iste))>5||Mathf.Abs(egS-egIste)>6)return;//bakmadan ates yok
   atisT-=dt;if(atisT>0)return;
   // Each of the four branches below sets its own delay and ammo use.
   if(tur==Tur.Roketci){atisT=Random.Range(6.5f,9.5f);tepki=1.4f;Savas.I.Roket(this,Namlu(.9f),hedef,1f);}
   else if(tur==Tur.Keskin){atisT=Random.Range(2.8f,4.4f);
      // Each shot costs 4 rounds, with accuracy 0.2 against hedef.Arac and 0.62 otherwise.
      mermi-=4;Atis(uz,hedef.Arac?.2f:.62f,3f,true);tepki=1.5f;}
   else if(tur==Tur.Makineli)
   {if(seri<=0){seri=Random.Range(8,18);Savas.I.SeriSes(Namlu(.82f),seri,false);}
     Atis(uz,.13f,1,seri%2==0);seri--;mermi--;atisT=seri>0?.085f:Random.Range(1f,2f);}
   else if(tur==Tur.Bombaci&&uz<32f&&Random.value<.08f&&seri<=0&&poz!=P.Yat)
     {Oyna(H_bomba,.15f);atisT=1.9f;
      Invoke("BombaAt",.55f);Invoke("BombaBit",1.25f);}
   else{if(seri<=0)seri=Random.Range(2,6);Atis(uz,.135f,1,seri%2==0);seri--;mermi--;
     atisT=seri>0?.115f:Random.Range(1.4f,3.2f);}
  }

  void BombaAt()
  {if(canli&&hedef!=null)Seslendirme.I?.Bomba(1-takim);
   if(canli&&hedef!=null)Savas.I.Bomba(this,transform.position+Vector3.up*1.8f+transform.forward*0.4f,hedef.transform.position);}
  void BombaBit()
  {if(canli&&d==D.Siper){durumH=0;Poz(siperli?AtisPozu():P.Comel);}}

  Vector3 Namlu(float ileri=0.68f)=>silahT.TransformPoint(new Vector3(0,ileri,.055f));

  void Atis(float uz,float isabet,float hasar,bool izli)
  {tepki=1;
   var yer=Namlu(tur==Tur.Keskin?1.03f:tur==Tur.Makineli?0.82f:0.66f);
   // Accuracy falls with range and halves near cover: 0.135 at 40 units becomes 0.0675, and 0.037
   // against Siperde.
   Savas.I.Mermi(this,yer,hedef,isabet/(1+uz/40)*(hedef.Siperde?.55f:1),hasar,izli,false);
   if(Random.value<.5f)Efekt.I.Kovan(silahT.TransformPoint(new Vector3(.03f,.05f,.07f)),silahT.right);
  }

  public override void Hasar(float h,Vector3 kaynakYer,bool patlama)
  {if(!canli)return;
   // Named soldiers take only 20% damage during their first 14 s.
   if(isim.Length>0&&Time.time-dogusT<14)h*=0.2f;
   can-=h;tepki=1;bastirma=Mathf.Min(1.5f,bastirma+.4f);
   if(can>0)return;
   canli=false;oluT=0;CancelInvoke();Birak();
   if(isimT>0)Savas.I.IsimDevret(this);isimT=0;
   var v3=d==D.Kos?new Vector3(v.x,0,v.y):Vector3.zero;
   d=D.Ol;
   var vur=transform.position-kaynakYer;vur.y=0;float uz=vur.magnitude;
   vur=vur.sqrMagnitude>.01f?vur.normalized:-transform.forward;
   // Explosion impulse shrinks with distance; at 2 units it is 4.9 horizontal and 4.1 up. Setting
   // durumH to H_ol when Bez.Ac succeeds makes a later Oyna(H_ol) a no-op.
   if(Bez.Ac(this,an,kalca,silahT,v3*.8f,patlama?vur*Mathf.Clamp(6.5f-uz*.8f,1.5f,5.5f)+Vector3.up*Mathf.Clamp(5.5f-uz*.7f,1.2f,4.8f)
     :vur*1.8f+Vector3.up*0.3f,patlama))
     durumH=H_ol;else Oyna(H_ol,.12f);
   Savas.I.Oldu(this);
  }

  public void Temizle()
  {CancelInvoke();Birak();canli=false;Bez.Kapat(this);gameObject.SetActive(false);havuz[takim].Push(this);}
  public bool Olu=>d==D.Ol;
  /// <summary>
  /// False during the kalkT delay even though the mode is already Kos.
  /// </summary>
  public bool Kosuyor=>d==D.Kos&&kalkT<=0;
  public int AnimDurum=>durumH;
  public string DurumYaz()=>d+"/"+poz+" hiz "+hizS.ToString("0.0")+" siper "+siperH.ToString("0.0")+" buk "+bukS.ToString("0");
  public float GercekHiz=>hizS;
  public float YuzYon=>yon;
  public Vector2 HizV=>v;
}
