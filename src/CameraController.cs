/*
 * Exposes the last camera controller to wake through a static Instance.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
	public static CameraController Instance;
	public Spline _CameraSpline;

	void Awake ()
	{
		Instance = this;
	}
}
