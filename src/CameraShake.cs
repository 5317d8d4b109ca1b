using UnityEngine;
using System.Collections;
using System;

public class CameraShake : MonoBehaviour
{
	public float _Duration = 0.5f;

	public void DoShake (float amount)
	{
		StartCoroutine (Shake (amount));
	}

	// Moves the camera up and down by up to amount, then puts it back where it was.
	IEnumerator Shake (float amount)
	{
		Vector3 origin = transform.position;
		for (float t = 0; t < _Duration; t += Time.deltaTime) {
			transform.position = origin + Vector3.up * (amount * (float)Math.Sin (t * 60));
			yield return null;
		}
		transform.position = origin;
	}
}
