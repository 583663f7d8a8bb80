/*
 * Holds a helper that turns a direction into an angle in degrees, from 0 up to 360.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Random = System.Random;
namespace Graphs
{
    public static class Utils
    {
        /// <summary>
        /// Угол направления вектора в градусах (от 0 до 360)
        /// </summary>
        public static float GetAngleFromVectorFloat(Vector3 dir)
        {
            dir = dir.normalized;
            float n = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            // Atan2 gives -180 to 180, so (0,-1) yields -90, which is shifted to 270.
            if (n < 0)
            {
                n += 360;
            }
            return n;
        }
    }
}
