/*
 * Syncs a thrown grenade over Photon. The thrower's copy sends its position and rotation, and the
 * other copies ease toward the received values. Detonation detaches the effect and removes the
 * grenade on every client.
 */
using UnityEngine;

public class Grenade : MonoBehaviour
{
    public bool isThrower;
    public Transform fx;
    public PhotonView pv;
    public GameObject grenadeMarker;
    private GameObject markerGo;

    private Vector3 toPos;
    private Quaternion toRot;
    public Transform tf;

    private void Start()
    {
        // Starting the targets at the current pose keeps remote copies from easing toward the
        // origin before the first update arrives.
        toPos = tf.position;
        toRot = tf.rotation;
        if (Setting.isDemo)
            return;

        markerGo = Instantiate(grenadeMarker) as GameObject;
        GameObject.Find("MarkerManager").GetComponent<MarkerManager>().AddMarker(markerGo.GetComponent<RectTransform>(), transform, Vector3.zero, 20, 3, false);

    }


    public void Detonate()
    {
        fx.active = true;
        // Unparenting lets the effect outlive the destroyed grenade.
        fx.parent = null;
        if(PhotonNetwork.connected)
        pv.RPC("DetonateTps", PhotonTargets.OthersBuffered);

        Destroy(markerGo);

        Destroy(gameObject);
    }

    [RPC]
    public void DetonateTps()
    {
        fx.active = true;
        fx.parent = null;
        Destroy(markerGo);
        Destroy(gameObject); 
    }

    private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (isThrower)
        {
            stream.SendNext(tf.position);
            stream.SendNext(tf.rotation);
        }
        else
        {
            // Values must be read in the same order the thrower wrote them.
            toPos = (Vector3)stream.ReceiveNext();
            toRot = (Quaternion)stream.ReceiveNext();
        }
    }

    private float dt;
    private void Update()
    {
        if (isThrower)
            return;

        dt = Time.deltaTime;
        tf.position = Vector3.Lerp(tf.position, toPos, dt * 10);
        tf.rotation = Quaternion.Slerp(tf.rotation, toRot, dt * 10);

    }

}
