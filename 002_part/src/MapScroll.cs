/*
 * Each frame with a touch, moves this object opposite to the first touch's drag, scaled by speed:
 * a (10, -5) delta moves (-1, 0.5).
 */
using System;
using UnityEngine;

[Serializable]
public class MapScroll : MonoBehaviour
{
    public float speed;

    public MapScroll()
    {
        speed = 0.1f;
    }

    public virtual void Update()
    {
        if (Input.touchCount > 0)
        {
            Vector2 deltaPosition = Input.GetTouch(0).deltaPosition;
            transform.Translate((0f - deltaPosition.x) * speed, (0f - deltaPosition.y) * speed, 0f);
        }
    }
}
