/*
 * Runs one weapon's ammo, firing effects, reloads and aim-down-sights view. Initialize takes
 * magazine and reserve counts from the Setting tables by slot. Fire spends a round and sets up the
 * muzzle flash and slide, and the Reload coroutine plays timed animations and refills through
 * SetBullets. Update and LateUpdate drive the per-frame effects: flash frames, camera FOV, weapon
 * offset, reticle and slide return, and every count change goes to Setting.UpdateAmoText.
 */
using System.Collections;
using UnityEngine;

public class EquipmentScript : MonoBehaviour
{
    private int equipmentId;

    public AudioClip reloadSound;
    public AudioClip cockingSound;

    public float reloadSoundDelay = 0.25f;
    public float reloadSoundDelayCock = 2f;
    public float reloadAnmSpeed = 1f;
    public float anmSpeed = 1f;

    public Transform mzlFlsPoint;

    public bool isTacEmpReloadSameAnm;
    public bool isPlayFireAnm;
    public bool isPlayBoltAction;

    public Transform slide;
    public Vector3 slideBackPos;
    private Vector3 defSlidePos;

    private Animation anm;
    private AudioSource aud;

    /////////////////////////////
    //-----Ads

    public Camera cam;
    public float adsFov = 40;
    public Vector3 adsPos;
    public Transform equipmentAxis;
    public Transform equipmentAxis2;

    public GameObject reticle;
    
    //-----Ads
    /////////////////////////////

    public bool isAds;

    public GameObject gunObj;

    /// <summary>
    /// Rounds loaded, counting the chamber, so a full count is the table's magazine size plus one;
    /// for example, a 30-round magazine gives 31. amo is the reserve.
    /// </summary>
    public int magAndCamber;
    public int amo;

    private int defMagAndCamber;
    private int defAmo;

    private string equipmentName;

    public bool isReloading;

    private int flashFrames;

    public PlayerController pc;


    //-----메서드-----//

    private int slotId = -1;

    /// <summary>
    /// dt is the frame time from the last LateUpdate, which Fire reads; step restarts at zero on
    /// each shot and drives the slide's return.
    /// </summary>
    private float dt, step;
    private bool isReleaseSlide = true;


    /// <summary>
    /// The per-weapon setup runs only the first time, while slotId is -1; later calls change
    /// equipmentId but keep the first ammo counts, name and animation speeds, and only replay the
    /// draw animation and update the text.
    /// </summary>
    public void Initialize(int newSlotId, int newEquipmentId)
    {
        equipmentId = newEquipmentId;

        if (slotId == -1)
        {
            slotId = newSlotId;
            anm = animation;
            aud = audio;

            anm["tacticalReload"].speed = reloadAnmSpeed;
            anm["reload"].speed = reloadAnmSpeed;
            if (isPlayFireAnm)
            {
                anm["fire"].speed = anmSpeed;
            }

            if (slotId == 0)
            {
                defMagAndCamber = magAndCamber = Setting.equipmentMagSize0[equipmentId] + 1;
                defAmo = amo = Setting.equipmentAmoSize0[equipmentId];
                equipmentName = Setting.equipmentName0[equipmentId];
            }
            else if (slotId == 1)
            {
                defMagAndCamber = magAndCamber = Setting.equipmentMagSize1[equipmentId] + 1;
                defAmo = amo = Setting.equipmentAmoSize1[equipmentId];
                equipmentName = Setting.equipmentName1[equipmentId];
            }



            if (slide)
            {
                defSlidePos = slide.localPosition;
                step = 0;
            }
        }
        
        anm.Play("draw");

        Setting.UpdateAmoText(magAndCamber, defMagAndCamber, amo);
        Setting.UpdateEquipmentNameText(equipmentName);


    }

