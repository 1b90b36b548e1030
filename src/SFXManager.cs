/*
 * Plays sound effects through static methods backed by one scene instance, which registers itself
 * in Awake and loads its volume from player preferences in Start. Each effect does one of three
 * things: it cycles through an inspector-assigned clip list in order, keeping one counter per
 * list; it picks a clip by enum value, random draw or caller index; or it plays a single clip. A
 * call plays on the target object's own AudioSource when there is one, and otherwise at the
 * object's position. Every public Play method except PlaySFX returns quietly when no instance
 * exists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

public class SFXManager : MonoBehaviour
{
    /// <summary>
    /// Set by the latest Awake, and null until then, which is what the guarded Play methods check
    /// to do nothing.
    /// </summary>
    public static SFXManager instance {get; private set; }

    public AudioClip ErrorSFX;
    public AudioClip ErrorAnnoucerSFX;

    public List<AudioClip> CombinationEffectSFXList;
    /// <summary>
    /// Each counter holds the index of the next clip in its list and wraps to 0 after the last one.
    /// </summary>
    int CombinationEffectCounter = 0;
    
    public List<AudioClip> ShieldActivatedSFXList;
    int ShieldActivatedCounter = 0;

     public List<AudioClip> ShieldDamagedSFXList;
    int ShieldDamagedCounter = 0;

    public List<AudioClip> ShieldMovedSFXList;
    int ShieldMovedCounter = 0;

    public List<AudioClip> ShieldOpenedSFXList;
    int ShieldOpenedCounter = 0;

    public List<AudioClip> HoverSFXList;
    int HoverCounter = 0;

    public List<AudioClip> GrabSFXList;
    int GrabCounter = 0;

    public List<AudioClip> DamagedSFXList;
    int DamagedCounter = 0;

    public AudioClip ShieldHumSFX;
    public AudioClip PlasmaChargeSFX;
    public AudioClip PlasmaDetonateSFX;

    public List<AudioClip> IceWallBreakSFXList;
    int IceWallBreakCounter = 0;


    // For Hit Effects
    public List<AudioClip> IceImpactSFXList;
    public List<AudioClip> FireImpactSFXList;
    public List<AudioClip> LightningImpactSFXList;
    public List<AudioClip> SteamImpactSFXList;
    public List<AudioClip> GrenadeImpactSFXList;
    public List<AudioClip> HealImpactSFXList;

    
     /// <summary>
     /// The Add order in Awake, not the declaration order, decides which list a HitEffect value
     /// picks.
     /// </summary>
     List<List<AudioClip>> ImpactSFXList;
     /// <summary>
     /// One counter per impact list, held in a list so PlayHitEffect can index it by the same enum
     /// value.
     /// </summary>
     List<int> ImpactCounterList;

    // For combine effects
    public List<AudioClip> HitEffectsSFXList;
    public List<AudioClip> CombineEffectsSFXList;
    public List<AudioClip> SurroundSFXList;

    public AudioClip ButtonPressedSFX;
    public AudioClip FireworksSFX;
    public AudioClip BooSFX;
    public List<AudioClip> BellSFXList;
    public List<AudioClip> AnnoucerCountDownSFXList;
    public List<AudioClip> MoneyFlipSFXList;
    public List<AudioClip> EndScreenOpenSFXList;
    public List<AudioClip> AnnoucerOpenMatchSFXList;
    public List<AudioClip> AILowHealthSFXList;

    public AudioClip ButtonAppearSFX;
    public AudioClip ButtonDisappearSFX;
    public AudioClip EndGameHornSFX;
    public AudioClip AIWinMessageSFX;
    public AudioClip AILoseMessageSFX;
    
    /// <summary>
    /// Serialized, so the inspector value applies until Start replaces it with the saved
    /// preference.
    /// </summary>
    public float SFXVolume;


    private void Awake() 
    {
        // Set to self
        instance = this;

        ImpactSFXList = new List<List<AudioClip>>();
        // FIREBALL (0) plays fire, FROSTBITE (1) ice, OVERLOAD (2) lightning, EXPLOSIVE_BALL (3)
        // steam, PLASMA_BALL (4) grenade and SPARK_FLASH (5) heal clips. A new HitEffect needs a
        // list added here and a counter added below.
        ImpactSFXList.Add(FireImpactSFXList);
        ImpactSFXList.Add(IceImpactSFXList);
        ImpactSFXList.Add(LightningImpactSFXList);
        ImpactSFXList.Add(SteamImpactSFXList);
        ImpactSFXList.Add(GrenadeImpactSFXList);
        ImpactSFXList.Add(HealImpactSFXList);


        ImpactCounterList = new List<int>();
        ImpactCounterList.Add(0);
        ImpactCounterList.Add(0);
        ImpactCounterList.Add(0);
        ImpactCounterList.Add(0);
        ImpactCounterList.Add(0);
        ImpactCounterList.Add(0);
    }

    // Start is called before the first frame update
    void Start()
    {
        // Defaults to full volume when nothing has been saved under this key.
        SFXVolume = PlayerPrefs.GetFloat("SFX Volume", 1f);
        Debug.Log("SFX Manager Initialized: Volume at " + SFXVolume);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    /// <summary>
    /// CombineEffect values index both CombineEffectsSFXList and SurroundSFXList, so each of those
    /// lists needs six entries in this order.
    /// </summary>
    public enum CombineEffect {FIREx2, ICEx2, LIGHTNINGx2, FIRE_ICE, FIRE_LIGHTNING, ICE_LIGHTNING };
    public enum HitEffect{ FIREBALL, FROSTBITE, OVERLOAD, EXPLOSIVE_BALL, PLASMA_BALL, SPARK_FLASH };

    /// <summary>
    /// Has no instance check, so a manager must already have run Awake.
    /// </summary>
    public static void PlaySFX(GameObject gameObject, AudioClip clip){
        AudioSource audio = gameObject.GetComponent<AudioSource>();
        if(audio)
        {
            audio.PlayOneShot(clip);
            audio.volume = instance.SFXVolume;
        }
        else
        {

            AudioSource.PlayClipAtPoint(clip, gameObject.transform.position, instance.SFXVolume);
        }
    }

    static void PlaySFXFromList(List<AudioClip> clipList, ref int currentCount, GameObject gameObject)
    {
        // An empty list has no index 0, so this indexer throws.
        AudioClip clip = clipList[currentCount];
        AudioSource audio = gameObject.GetComponent<AudioSource>();

        if(audio)
        {
            // The volume is set on the shared source itself, so it also applies to anything that
            // source plays later.
            audio.volume = instance.SFXVolume;
            gameObject.GetComponent<AudioSource>().PlayOneShot(clip);
        }
        else
        {
            AudioSource.PlayClipAtPoint(clip, gameObject.transform.position, instance.SFXVolume);
        }
        // This is the round-robin step: with three clips the counter runs 0, 1, 2, 0, and the ref
        // write-back keeps the position in the caller's field.
        currentCount = (++currentCount) % clipList.Count;
    }

    public static void PlayCombinationEffect(GameObject gameObject)
    {
        if(instance == null)
            return;

        // The instance's own counter field is passed by ref, so the next call continues from the
        // following clip.
        PlaySFXFromList(instance.CombinationEffectSFXList, ref instance.CombinationEffectCounter, gameObject);
    }

    public static void PlayShieldActivated(GameObject gameObject)
    {
        if(instance == null)
            return;
        PlaySFXFromList(instance.ShieldActivatedSFXList, ref instance.ShieldActivatedCounter, gameObject);

    }

    public static void PlayShieldDamaged(GameObject gameObject)
    {
        if(instance == null)
            return;
        PlaySFXFromList(instance.ShieldDamagedSFXList, ref instance.ShieldDamagedCounter, gameObject);

    }

    public static void PlayShieldMove(GameObject gameObject)
    {
        if(instance == null)
            return;
        PlaySFXFromList(instance.ShieldMovedSFXList, ref instance.ShieldMovedCounter, gameObject);

    }

    public static void PlayShieldOpen(GameObject gameObject)
    {
        if(instance == null)
            return;
        PlaySFXFromList(instance.ShieldOpenedSFXList, ref instance.ShieldOpenedCounter, gameObject);

    }

    public static void PlayHover(GameObject gameObject)
    {
        if(instance == null)
            return;
        PlaySFXFromList(instance.HoverSFXList, ref instance.HoverCounter, gameObject);

    }

    public static void PlayGrab(GameObject gameObject)
    {
        if(instance == null)
            return;
        PlaySFXFromList(instance.GrabSFXList, ref instance.GrabCounter, gameObject);
    }

     public static void PlayDiscard(GameObject gameObject)
    {
        if(instance == null)
            return;
        // Uses the grab list and counter, so grabs and discards advance one shared rotation.
        PlaySFXFromList(instance.GrabSFXList, ref instance.GrabCounter, gameObject);
    }

    public static void PlayDamaged(GameObject gameObject)
    {
        if(instance == null)
            return;
        PlaySFXFromList(instance.DamagedSFXList, ref instance.DamagedCounter, gameObject);
    }

    public static void PlayError(GameObject gameObject)
    {
        if(instance == null)
            return;


        AudioSource audio = gameObject.GetComponent<AudioSource>();
        if(audio)
        {
            audio.volume = instance.SFXVolume;
            // Range with int bounds excludes the max, so each call picks one of the two clips with
            // equal odds; the other branch makes its own draw.
            gameObject.GetComponent<AudioSource>().PlayOneShot((UnityEngine.Random.Range(0, 2) == 0) ? instance.ErrorSFX : instance.ErrorAnnoucerSFX);
        }
        else
        {

            AudioSource.PlayClipAtPoint((UnityEngine.Random.Range(0, 2) == 0) ? instance.ErrorSFX : instance.ErrorAnnoucerSFX, gameObject.transform.position, instance.SFXVolume);
        }

    }

    public static void PlayHitEffect(GameObject gameObject, HitEffect effect)
    {
        if(instance == null)
            return;

        // List elements can't be passed by ref, so the counter is copied out, advanced and written
        // back.
        int count = instance.ImpactCounterList[(int)effect];
        PlaySFXFromList(instance.ImpactSFXList[(int)effect], ref count, gameObject);
        instance.ImpactCounterList[(int)effect] = count;

    }

    public static void PlayCombineEffect(GameObject gameObject, CombineEffect effect)
    {
        if(instance == null)
            return;

        AudioSource audio = gameObject.GetComponent<AudioSource>();
        if(audio)
        {
            audio.volume = instance.SFXVolume;
            // No counter is used here, so each CombineEffect value plays one fixed clip.
            gameObject.GetComponent<AudioSource>().PlayOneShot(instance.CombineEffectsSFXList[(int)effect]);
        }
        else
        {
            AudioSource.PlayClipAtPoint(instance.CombineEffectsSFXList[(int)effect], gameObject.transform.position, instance.SFXVolume);
        }
    }

    public static void PlayPlasmaCharge(GameObject gameObject)
    {
        if(instance == null)
            return;

        AudioSource audio = gameObject.GetComponent<AudioSource>();
        if(audio)
        {
            audio.volume = instance.SFXVolume;
            // Single-clip effects skip the counter logic and play the same clip on every call.
            gameObject.GetComponent<AudioSource>().PlayOneShot(instance.PlasmaChargeSFX);
        }
        else
        {
            AudioSource.PlayClipAtPoint(instance.PlasmaChargeSFX, gameObject.transform.position, instance.SFXVolume);
        }
    }

    public static void PlayPlasmaDetonate(GameObject gameObject)
    {
        if(instance == null)
            return;

        AudioSource audio = gameObject.GetComponent<AudioSource>();
        if(audio)
        {
            audio.volume = instance.SFXVolume;
            gameObject.GetComponent<AudioSource>().PlayOneShot(instance.PlasmaDetonateSFX);
        }
        else
        {
            AudioSource.PlayClipAtPoint(instance.PlasmaDetonateSFX, gameObject.transform.position, instance.SFXVolume);
        }
    }

    public static void PlayIceWallBreak(GameObject gameObject)
    {
        if(instance == null)
            return;
        PlaySFXFromList(instance.IceWallBreakSFXList, ref instance.IceWallBreakCounter, gameObject);
    }

    public static void PlaySurroundingSFX(GameObject gameObject, CombineEffect effect, bool PlayOneShot = true)
    {
        if(instance == null)
            return;

        AudioSource audio = gameObject.GetComponent<AudioSource>();
        AudioClip clip = instance.SurroundSFXList[(int)effect];
        // Empty slots in the surround list are allowed and simply play nothing.
        if(clip == null)
        {
            return;
        }
        if(audio)
        {
            audio.volume = instance.SFXVolume;
            if(PlayOneShot)
            {
                audio.PlayOneShot(clip);
            }
            else
            {
                
                // Assigning the clip and calling Play replaces and restarts the source's main
                // clip, unlike a one-shot layered on top.
                audio.clip = clip;
                audio.Play();
            }
        }
        else
        {
            // Without a source, the PlayOneShot flag has no effect.
            AudioSource.PlayClipAtPoint(clip, gameObject.transform.position, instance.SFXVolume);
        }
    }

    public static void PlayButtonPress(GameObject gameObject)
    {
        if(instance == null)
            return;
        AudioSource audio = gameObject.GetComponent<AudioSource>();
        if(audio)
        {
            audio.volume = instance.SFXVolume;
            gameObject.GetComponent<AudioSource>().PlayOneShot(instance.ButtonPressedSFX);
        }
        else
        {
            AudioSource.PlayClipAtPoint(instance.ButtonPressedSFX, gameObject.transform.position, instance.SFXVolume);
        }
    }

    public static void PlayBell(GameObject gameObject)
    {
        if(instance == null)
            return;

        AudioSource audio = gameObject.GetComponent<AudioSource>();
        if(audio)
        {
            audio.volume = instance.SFXVolume;
            // Picks uniformly over the whole list; an empty list gives Range(0,0), which returns
            // 0, and indexing then throws.
            gameObject.GetComponent<AudioSource>().PlayOneShot(instance.BellSFXList[UnityEngine.Random.Range(0,instance.BellSFXList.Count)]);
        }
        else
        {
            AudioSource.PlayClipAtPoint(instance.BellSFXList[UnityEngine.Random.Range(0,instance.BellSFXList.Count)], gameObject.transform.position, instance.SFXVolume);
        }
    }

    public static void PlayMoneyFlip(GameObject gameObject, int index)
    {
        if(instance == null)
            return;

        AudioSource audio = gameObject.GetComponent<AudioSource>();
        if(audio)
        {
            audio.volume = instance.SFXVolume;
            // The caller's index is used as given, so it must fall within the list's range.
            gameObject.GetComponent<AudioSource>().PlayOneShot(instance.MoneyFlipSFXList[index]);
        }
        else
        {
            AudioSource.PlayClipAtPoint(instance.MoneyFlipSFXList[index], gameObject.transform.position, instance.SFXVolume);
        }
    }

    public static void PlayEndScreenOpen(GameObject gameObject)
    {
        if(instance == null)
            return;

        AudioSource audio = gameObject.GetComponent<AudioSource>();
        if(audio)
        {
            audio.volume = instance.SFXVolume;
            gameObject.GetComponent<AudioSource>().PlayOneShot(instance.EndScreenOpenSFXList[UnityEngine.Random.Range(0, instance.EndScreenOpenSFXList.Count)]);
        }
        else
        {
            AudioSource.PlayClipAtPoint(instance.EndScreenOpenSFXList[UnityEngine.Random.Range(0, instance.EndScreenOpenSFXList.Count)], gameObject.transform.position, instance.SFXVolume);
        }
    }
}
