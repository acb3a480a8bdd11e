using UnityEngine;

/// <summary>
/// Drives a NavMeshAgent toward the killer, catching up fast when it is far away or its view is
/// blocked and slowing down when it is close.
/// </summary>
public class KillCam : MonoBehaviour
{
    private Transform myTarget;
    private NavMeshAgent agent;
    public Camera cam;

    private float maxSpeed;

    public void SetTarget(Transform target)
    {
        myTarget = target;
    }

    private void Awake()
    {
        agent = GetComponent<NavMeshAgent>();
    }

    private void Update()
    {
        agent.SetDestination(myTarget.position);
        // The catch-up speed is set from the first known distance reading; a zero or unknown
        // (infinite) result means it is taken again on the next frame.
        if (maxSpeed == 0 && !float.IsInfinity(agent.remainingDistance))
        {
            maxSpeed = agent.remainingDistance;
        }

        RaycastHit hit;

        // Layer mask 1024 limits the view check to layer 10.
        if (
            Physics.Linecast(myTarget.position, cam.transform.position, out hit, 1024) ||
            agent.remainingDistance > 4
            )
        {
            agent.speed = Mathf.Lerp(agent.speed, maxSpeed, Time.deltaTime);
        }
        else
        {
            agent.speed = Mathf.Lerp(agent.speed, 2f, Time.deltaTime);
        }

        cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, Quaternion.LookRotation((myTarget.position + Vector3.up) - cam.transform.position), Time.deltaTime * 5);
    }
}
