// Plain stand-in for the image effects Blur and BlurEffect: fields only, nothing is rendered.
using UnityEngine;

public class Blur : MonoBehaviour
{
    public float blurSize = 3f;
    public int downsample = 1;
    public int blurIterations = 2;
}

public class BlurEffect : MonoBehaviour { }