    public void Fire()
    {
        if (magAndCamber != 0)
        {
            magAndCamber--;

            Setting.mzlFls.eulerAngles = new Vector3(mzlFlsPoint.eulerAngles.x, mzlFlsPoint.eulerAngles.y, Random.Range(0f, 360f));

            // Keeps the flash up for about 0.03 seconds: at a dt of 0.01 it lasts round(3) = 3
            // frames, while slower frames show it for one.
            if (dt < 0.03f)
            {
                flashFrames = Mathf.RoundToInt(0.03f / dt);
                print(flashFrames);
            }
            else
            {
                flashFrames = 1;
            }

            if (isPlayFireAnm)
            {
                anm.CrossFade("fire", 0.05f);
            }

            if (isPlayBoltAction)
            {
                aud.PlayOneShot(cockingSound, 0.7f);
            }

            if (slide)
            {
                slide.localPosition = slideBackPos;
                step = 0;
                // Firing the last round leaves the slide back until an empty reload releases it.
                if (magAndCamber == 0)
                {
                    isReleaseSlide = false;
                }
            }
        }

        Setting.UpdateAmoText(magAndCamber, defMagAndCamber, amo);
    }

    private void Update()
    {
        if (flashFrames != 0)
        {
            flashFrames--;
            Setting.mzlFls.active = true;
        }
        else
        {
            Setting.mzlFls.active = false;
        }
    }

    public IEnumerator Reload()
    {
        // If any check fails, the coroutine ends at once and does nothing. A full load, meaning
        // the count equals its default, or an empty reserve blocks a reload. Callers must run it
        // through StartCoroutine.
        if (
            !Setting.isGameEnded &&
            !pc.isSwitching &&
            !anm.IsPlaying("reload") &&
            !anm.IsPlaying("fire") &&
            !isReloading &&
            magAndCamber != defMagAndCamber &&
            amo > 0)
        {
            ADS(false);

            isReloading = true;
            if (magAndCamber == 0)
            {
                anm.Play("reload");
                StartCoroutine(PlaySound(false));
                // The three waits add up to the clip's real length, since its speed was set to
                // reloadAnmSpeed. The slide is released at 70% and rounds are added at 90%.
                yield return new WaitForSeconds(anm["reload"].length * 0.7f / reloadAnmSpeed);
                if (slide)
                {
                    isReleaseSlide = true;
                }
                yield return new WaitForSeconds(anm["reload"].length * 0.2f / reloadAnmSpeed);
                SetBullets(false);
                yield return new WaitForSeconds(anm["reload"].length * 0.1f / reloadAnmSpeed);
            }
            else
            {

                // The sound coroutine runs alongside these waits, so its delays are counted from
                // the start of the reload.
                StartCoroutine(PlaySound(true));
                if (!isTacEmpReloadSameAnm)
                {

                    anm.Play("tacticalReload");
                    yield return new WaitForSeconds(anm["tacticalReload"].length * 0.9f / reloadAnmSpeed);
                    SetBullets(true);
                    yield return new WaitForSeconds(anm["tacticalReload"].length * 0.1f / reloadAnmSpeed);

                }
                else
                {

                    anm.Play("reload");
                    yield return new WaitForSeconds(anm["reload"].length * 0.9f / reloadAnmSpeed);
                    SetBullets(true);
                    yield return new WaitForSeconds(anm["reload"].length * 0.1f / reloadAnmSpeed);
                }
            }

            pc.currentAcc = 0;
        }
    }

    private IEnumerator PlaySound(bool isTactical)
    {
        yield return new WaitForSeconds(reloadSoundDelay);

        aud.PlayOneShot(reloadSound, 0.7f);

        yield return new WaitForSeconds(reloadSoundDelayCock);

        // Only the empty reload plays the cocking sound. Its pitch is set to 1 for clips not named
        // "cock" and restored once the clip's length has passed.
        if (!isTactical)
        {
            float defaultPitch = aud.pitch;
            if (cockingSound.name != "cock")
            {
                aud.pitch = 1;
            }
            aud.PlayOneShot(cockingSound, 0.7f);
            yield return new WaitForSeconds(cockingSound.length);
            aud.pitch = defaultPitch;
        }
    }

