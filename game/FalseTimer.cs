/*
 * Hides its GameObject a set number of seconds after each time it is enabled.
 */
using System.Collections;
using UnityEngine;

public class FalseTimer : MonoBehaviour
{
    public float time = 0.6f;

    private void OnEnable()
    {
        StartCoroutine(Timer());
    }

    private IEnumerator Timer()
    {
        yield return new WaitForSeconds(time);
        gameObject.SetActive(false);
    }

}
