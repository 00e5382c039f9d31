using UnityEngine;

public class MovableObject : MonoBehaviour
{
    public Vector2 toPos;
    public Vector3 toPos3;
    protected bool hasDie;
    public int gridIndex;
    private bool needHide;
    public bool NeedHide
    {
        get
        {
            return needHide;
        }
        set
        {
            if (needHide != value)
            {
                t = Time.time;
            }
            needHide = value;
        }
    }
    public float t;
}
