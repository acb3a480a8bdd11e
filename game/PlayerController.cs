using UnityEngine;

/// <summary>
/// The player and bot body, with only what the menu's AI loop and the weapon read. A bot's
/// NavMeshAgent rides on a parent object made on wake, where MainMenu looks for it.
/// </summary>
public class PlayerController : MonoBehaviour
{
    public bool isMine = true;
    public int hp = 100;
    // An index into Setting's primary tables.
    public int botWep;
    public int botMag;
    public bool isSwitching;
    public float currentAcc;

    public Renderer body;
    public Material enemyMat;

    private void Awake()
    {
        botMag = Setting.equipmentMagSize0[botWep];

        Transform agentTf = new GameObject("Agent").transform;
        agentTf.position = transform.position;
        agentTf.rotation = transform.rotation;
        agentTf.gameObject.AddComponent<NavMeshAgent>();
        transform.parent = agentTf;
    }

    private void SetEnemyMat()
    {
        body.material = enemyMat;
    }
}
