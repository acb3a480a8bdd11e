// Stand-in for the Photon PUN client and its cloud, not Photon itself: an in-process lobby that
// keeps the rooms in this process (the host may add rooms of other players). No server runs and
// no other client exists. Photon's types have no namespace.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public enum CloudRegionCode { eu, us, asia, jp, au }

public enum PhotonTargets { All, Others, AllBuffered, OthersBuffered }

[AttributeUsage(AttributeTargets.Method)]
public class RPCAttribute : Attribute
{
}

public class RoomOptions
{
    public int maxPlayers;
}

public class RoomInfo
{
    public string name;
    public int playerCount;
    public int maxPlayers;
    /// <summary>The level its master loaded, or -1.</summary>
    public int level = -1;
}

public class PhotonMessageInfo
{
}

public class PhotonStream
{
    private Queue<object> data = new Queue<object>();

    public void SendNext(object value) { data.Enqueue(value); }
    public object ReceiveNext() { return data.Dequeue(); }
}

public class PhotonView : MonoBehaviour
{
    /// <summary>Buffered calls, kept for clients that join later.</summary>
    public static List<(PhotonView view, string method, object[] args)> buffered = new List<(PhotonView, string, object[])>();

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (target == PhotonTargets.AllBuffered || target == PhotonTargets.OthersBuffered) buffered.Add((this, methodName, parameters));
        if (target != PhotonTargets.All && target != PhotonTargets.AllBuffered) return;
        foreach (MonoBehaviour c in gameObject.GetComponents<MonoBehaviour>())
        {
            MethodInfo m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null && m.IsDefined(typeof(RPCAttribute))) m.Invoke(c, parameters);
        }
    }
}

public static class PhotonNetwork
{
    public static string playerName = "";
    public static bool automaticallySyncScene;
    public static bool connected;
    public static bool insideLobby;
    public static CloudRegionCode region = CloudRegionCode.us;
    public static List<RoomInfo> rooms = new List<RoomInfo>();
    public static RoomInfo room;
    private static bool master;

    public static bool isMasterClient { get { return room != null && master; } }

    public static void ConnectToBestCloudServer(string gameVersion)
    {
        // Connects at once here, with no server and no callback; Photon connects asynchronously
        // and reports the result through callbacks.
        connected = true;
        insideLobby = room == null;
    }

    public static void OverrideBestCloudServer(CloudRegionCode code)
    {
        region = code;
    }

    public static RoomInfo[] GetRoomList()
    {
        return rooms.ToArray();
    }

    public static void JoinRandomRoom()
    {
        RoomInfo open = rooms.FirstOrDefault(r => r.playerCount < r.maxPlayers);
        if (open == null) Host.Send("OnPhotonRandomJoinFailed");
        else Join(open, false);
    }

    public static void CreateRoom(string roomName, RoomOptions options, object lobby)
    {
        // A repeated name adds a second room here, whereas Photon fails the create and calls
        // OnPhotonCreateRoomFailed.
        RoomInfo r = new RoomInfo { name = roomName, maxPlayers = options.maxPlayers };
        rooms.Add(r);
        Join(r, true);
    }

    public static void JoinRoom(string roomName)
    {
        RoomInfo r = rooms.Find(x => x.name == roomName);
        if (r != null && r.playerCount < r.maxPlayers) Join(r, false);
    }

    private static void Join(RoomInfo r, bool asMaster)
    {
        r.playerCount++;
        room = r;
        master = asMaster;
        insideLobby = false;
        Host.Send("OnJoinedRoom");
        if (automaticallySyncScene && !master && r.level >= 0) Application.LoadLevel(r.level);
    }

    public static void LoadLevel(int level)
    {
        if (room != null) room.level = level;
        Application.LoadLevel(level);
    }

    /// <summary>Clones the prefab registered under this name.</summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
    {
        // The group is ignored and the clone exists only in this process, whereas Photon also
        // instantiates it on the other clients in the room.
        GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(prefabName));
        go.transform.position = position;
        go.transform.rotation = rotation;
        return go;
    }

    public static void Disconnect()
    {
        if (room != null && --room.playerCount == 0) rooms.Remove(room);
        room = null;
        connected = insideLobby = false;
    }
}
