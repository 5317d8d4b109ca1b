// A plain stand-in of the spline asset: the path component that each level carries for the
// camera. Nothing of it is called.
public class Spline : UnityEngine.MonoBehaviour { }
