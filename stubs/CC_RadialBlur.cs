// Stand-in for the radial-blur image effect (a renderer effect): it keeps its values only.
using UnityEngine;

public class CC_RadialBlur : MonoBehaviour
{
    public float amount = 0.1f;
    public float maxAmount = 0.1f;
    public float time = 0.5f;

    public float amountNum
    {
        get { return amount; }
        set { amount = value; }
    }
}