    private void SetBullets(bool isTactical)
    {
        if (!isTactical)
        {
            // An empty reload fills only the magazine, since the chamber is empty. With a full
            // count of 31 and 20 in reserve, amo becomes -10 and the magazine 30 - 10 = 20; amo is
            // then raised to 0.
            amo = amo - (defMagAndCamber - 1);

            magAndCamber = Mathf.Clamp(
                (defMagAndCamber - 1) + Mathf.Clamp(amo, -defMagAndCamber, 0),
                0,
                defMagAndCamber - 1);
        }
        else
        {
            // A tactical reload tops up to the full count including the chamber. With 10 loaded, a
            // full count of 31 and 90 in reserve, 21 are taken, leaving 69 in reserve and 31
            // loaded.
            amo = amo - (defMagAndCamber - magAndCamber);

            magAndCamber = Mathf.Clamp(
                defMagAndCamber + Mathf.Clamp(amo, -defMagAndCamber, 0),
                0,
                defMagAndCamber);
        }

        // The flag is cleared at 90% of the animation, before the coroutine's last wait.
        isReloading = false;

        if(amo < 0)
        {
            amo = 0;
        }

        Setting.UpdateAmoText(magAndCamber, defMagAndCamber, amo);
    }

    public void SupplyAmmo()
    {
        if (amo == defAmo)
            return;

        // Adds 25 rounds, capped at the default reserve, so 110 of 120 becomes 120.
        amo = Mathf.Clamp(amo + 25, 0, defAmo);
        Setting.UpdateAmoText(magAndCamber, defMagAndCamber, amo);
        StartCoroutine(PlaySupplySound()); 

    }

    public void ResetAmmo()
    {
        amo = defAmo;
        magAndCamber = defMagAndCamber;
        isReleaseSlide = true;

        Setting.UpdateAmoText(magAndCamber, defMagAndCamber, amo);

    }

    private IEnumerator PlaySupplySound()
    {
        // Plays through the AudioSource's clip rather than PlayOneShot, so Stop can cut the sound
        // off after 0.7 seconds.
        audio.clip = reloadSound;
        audio.Play();
        yield return new WaitForSeconds(0.7f);
        audio.Stop();
    }

    public void ADS(bool newIsAds)
    {
        // isAds is stored before the gunObj check, so the FOV and weapon offset still follow it
        // when there is no gun object to hide.
        isAds = newIsAds;

        if (!gunObj)
        {
            return;
        }

        if (isAds)
        {
            gunObj.SetActive(false);
            Setting.ScopeView(true);
        }
        else
        {
            gunObj.SetActive(true);
            Setting.ScopeView(false);
        }
    }

    private void LateUpdate()
    {

        dt = Time.deltaTime;

        if (Setting.mzlFls)
        {
            Setting.mzlFls.position = mzlFlsPoint.position;
        }

        if (isAds)
        {
            // A factor of dt*15 closes about a quarter of the gap each frame at 60 frames per
            // second; leaving sights eases the view back to 60 degrees.
            cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, adsFov, dt * 15);
            equipmentAxis.localPosition = Vector3.Lerp(equipmentAxis.localPosition, adsPos, dt * 15);
        }
        else
        {
            cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, 60, dt * 15);
            equipmentAxis.localPosition = Vector3.Lerp(equipmentAxis.localPosition, Vector3.zero, dt * 15);
        }

        if (reticle)
        {
            reticle.SetActive(false);

            if (isAds)
            {
                // The reticle shows only while equipmentAxis2's local x lies strictly between
                // 0.022 and 0.034.
                if (equipmentAxis2.localPosition.x > 0.022f)
                {
                    if (equipmentAxis2.localPosition.x < 0.034f)
                    {
                        reticle.SetActive(true);
                    }
                }
            }
        }

        if (!slide)
            return;

        if (!isReleaseSlide)
            return;

        // As step grows, the lerp factor reaches 1 within a second of the last shot, which puts
        // the slide at its rest position.
        step += dt;
        slide.localPosition = Vector3.Lerp(slide.localPosition, defSlidePos, step);
    }
}
